/*
 * Registers the public methods of one manager type as callable data APIs by reading their select,
 * action and delete attributes through reflection. For each marked method it derives a unique name
 * and describes the method's parameters and any request-object properties as JSON. It saves a
 * method provider record, then looks up and saves a data API record that points at that provider.
 * Each reflected method runs in its own transaction taken from the incoming request and is
 * committed or rolled back on its own, so one failure does not undo the others. Failures are
 * collected as "TypeName - MethodName" strings and returned in one response after every method has
 * been visited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        /// <summary>
        /// Manager is passed to Type.GetType, so a type outside the calling assembly and the core
        /// library must be given assembly-qualified or it resolves to null, and only a "Not Found"
        /// entry comes back. The request supplies the transaction and goes to every save call. The
        /// result is success when no method failed, otherwise an error response carrying the
        /// collected failures.
        /// </summary>
        public ActionResponse RefreshDataApis_Old(ActionRequest request, string Manager)
        {
            // Gets one entry per failed block or caught exception; its count alone decides between
            // the success and error response at the end.
            var errors = new List<string>();
            // Type.GetType without throwOnError returns null for an unknown name instead of
            // throwing, and the else branch below turns that null into an error entry.
            var apiType = Type.GetType(Manager);
            if (apiType != null)
            {
                // GetMethods returns public methods, including those inherited from object; those
                // carry none of the three attributes, so for them only the transaction is opened
                // and committed.
                var methods = apiType.GetMethods();

                foreach (var method in methods)
                {
                    // A fresh transaction scope per method; the using declaration disposes it at
                    // the end of each iteration, including when continue leaves early from a
                    // success path or from the catch.
                    using var requestTransaction = request.BeginTransaction();
                    try
                    {
                        // Built once per method and used only for the GetDataApi lookups; the
                        // saves take the original request.
                        var selectRequest = SelectRequest.FromRequest(request);

                        {
                            // The three blocks below each look for one attribute kind on the same
                            // method, in the order select, action, delete. A method carrying
                            // several of them can register several APIs, but a successful save in
                            // one block jumps to the next method and skips the blocks after it.
                            var attributes = method.GetCustomAttributes();
                            // If several SelectMethodAttribute instances are applied, only the
                            // first one found is used.
                            var attribute = attributes.Where(x => x is SelectMethodAttribute).Select(x => x).FirstOrDefault();
                            if (attribute != null)
                            {
                                var attr = (attribute as SelectMethodAttribute);
                                var methodUniqueName = attr.UniqueName;
                                // Without an explicit UniqueName the id is the prefix, the full
                                // type name and the API name with spaces removed: type
                                // Shop.Api.OrdersApi with ApiName "Get Orders" gives
                                // "select_Shop.Api.OrdersApi_GetOrders". A null ApiName at this
                                // point throws, and the catch records the method as failed.
                                if (string.IsNullOrEmpty(methodUniqueName)) methodUniqueName = "select_" + apiType.FullName + '_' + attr.ApiName.Replace(" ", "");

                                var parameters = method.GetParameters();
                                // Maps each parameter name to "TypeFullName,AssemblyName" for
                                // every parameter except the SelectRequest one; serialized into
                                // ParamTypes.
                                var methodParams = new Dictionary<string, string>();
                                // Maps property name to type string for every public property of
                                // each parameter whose type derives directly from BaseRequest;
                                // serialized into RequestJson.
                                var methodParamRequests = new Dictionary<string, string>();
                                // Maps a method parameter name to an attribute parameter name,
                                // filled only where the two differ; serialized into MappingJson.
                                var methodParamRequestMap = new Dictionary<string, string>();
                                // The eight attribute names in slot order, with null turned into
                                // empty so the lookup by indx never meets null. There are only
                                // eight slots: a ninth counted parameter read here throws
                                // ArgumentOutOfRangeException when HasIdValue is false, and the
                                // catch records the method.
                                var _requestKeys = new List<string>()
                                {
                                    (String.IsNullOrEmpty(attr.ParamName1) ? "" : attr.ParamName1),
                                    (String.IsNullOrEmpty(attr.ParamName2) ? "" : attr.ParamName2),
                                    (String.IsNullOrEmpty(attr.ParamName3) ? "" : attr.ParamName3),
                                    (String.IsNullOrEmpty(attr.ParamName4) ? "" : attr.ParamName4),
                                    (String.IsNullOrEmpty(attr.ParamName5) ? "" : attr.ParamName5),
                                    (String.IsNullOrEmpty(attr.ParamName6) ? "" : attr.ParamName6),
                                    (String.IsNullOrEmpty(attr.ParamName7) ? "" : attr.ParamName7),
                                    (String.IsNullOrEmpty(attr.ParamName8) ? "" : attr.ParamName8)
                                };
                                // indx counts the parameters processed so far and picks the
                                // matching attribute slot; in this block request-object parameters
                                // also take a slot.
                                int indx = 0;
                                foreach (var param in parameters)
                                {
                                    // The SelectRequest parameter is skipped entirely and uses up
                                    // no slot.
                                    if (param.ParameterType != typeof(SelectRequest))
                                    {
                                        // With HasIdValue set no mapping is built, so MappingJson
                                        // serializes as an empty object.
                                        if (!attr.HasIdValue)
                                        {
                                            // An entry is added only when the slot is named and
                                            // differs from the parameter name ignoring case:
                                            // parameter "id" with ParamName1 "customerId" maps id
                                            // to customerId, while a parameter "CustomerId"
                                            // against the same slot adds nothing.
                                            if (!String.IsNullOrEmpty(_requestKeys[indx]))
                                                if (param.Name.ToLower() != _requestKeys[indx].ToLower())
                                                    methodParamRequestMap.Add(param.Name, _requestKeys[indx]);
                                        }
                                        // Assembly?.ToString() gives the assembly display name, so
                                        // the stored value reads as a type name followed by its
                                        // assembly.
                                        methodParams.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                        // The BaseType comparison matches only types that derive
                                        // directly from BaseRequest; a class one level further
                                        // down is recorded as a plain parameter with no property
                                        // list.
                                        if (param.ParameterType.BaseType == typeof(BaseRequest))
                                        {
                                            // Needs a public parameterless constructor; without
                                            // one CreateInstance throws and the method is recorded
                                            // as failed. The instance is used only to read its
                                            // type's properties.
                                            var val = Activator.CreateInstance(param.ParameterType);
                                            var props = val.GetType().GetProperties();
                                            // Two request-object parameters sharing a property
                                            // name make Add throw on the duplicate key, which also
                                            // ends in the catch.
                                            foreach (var prop in props)
                                            {
                                                methodParamRequests.Add(prop.Name, prop.PropertyType.FullName + "," + prop.PropertyType.Assembly?.ToString());
                                            }
                                        }
                                        indx++;
                                    }
                                }

                                // Each dictionary serializes to a flat JSON object, for example
                                // {"id":"customerId"} for the mapping; an empty dictionary gives
                                // {}.
                                var paramTypesJson = JsonSerializer.Serialize(
                                    methodParams
                                );
                                var requestJson = JsonSerializer.Serialize(
                                    methodParamRequests
                                );
                                var mappingJson = JsonSerializer.Serialize(
                                    methodParamRequestMap
                                );

                                // The provider record stores the reflected method's name, the
                                // derived unique id, the parameter and request JSON, and the
                                // assembly-qualified type name as SystemName; RequestTypeId marks
                                // it as a select.
                                var methodProvider = new Ellano.Platform.DataSources.Requests.MethodProvider
                                {
                                    MethodName = method.Name,
                                    UniqueId = methodUniqueName,
                                    RequestTypeId = (int)RequestTypesEnum.Select,
                                    ParamTypes = paramTypesJson,
                                    SystemName = apiType.AssemblyQualifiedName,
                                    RequestJson = requestJson
                                };

                                // The data API record is written only after this save reports
                                // success, because it needs the provider id from the result.
                                var methodProviderResponse = SaveMethodProvider(request, methodProvider);

                                if (methodProviderResponse.Status == ResponseStatus.Successful)
                                {
                                    // A successful save that returns id 0 skips the data API step
                                    // without recording an error; control then falls through to
                                    // the later blocks and the commit after them.
                                    if (methodProviderResponse.Result.MethodProviderId != 0)
                                    {
                                        // Looks up any existing data API under the same unique
                                        // name; its id goes into the record below, or 0 when the
                                        // lookup has no result.
                                        var dapiResponse = GetDataApi(selectRequest, methodUniqueName);
                                        // Most fields are copied from the attribute.
                                        // ExecutionTypeId, IsDefault and ApiTypeId are fixed for
                                        // every method registered here, and null parameter names
                                        // are stored as empty strings. The select record, unlike
                                        // the other two, sets no Description.
                                        var externalApi = new Ellano.Platform.DataSources.Requests.DataApi
                                        {
                                            // DataApiId is PK, this should be available
                                            DataApiId = dapiResponse.Result == null ? 0 : dapiResponse.Result.DataApiId,
                                            MethodProviderId = methodProviderResponse.Result.MethodProviderId,
                                            UniqueId = methodUniqueName,
                                            RequestTypeId = (int)RequestTypesEnum.Select,
                                            PackageName = attr.PackageName,
                                            ApiName = attr.ApiName,
                                            AppName = attr.AppName,
                                            ModuleName = attr.ModuleName,
                                            MethodName = attr.MethodName,
                                            ParamName1 = attr.ParamName1 == null ? "" : attr.ParamName1,
                                            ParamName2 = attr.ParamName2 == null ? "" : attr.ParamName2,
                                            ParamName3 = attr.ParamName3 == null ? "" : attr.ParamName3,
                                            ParamName4 = attr.ParamName4 == null ? "" : attr.ParamName4,
                                            ParamName5 = attr.ParamName5 == null ? "" : attr.ParamName5,
                                            ParamName6 = attr.ParamName6 == null ? "" : attr.ParamName6,
                                            ParamName7 = attr.ParamName7 == null ? "" : attr.ParamName7,
                                            ParamName8 = attr.ParamName8 == null ? "" : attr.ParamName8,
                                            ExecutionTypeId = (int)ExecuteMethodProviderEnum.ExecuteNow,
                                            IsDefault = true,
                                            HasIdValue = attr.HasIdValue,
                                            MappingJson = mappingJson,
                                            ApiTypeId = (int)ApiType.Platform,
                                            EnableLog = attr.EnableLog
                                        };

                                        // Saved with the original request, the same one that
                                        // opened this method's transaction.
                                        var dataApiResponse = SaveDataApi(request, externalApi);
                                        if (dataApiResponse.Status == ResponseStatus.Successful)
                                        {
                                            // Commit and rollback are issued only when
                                            // StartedLocal is true on the scope opened for this
                                            // method.
                                            if (requestTransaction.StartedLocal)
                                                request.CommitTransaction(false);
                                            // Skips the action and delete blocks and the trailing
                                            // commit for this method, because its transaction has
                                            // just been committed.
                                            continue;
                                        }
                                        else
                                        {
                                            // A failed data API save rolls back this method's
                                            // transaction when it is local and records the method;
                                            // the later blocks still run.
                                            if (requestTransaction.StartedLocal)
                                                request.RollbackTransaction();
                                            errors.Add(apiType.Name + " - " + method.Name);
                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when the provider save fails; the data API step is
                                    // never attempted.
                                    if (requestTransaction.StartedLocal)
                                        request.RollbackTransaction();
                                    errors.Add(apiType.Name + " - " + method.Name);
                                }
                            }
                        }


                        {
                            // Same flow as the select block, for ActionMethodAttribute, with
                            // "action_" as the id prefix and RequestTypesEnum.Action as the type.
                            var attributes = method.GetCustomAttributes();
                            var attribute = attributes.Where(x => x is ActionMethodAttribute).Select(x => x).FirstOrDefault();
                            if (attribute != null)
                            {
                                var attr = (attribute as ActionMethodAttribute);
                                var methodUniqueName = attr.UniqueName;
                                // With the same type, ApiName "Save Order" gives
                                // "action_Shop.Api.OrdersApi_SaveOrder".
                                if (string.IsNullOrEmpty(methodUniqueName)) methodUniqueName = "action_" + apiType.FullName + '_' + attr.ApiName.Replace(" ", "");

                                var parameters = method.GetParameters();
                                var methodParams = new Dictionary<string, string>();
                                var methodParamRequests = new Dictionary<string, string>();
                                var methodParamRequestMap = new Dictionary<string, string>();
                                var _requestKeys = new List<string>()
                                {
                                    (String.IsNullOrEmpty(attr.ParamName1) ? "" : attr.ParamName1),
                                    (String.IsNullOrEmpty(attr.ParamName2) ? "" : attr.ParamName2),
                                    (String.IsNullOrEmpty(attr.ParamName3) ? "" : attr.ParamName3),
                                    (String.IsNullOrEmpty(attr.ParamName4) ? "" : attr.ParamName4),
                                    (String.IsNullOrEmpty(attr.ParamName5) ? "" : attr.ParamName5),
                                    (String.IsNullOrEmpty(attr.ParamName6) ? "" : attr.ParamName6),
                                    (String.IsNullOrEmpty(attr.ParamName7) ? "" : attr.ParamName7),
                                    (String.IsNullOrEmpty(attr.ParamName8) ? "" : attr.ParamName8)
                                };
                                int indx = 0;
                                foreach (var param in parameters)
                                {
                                    // In this block ActionRequest is the parameter type left out
                                    // of every dictionary.
                                    if (param.ParameterType != typeof(ActionRequest))
                                    {
                                        // Unlike the select block, a request-object parameter goes
                                        // into ParamTypes but takes no attribute slot and never
                                        // enters the mapping, so the slots line up only with the
                                        // plain parameters.
                                        if (param.ParameterType.BaseType == typeof(BaseRequest))
                                        {
                                            methodParams.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                            var val = Activator.CreateInstance(param.ParameterType);
                                            var props = val.GetType().GetProperties();
                                            foreach (var prop in props)
                                            {
                                                methodParamRequests.Add(prop.Name, prop.PropertyType.FullName + "," + prop.PropertyType.Assembly?.ToString());
                                            }
                                        }
                                        else
                                        {
                                            if (!attr.HasIdValue)
                                            {
                                                if (!String.IsNullOrEmpty(_requestKeys[indx]))
                                                    if (param.Name.ToLower() != _requestKeys[indx].ToLower())
                                                        methodParamRequestMap.Add(param.Name, _requestKeys[indx]);
                                            }
                                            methodParams.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                            // indx advances only for plain parameters: for
                                            // (ActionRequest r, a BaseRequest subclass o, int id,
                                            // string note), id uses slot 1 and note uses slot 2.
                                            indx++;
                                        }
                                    }
                                }

                                var paramTypesJson = JsonSerializer.Serialize(
                                    methodParams
                                );
                                var requestJson = JsonSerializer.Serialize(
                                    methodParamRequests
                                );
                                var mappingJson = JsonSerializer.Serialize(
                                    methodParamRequestMap
                                );

                                // RequestTypeId marks this provider as an action.
                                var methodProvider = new Ellano.Platform.DataSources.Requests.MethodProvider
                                {
                                    MethodName = method.Name,
                                    UniqueId = methodUniqueName,
                                    RequestTypeId = (int)RequestTypesEnum.Action,
                                    ParamTypes = paramTypesJson,
                                    SystemName = apiType.AssemblyQualifiedName,
                                    RequestJson = requestJson
                                };

                                var methodProviderResponse = SaveMethodProvider(request, methodProvider);

                                if (methodProviderResponse.Status == ResponseStatus.Successful)
                                {
                                    // Same zero-id case as the select block: no data API, no error
                                    // entry, and control falls through to the delete block.
                                    if (methodProviderResponse.Result.MethodProviderId != 0)
                                    {
                                        var dapiResponse = GetDataApi(selectRequest, methodUniqueName);
                                        // Same fields as the select record, plus Description from
                                        // the attribute.
                                        var externalApi = new Ellano.Platform.DataSources.Requests.DataApi
                                        {
                                            // DataApiId is PK, this should be available
                                            DataApiId = dapiResponse.Result == null ? 0 : dapiResponse.Result.DataApiId,
                                            MethodProviderId = methodProviderResponse.Result.MethodProviderId,
                                            UniqueId = methodUniqueName,
                                            RequestTypeId = (int)RequestTypesEnum.Action,
                                            PackageName = attr.PackageName,
                                            ApiName = attr.ApiName,
                                            AppName = attr.AppName,
                                            Description = attr.Description,
                                            ModuleName = attr.ModuleName,
                                            MethodName = attr.MethodName,
                                            ParamName1 = attr.ParamName1 == null ? "" : attr.ParamName1,
                                            ParamName2 = attr.ParamName2 == null ? "" : attr.ParamName2,
                                            ParamName3 = attr.ParamName3 == null ? "" : attr.ParamName3,
                                            ParamName4 = attr.ParamName4 == null ? "" : attr.ParamName4,
                                            ParamName5 = attr.ParamName5 == null ? "" : attr.ParamName5,
                                            ParamName6 = attr.ParamName6 == null ? "" : attr.ParamName6,
                                            ParamName7 = attr.ParamName7 == null ? "" : attr.ParamName7,
                                            ParamName8 = attr.ParamName8 == null ? "" : attr.ParamName8,
                                            ExecutionTypeId = (int)ExecuteMethodProviderEnum.ExecuteNow,
                                            IsDefault = true,
                                            HasIdValue = attr.HasIdValue,
                                            MappingJson = mappingJson,
                                            ApiTypeId = (int)ApiType.Platform,
                                            EnableLog = attr.EnableLog
                                        };

                                        var dataApiResponse = SaveDataApi(request, externalApi);
                                        if (dataApiResponse.Status == ResponseStatus.Successful)
                                        {
                                            if (requestTransaction.StartedLocal)
                                                request.CommitTransaction(false);
                                            // On success the delete block and the trailing commit
                                            // are skipped for this method.
                                            continue;
                                        }
                                        else
                                        {
                                            if (requestTransaction.StartedLocal)
                                                request.RollbackTransaction();
                                            errors.Add(apiType.Name + " - " + method.Name);
                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when the provider save for the action registration
                                    // fails.
                                    if (requestTransaction.StartedLocal)
                                        request.RollbackTransaction();
                                    errors.Add(apiType.Name + " - " + method.Name);
                                }
                            }
                        }


                        {
                            var attributes = method.GetCustomAttributes();
                            // Third pass, for DeleteMethodAttribute, with the "delete_" prefix.
                            var attribute = attributes.Where(x => x is DeleteMethodAttribute).Select(x => x).FirstOrDefault();
                            if (attribute != null)
                            {
                                var attr = (attribute as DeleteMethodAttribute);
                                var methodUniqueName = attr.UniqueName;
                                if (string.IsNullOrEmpty(methodUniqueName)) methodUniqueName = "delete_" + apiType.FullName + '_' + attr.ApiName.Replace(" ", "");

                                var parameters = method.GetParameters();
                                var methodParams = new Dictionary<string, string>();
                                var methodParamRequests = new Dictionary<string, string>();
                                var methodParamRequestMap = new Dictionary<string, string>();
                                var _requestKeys = new List<string>()
                                {
                                    (String.IsNullOrEmpty(attr.ParamName1) ? "" : attr.ParamName1),
                                    (String.IsNullOrEmpty(attr.ParamName2) ? "" : attr.ParamName2),
                                    (String.IsNullOrEmpty(attr.ParamName3) ? "" : attr.ParamName3),
                                    (String.IsNullOrEmpty(attr.ParamName4) ? "" : attr.ParamName4),
                                    (String.IsNullOrEmpty(attr.ParamName5) ? "" : attr.ParamName5),
                                    (String.IsNullOrEmpty(attr.ParamName6) ? "" : attr.ParamName6),
                                    (String.IsNullOrEmpty(attr.ParamName7) ? "" : attr.ParamName7),
                                    (String.IsNullOrEmpty(attr.ParamName8) ? "" : attr.ParamName8)
                                };

                                // Every counted parameter takes a slot here, request objects
                                // included.
                                int indx = 0;
                                foreach (var param in parameters)
                                {
                                    // Parameters of type ActionRequest are skipped; every other
                                    // parameter is recorded as a plain entry.
                                    if (param.ParameterType != typeof(ActionRequest))
                                    {
                                        if (!attr.HasIdValue)
                                        {
                                            if (!String.IsNullOrEmpty(_requestKeys[indx]))
                                                if (param.Name.ToLower() != _requestKeys[indx].ToLower())
                                                    methodParamRequestMap.Add(param.Name, _requestKeys[indx]);
                                        }
                                        // No property expansion happens in this block, so
                                        // methodParamRequests stays empty and RequestJson is
                                        // always {}.
                                        methodParams.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                        indx++;
                                    }
                                }

                                var paramTypesJson = JsonSerializer.Serialize(
                                    methodParams
                                );
                                var requestJson = JsonSerializer.Serialize(
                                    methodParamRequests
                                );
                                var mappingJson = JsonSerializer.Serialize(
                                    methodParamRequestMap
                                );

                                // RequestTypeId marks this provider as a delete.
                                var methodProvider = new Ellano.Platform.DataSources.Requests.MethodProvider
                                {
                                    MethodName = method.Name,
                                    UniqueId = methodUniqueName,
                                    RequestTypeId = (int)RequestTypesEnum.Delete,
                                    ParamTypes = paramTypesJson,
                                    SystemName = apiType.AssemblyQualifiedName,
                                    RequestJson = requestJson
                                };

                                var methodProviderResponse = SaveMethodProvider(request, methodProvider);

                                if (methodProviderResponse.Status == ResponseStatus.Successful)
                                {
                                    if (methodProviderResponse.Result.MethodProviderId != 0)
                                    {
                                        // As in the other blocks, the lookup uses the
                                        // SelectRequest built from the incoming request.
                                        var dapiResponse = GetDataApi(selectRequest, methodUniqueName);

                                        var externalApi = new Ellano.Platform.DataSources.Requests.DataApi
                                        {
                                            // DataApiId is PK, this should be available
                                            DataApiId = dapiResponse.Result == null ? 0 : dapiResponse.Result.DataApiId,
                                            MethodProviderId = methodProviderResponse.Result.MethodProviderId,
                                            UniqueId = methodUniqueName,
                                            RequestTypeId = (int)RequestTypesEnum.Delete,
                                            PackageName = attr.PackageName,
                                            ApiName = attr.ApiName,
                                            AppName = attr.AppName,
                                            Description = attr.Description,
                                            ModuleName = attr.ModuleName,
                                            MethodName = attr.MethodName,
                                            ParamName1 = attr.ParamName1 == null ? "" : attr.ParamName1,
                                            ParamName2 = attr.ParamName2 == null ? "" : attr.ParamName2,
                                            ParamName3 = attr.ParamName3 == null ? "" : attr.ParamName3,
                                            ParamName4 = attr.ParamName4 == null ? "" : attr.ParamName4,
                                            ParamName5 = attr.ParamName5 == null ? "" : attr.ParamName5,
                                            ParamName6 = attr.ParamName6 == null ? "" : attr.ParamName6,
                                            ParamName7 = attr.ParamName7 == null ? "" : attr.ParamName7,
                                            ParamName8 = attr.ParamName8 == null ? "" : attr.ParamName8,
                                            ExecutionTypeId = (int)ExecuteMethodProviderEnum.ExecuteNow,
                                            IsDefault = true,
                                            HasIdValue = attr.HasIdValue,
                                            MappingJson = mappingJson,
                                            ApiTypeId = (int)ApiType.Platform,
                                            EnableLog = attr.EnableLog
                                        };

                                        // On success this commits and moves to the next method; on
                                        // failure it rolls back and records the method.
                                        var dataApiResponse = SaveDataApi(request, externalApi);
                                        if (dataApiResponse.Status == ResponseStatus.Successful)
                                        {
                                            if (requestTransaction.StartedLocal)
                                                request.CommitTransaction(false);
                                            continue;
                                        }
                                        else
                                        {
                                            if (requestTransaction.StartedLocal)
                                                request.RollbackTransaction();
                                            errors.Add(apiType.Name + " - " + method.Name);
                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when the provider save for the delete registration
                                    // fails.
                                    if (requestTransaction.StartedLocal)
                                        request.RollbackTransaction();
                                    errors.Add(apiType.Name + " - " + method.Name);
                                }
                            }
                        }

                        // Reached when no block took the continue path: methods without any of the
                        // attributes, a provider saved with id 0, or blocks that failed. The
                        // transaction is committed here if it was started locally.
                        if (requestTransaction.StartedLocal)
                            request.CommitTransaction(false);
                    }
                    catch (Exception)
                    {
                        // An exception thrown by reflection, JSON serialization or a save call in
                        // any block lands here; the method gets an error entry and its transaction
                        // is rolled back when local.
                        errors.Add(apiType.Name + " - " + method.Name);
                        if (requestTransaction.StartedLocal)
                            request.RollbackTransaction();

                        // Moves on to the next method, so one throwing method does not stop the
                        // rest of the type from being registered.
                        continue;
                    }
                }
            }
            else errors.Add(Manager + " - Not Found");

            // DataApiList is replaced with a new empty list after every refresh: on success, on
            // failure, and when the type was not found.
            DataApiList = new List<Infos.DataApiOptions>();

            // Both outcomes carry the message "Refreshed"; only the status and the attached error
            // list differ.
            return errors.Count == 0 ? ActionResponse.CreateSuccessResponse("Refreshed") : ActionResponse.CreateErrorResponse("Refreshed", errors);
        }



    }
}
