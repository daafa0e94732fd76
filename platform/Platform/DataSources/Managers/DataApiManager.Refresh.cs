/*
 * Scans a manager type, found by name through reflection, and registers each public method that
 * carries a select or action attribute as a method provider plus a data API record. For each such
 * method it builds JSON descriptions of parameter types, request body property types and renamed
 * parameters, saves the method provider, then saves the data API linked to it, each method inside
 * its own transaction. Failures are collected as text and do not stop the scan. The call then
 * resets DataApiList and reports success only when nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        /// <summary>
        /// Manager is the type name passed to Type.GetType, which returns null instead of throwing
        /// when the name cannot be resolved, so an unknown name yields a single "Not Found"
        /// failure.
        /// </summary>
        public ActionResponse RefreshDataApis(ActionRequest request, string Manager)
        {
            List<string> failedMethods = new List<string>();
            var type = Type.GetType(Manager);
            if (type != null)
            {
                // GetMethods also returns inherited public methods such as ToString; those carry
                // neither attribute and are skipped.
                var methods = type.GetMethods();
                foreach (var item in methods)
                {
                    int requestTypeId = 0;
                    // Held as dynamic so that members such as UniqueName, ApiName, ParamName1 to
                    // ParamName8 and HasIdValue are read by name at runtime from either attribute
                    // type; a missing member throws inside the try below and marks the method as
                    // failed.
                    dynamic attributes = null;
                    var methodAttributes = item.GetCustomAttributes();
                    // A select attribute takes precedence, so a method carrying both attributes is
                    // registered as a select.
                    var selectMethodAttribute = methodAttributes.Where(x => x is SelectMethodAttribute).Select(x => x).FirstOrDefault();
                    if (selectMethodAttribute != null)
                    {
                        attributes = selectMethodAttribute as SelectMethodAttribute;
                        requestTypeId = (int)RequestTypesEnum.Select;
                    }
                    else
                    if (selectMethodAttribute == null)
                    {
                        selectMethodAttribute = methodAttributes.Where(x => x is ActionMethodAttribute).Select(x => x).FirstOrDefault();
                        attributes = selectMethodAttribute as ActionMethodAttribute;
                        requestTypeId = (int)RequestTypesEnum.Action;

                    }
                    if (selectMethodAttribute != null)
                    {
                        // One transaction per method means a failure rolls back only that method's
                        // saves.
                        using (var transaction = request.BeginTransaction())
                        {
                            try
                            {
                                var selectRequest = SelectRequest.FromRequest(request);
                                // With no unique name set, one is built from the type, method and
                                // API name without spaces, e.g. type Ns.OrderManager, method
                                // GetOrders, ApiName "Order List" gives
                                // "Ns.OrderManagerGetOrders_OrderList", with no separator before
                                // the method name.
                                dynamic uniqueName = attributes.UniqueName;
                                if (uniqueName == null || uniqueName == "")
                                    uniqueName = type.FullName + item.Name + "_" + attributes.ApiName.Replace(" ", "");

                                var parameterInfos = item.GetParameters();
                                Dictionary<string, string> ParamBodyTypes = new Dictionary<string, string>();
                                Dictionary<string, string> BodyPropertyTypes = new Dictionary<string, string>();
                                Dictionary<string, string> DataFiledMaps = new Dictionary<string, string>();
                                // Declared names are matched by position against the simple
                                // parameters only; the counter i advances only in the else branch
                                // below.
                                var paramNames = new List<string> { attributes.ParamName1, attributes.ParamName2, attributes.ParamName3, attributes.ParamName4, attributes.ParamName5, attributes.ParamName6, attributes.ParamName7, attributes.ParamName8 };
                                int i = 0;
                                foreach (var param in parameterInfos)
                                {
                                    // Request objects supplied by the platform are left out of
                                    // every map.
                                    if (param.ParameterType != typeof(ActionRequest) && param.ParameterType != typeof(SelectRequest))
                                    {
                                        // Only direct subclasses of BaseRequest count as a body; a
                                        // deeper subclass falls into the simple-parameter branch.
                                        if (param.ParameterType.BaseType == typeof(BaseRequest))
                                        {
                                            ParamBodyTypes.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                            // The body type needs a public parameterless
                                            // constructor, otherwise this throws and the method is
                                            // recorded as failed.
                                            object bodyInstance = Activator.CreateInstance(param.ParameterType);
                                            PropertyInfo[] properties = bodyInstance.GetType().GetProperties();
                                            foreach (PropertyInfo property in properties)
                                            {
                                                // Properties of all body parameters share one
                                                // dictionary, so two bodies with a property of the
                                                // same name throw on Add and the method fails.
                                                BodyPropertyTypes.Add(property.Name, property.PropertyType.FullName + "," + property.PropertyType.Assembly?.ToString());
                                            }
                                        }
                                        else
                                        {
                                            if (attributes.HasIdValue == false)
                                            {
                                                // A mapping is kept only when the declared name
                                                // differs ignoring case, e.g. parameter "orderId"
                                                // with ParamName1 "OrderID" adds nothing, while
                                                // ParamName1 "Id" adds orderId to Id. A ninth simple
                                                // parameter would index past the eight names and
                                                // throw when HasIdValue is false.
                                                if (!string.IsNullOrEmpty(paramNames[i]) && param.Name.ToLower() != paramNames[i].ToLower())
                                                    DataFiledMaps.Add(param.Name, paramNames[i]);
                                            }

                                            ParamBodyTypes.Add(param.Name, param.ParameterType.FullName + "," + param.ParameterType.Assembly?.ToString());
                                            i++;
                                        }
                                    }
                                }
                                // Each dictionary becomes a JSON object of name to
                                // "TypeFullName,AssemblyName" strings, and an empty dictionary
                                // becomes "{}".
                                string ParamDic2DB = System.Text.Json.JsonSerializer.Serialize(ParamBodyTypes);
                                string BodyDic2DB = System.Text.Json.JsonSerializer.Serialize(BodyPropertyTypes);
                                string DataFiledMapDic2DB = System.Text.Json.JsonSerializer.Serialize(DataFiledMaps);

                                var saveMethodRequest = new Requests.MethodProvider
                                {
                                    MethodName = item.Name,
                                    UniqueId = uniqueName,
                                    RequestTypeId = requestTypeId,
                                    ParamTypes = ParamDic2DB,
                                    SystemName = type.AssemblyQualifiedName,
                                    RequestJson = BodyDic2DB
                                };

                                // The method provider is saved first because its id links the data
                                // API record.
                                var responseMethod = SaveMethodProvider(request, saveMethodRequest);
                                if (responseMethod.Status == ResponseStatus.Success)
                                {
                                    // A successful save that returns id 0 skips the data API save,
                                    // records no failure and commits nothing.
                                    if (responseMethod.Result.MethodProviderId != 0)
                                    {
                                        // An existing data API with the same unique id supplies
                                        // its DataApiId; otherwise 0 is passed.
                                        dynamic DataApiIdQuery = GetDataApi(selectRequest, uniqueName);
                                        // Null parameter names are stored as empty strings, and
                                        // every record is saved as the default, executed
                                        // immediately and of platform type.
                                        var saveRequest = new Requests.DataApi
                                        {
                                            DataApiId = DataApiIdQuery.Result != null ? DataApiIdQuery.Result.DataApiId : 0,
                                            MethodProviderId = responseMethod.Result.MethodProviderId,
                                            UniqueId = uniqueName,
                                            RequestTypeId = requestTypeId,
                                            PackageName = attributes.PackageName,
                                            ApiName = attributes.ApiName,
                                            AppName = attributes.AppName,
                                            Description = attributes.Description,
                                            ModuleName = attributes.ModuleName,
                                            MethodName = attributes.MethodName,
                                            ParamName1 = attributes.ParamName1 != null ? attributes.ParamName1 : "",
                                            ParamName2 = attributes.ParamName2 != null ? attributes.ParamName2 : "",
                                            ParamName3 = attributes.ParamName3 != null ? attributes.ParamName3 : "",
                                            ParamName4 = attributes.ParamName4 != null ? attributes.ParamName4 : "",
                                            ParamName5 = attributes.ParamName5 != null ? attributes.ParamName5 : "",
                                            ParamName6 = attributes.ParamName6 != null ? attributes.ParamName6 : "",
                                            ParamName7 = attributes.ParamName7 != null ? attributes.ParamName7 : "",
                                            ParamName8 = attributes.ParamName8 != null ? attributes.ParamName8 : "",
                                            ExecutionTypeId = (int)ExecuteMethodProviderEnum.ExecuteNow,
                                            IsDefault = true,
                                            HasIdValue = attributes.HasIdValue,
                                            MappingJson = DataFiledMapDic2DB,
                                            ApiTypeId = (int)ApiType.Platform,
                                            EnableLog = attributes.EnableLog
                                        };
                                        var responseApiResult = SaveDataApi(request, saveRequest);
                                        if (responseApiResult.Status == ResponseStatus.Success)
                                        {
                                            // Commit and rollback happen only when the transaction
                                            // reports StartedLocal, so a transaction begun by the
                                            // caller is left for the caller to finish.
                                            if (transaction.StartedLocal)
                                                request.CommitTransaction(false);
                                        }
                                        else
                                        {
                                            if (transaction.StartedLocal)
                                                request.RollbackTransaction();
                                            failedMethods.Add(type.Name + " - " + item.Name);
                                        }
                                    }
                                }
                                else
                                {
                                    if (transaction.StartedLocal)
                                        request.RollbackTransaction();
                                    failedMethods.Add(type.Name + " - " + item.Name);
                                }

                            }
                            catch (Exception exp)
                            {
                                // The exception message is kept in the failure text so the
                                // response shows why each method failed.
                                failedMethods.Add(type.Name + " - " + item.Name + " - " + exp.Message);
                                if (transaction.StartedLocal)
                                    request.RollbackTransaction();
                                continue;
                            }

                        }
                    }

                }
            }
            else
                failedMethods.Add(Manager + " - Not Found");
            // Runs after every path, including the not-found case.
            DataApiList = new List<Infos.DataApiOptions>();


            // The error response still uses the "Refreshed" message and carries the "Type -
            // Method" failure entries.
            if (failedMethods.Count == 0)
                return ActionResponse.CreateSuccessResponse("Refreshed");
            else
                return ActionResponse.CreateErrorResponse("Refreshed", failedMethods);
        }
    }
}
