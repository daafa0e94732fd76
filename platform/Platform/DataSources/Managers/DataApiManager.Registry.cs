/*
 * Looks up, deletes and discovers data API registrations and method providers, and lists manager
 * types through reflection. Most lookups follow one pattern: read the request's current filter,
 * AND extra conditions onto it, store it back with request.Filter, then call GetSingle or GetList.
 * Because the filter lives on the request object, any conditions the caller already set are kept,
 * and methods that call one another pass their conditions along. The autocomplete methods page
 * their queries to (0, 10), and when nothing matches they return a single "No Data found" option
 * with value "0". RefreshDataApis walks every IManager type and refreshes each one's registrations
 * through a per-type overload.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Ellano.Core;
using Ellano.Platform.Data;
using Ellano.Platform.Managers;
using System.Text.Json;
using Ellano.Data.Sql;
using Ellano.Data.Expressions;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Core.Helpers.AutoComplete;
using Ellano.Core.Helpers;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;

namespace Ellano.Platform.DataSources.Managers {
    partial class DataApiManager : BaseManager, IDataApiManager {
        /// <summary>
        /// Finds the one DataApi whose package, app, module, method, request type and HasIdValue
        /// flag all match, and whose parameter-name columns match the keys of Parameters slot by
        /// slot.
        /// </summary>
        public SelectResponse<DataApi> GetDataApi(SelectRequest request, string PackageName, string AppName, string ModuleName, string MethodName,
            IDictionary<string, object> Parameters, int RequestTypeId, bool HasIdvalue) {
            var filter = request.Filter();
            filter = filter & Exp.EqString(DataApi.Property.PackageName.ToString(), PackageName) & Exp.EqString(DataApi.Property.AppName.ToString(), AppName)
                & Exp.EqString(DataApi.Property.ModuleName.ToString(), ModuleName) & Exp.EqString(DataApi.Property.MethodName.ToString(), MethodName)
                & Exp.Eq(DataApi.Property.RequestTypeId.ToString(), RequestTypeId) & Exp.Eq(DataApi.Property.HasIdValue.ToString(), HasIdvalue);
            // Slots are numbered from 1, so the first key is compared with column paramname1, the
            // second with paramname2, and so on, in the dictionary's enumeration order.
            var paramIndex = 0;
            if (Parameters != null) {
                foreach (var paramKey in Parameters.Keys) {
                    paramIndex++;
                    filter = filter & Exp.EqString("paramname" + paramIndex, paramKey);
                }
            }
            // The remaining slots up to eight must be empty strings, so an API that declares extra
            // parameters is not matched. For example, with two keys, paramname1 and paramname2
            // must equal those keys and paramname3 through paramname8 must equal "". With eight or
            // more keys no padding conditions are added.
            if (paramIndex < 8) {
                for (int i = paramIndex + 1; i <= 8; i++) {
                    filter = filter & Exp.EqString("paramname" + i, "");
                }
            }
            // Writing the filter back changes the caller's request, so any later use of that
            // request object still carries these conditions.
            request.Filter(filter);
            return GetSingle<DataApi>(request);
        }

        [SelectMethod(ApiName = "Get DataApi", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "get",
            Description = "To get dataapi by id", UniqueName = "ellano_platform_dataapis_getdataapi", HasIdValue = true)]
        public SelectResponse<DataApi> GetDataApi(SelectRequest request, long DataApiId) {
            // Adds the id condition on top of whatever the caller's filter already restricts.
            var filter = request.Filter();
            filter = filter & Exp.Eq(DataApi.Property.DataApiId.ToString(), DataApiId);
            request.Filter(filter);
            return GetSingle<DataApi>(request);
        }

        [SelectMethod(ApiName = "Get DataApi Execution Data", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "getdataapiexecutiondata",
            Description = "To get dataapiexecutiondata by id", UniqueName = "ellano_platform_dataapis_getdataapiexecutiondata", HasIdValue = true)]
        public SelectResponse<DataApi> GetDataApiExecutionData(SelectRequest request, long DataApiId) {
            // Both managers are resolved from the dependency container on every call instead of
            // being held as fields.
            var _formManager = Dependency.DependencyConfig.Resolve<Forms.Managers.IFormManager>();
            var _reportManager = Dependency.DependencyConfig.Resolve<Analytics.Managers.IReportManager>();
            var filter = request.Filter();
            // After this call the request's filter also contains the DataApiId condition, and that
            // same request is passed to the form and report lookups below.
            var response = GetDataApi(request, DataApiId);
            if (response.Result != null) {
                // IdValue holds the id of a form or a report depending on ExecutionTypeId and is
                // converted with Convert.ToInt64. For any other execution type the DataApi is
                // returned without extra names.
                if (response.Result.ExecutionTypeId == (int)ExecutionType.Form) {
                    var resForm = _formManager.GetForm(request, Convert.ToInt64(response.Result.IdValue));
                    if (resForm.Result != null) {
                        response.Result.FormName = resForm.Result.FormName;
                        response.Result.FormUniqueId = resForm.Result.FormUniqueId;
                    }
                } else if (response.Result.ExecutionTypeId == (int)ExecutionType.Report) {
                    var resReport = _reportManager.GetReport(request, Convert.ToInt64(response.Result.IdValue));
                    if (resReport.Result != null) {
                        response.Result.ReportName = resReport.Result.ReportName;
                        response.Result.ReportUniqueId = resReport.Result.UniqueId;
                    }
                }
                return response;
            }
            // Reached only when no DataApi matched the id.
            return SelectResponse<DataApi>.CreateErrorResponse("Error", "No Data Found");
        }

        [SelectMethod(ApiName = "Get DataApis", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "get",
            Description = "To get all dataapis", UniqueName = "ellano_platform_dataapis_getdataapis")]
        public SelectResponse<List<DataApi>> GetDataApis(SelectRequest request) {
            // Adds no condition of its own, so the rows and paging depend entirely on the caller's
            // request.
            return GetList<DataApi>(request);
        }

        /// <summary>
        /// Narrows the caller's filter to the registrations that belong to a single installed app.
        /// </summary>
        public SelectResponse<List<DataApi>> GetDataApis(SelectRequest request, long InstalledAppId) {
            var filter = request.Filter();
            filter = filter & Exp.Eq(DataApi.Property.InstalledAppId.ToString(), InstalledAppId); 
            request.Filter(filter);
            return GetList<DataApi>(request);
        }

        /// <summary>
        /// Matches on the string UniqueId rather than the numeric DataApiId.
        /// </summary>
        public SelectResponse<DataApi> GetDataApi(SelectRequest request, string UniqueId) {
            var filter = request.Filter();
            filter = filter & Exp.Eq(DataApi.Property.UniqueId.ToString(), UniqueId);
            request.Filter(filter);
            return GetSingle<DataApi>(request);
        }

        [DeleteMethod(ApiName = "Delete DataApi", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "delete",
            ParamName1 = "id", Description = "To delete dataapi by id", UniqueName = "ellano_platform_dataapis_deletedataapis")]
        public ActionResponse Delete(ActionRequest request, long Id) {
            // The commit runs only when StartedLocal shows that this call began the transaction;
            // when an outer caller already opened one, committing is left to that caller. The
            // early error returns leave the using block without committing.
            using (var trans = request.BeginTransaction()) {
                // The lookup is derived from the action request so that it runs within the same
                // request context as the delete.
                var sRequest = SelectRequest.FromRequest(request);
                var response = GetDataApi(sRequest, Id);
                if (response.Result == null) {
                    return ActionResponse.CreateErrorResponse("Error", "No Data Found");
                }
                // Records flagged IsDefault are refused with error code "1" before any delete
                // runs.
                if (response.Result.IsDefault) {
                    return ActionResponse.CreateErrorResponse("1", "Error: It is System generated DataApi");
                }
                _repository.Delete<Entities.DataApiEntity>(request, Id);
                if (trans.StartedLocal) request.CommitTransaction();
                return ActionResponse.CreateSuccessResponse("Deleted");
            }
        }

        [SelectMethod(ApiName = "Get Properties", PackageName = "ellano", ParamName1 = "paramtype",AppName = "platform", ModuleName = "dataapis", MethodName = "getproperties",
            Description = "To get properties", UniqueName = "ellano_platform_dataapis_getproperties")]
        public SelectResponse<string> GetProperties(SelectRequest srequest, string paramType) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            // The two true arguments make Type.GetType throw when the type cannot be found and
            // ignore case in the name. A name from another assembly needs its assembly-qualified
            // form, such as the values IManagerAutoComplete returns.
            Type type = Type.GetType(paramType, true,true);
            // GetProperties with no arguments returns only public properties, static and instance,
            // including inherited ones.
            PropertyInfo[] objProperties = type.GetProperties();
            foreach (PropertyInfo property in objProperties) {
                // Each value is the property type's full name, a comma, then the assembly's
                // display name, so the text can be passed back into this method as paramType.
                result.Add(property.Name, property.PropertyType.FullName + "," + property.PropertyType.Assembly);
            }
            // The dictionary is returned as a JSON object string of property name to type string,
            // not as a typed result.
            string propertyJson = JsonSerializer.Serialize(result);
            var response = new SelectResponse<string> {
                Result = propertyJson,
            };
            return response;
        }

        [SelectMethod(ApiName = "Get MethodProvider", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "getmethodprovider",
            Description = "To get method provider by id", UniqueName = "ellano_platform_dataapis_getmethodprovider", ParamName1 = "methodproviderid")]
        public SelectResponse<MethodProvider> GetMethodProvider(SelectRequest request, long MethodProviderId) {
            var filter = request.Filter();
            // Mirrors GetDataApi by id, but against the MethodProvider table.
            filter = filter & Exp.Eq(MethodProvider.Property.MethodProviderId.ToString(), MethodProviderId);
            request.Filter(filter);
            return GetSingle<MethodProvider>(request);
        }

        public SelectResponse<MethodProvider> GetMethodProvider(SelectRequest request, string UniqueId) {
            // Looks a provider up by its UniqueId string instead of its numeric id.
            var filter = request.Filter();
            filter = filter & Exp.Eq(MethodProvider.Property.UniqueId.ToString(), UniqueId);
            request.Filter(filter);
            return GetSingle<MethodProvider>(request);
        }


        [SelectMethod(ApiName = "Get MethodProviders", ParamName1 = "systemname", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis",
            MethodName = "getmethodproviders", Description = "To get all method providers using systemname", UniqueName = "ellano_platform_dataapis_getmethodproviders")]
        public SelectResponse<List<MethodProvider>> GetMethodProviders(SelectRequest request, string SystemName) {
            var filter = request.Filter();
            // Returns every provider registered under the given SystemName, within the caller's
            // filter and paging.
            filter = filter & Exp.Eq(MethodProvider.Property.SystemName.ToString(), SystemName);
            request.Filter(filter);
            return GetList<MethodProvider>(request);
        }

        [SelectMethod(ApiName = "Get MethodProviders", ParamName1 = "systemname",  ParamName2 = "requesttypeid", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis",
            MethodName = "getmethodproviders", Description = "To get all method providers using systemname and requesttypeid", UniqueName = "ellano_platform_dataapis_getmethodprovidersbyrequesttypeid")]
        public SelectResponse<List<MethodProvider>> GetMethodProviders(SelectRequest request, string SystemName, int RequestTypeId) {
            var filter = request.Filter();
            // Both conditions must hold, so only providers with this SystemName and this
            // RequestTypeId are returned.
            filter = filter & Exp.And(Exp.Eq(MethodProvider.Property.SystemName.ToString(), SystemName), Exp.Eq(MethodProvider.Property.RequestTypeId.ToString(), RequestTypeId));
            request.Filter(filter);
            return GetList<MethodProvider>(request);
        }

        [SelectMethod(ApiName = "Get Method Providers AutoComplete", AppName = "platform",
             Description = "To Get method providers", UniqueName = "ellano_platform_dataapis_getmethodproviderautocomplete",
             MethodName = "methodproviderautocomplete", ModuleName = "dataapis", PackageName = "ellano", ParamName1 = "systemname", ParamName2 = "term", ParamName3 = "authtoken")]
        public SelectResponse<List<Option>> MethodProviderAutoComplete(SelectRequest srequest, string systemname, string term, string authtoken) {
            // The literal text "undefined" is treated like an empty term, so no MethodName
            // condition is added.
            if (!string.IsNullOrEmpty(term) && term != "undefined") {
                var filter = srequest.Filter();
                filter &= Exp.Like(MethodProvider.Property.MethodName.ToString(), term);
                srequest.Filter(filter);
            }
            // Paging is fixed at (0, 10) whatever paging the caller asked for.
            srequest.SetPaging(0, 10);
            // Goes through GetMethodProviders, so the SystemName condition is added on top of the
            // term condition and any caller filter.
            var methodProvidersRes = GetMethodProviders(srequest, systemname);
            var methodProviders = methodProvidersRes.Result;
            foreach (var item in methodProviders) {
                // ParamTypes holds a JSON object mapping parameter names to types and is rewritten
                // to a comma-separated list of the names alone. For example,
                // {"request":"…","id":"…"} becomes "request,id". This changes the returned
                // entities themselves.
                var paramTypes = item.ParamTypes != null ? JsonSerializer.Deserialize(item.ParamTypes,
                    typeof(Dictionary<string, string>)) as Dictionary<string, string> : null;
                item.ParamTypes = "";
                if (paramTypes != null) {
                    foreach (var param in paramTypes.Keys) {
                        item.ParamTypes += param + ",";
                    }
                }
                // Trims the trailing comma, so "request,id," becomes "request,id"; a provider with
                // no parameters keeps "".
                if (item.ParamTypes.Contains(',')) {
                    item.ParamTypes = item.ParamTypes.Remove(item.ParamTypes.Length - 1, 1);
                }
            }
            List<Option> options= new List<Option>();
            // Each option shows MethodName with its parameter list, for example
            // "GetForm(request,id)", and uses MethodProviderId as its value.
            if (methodProvidersRes.Result.Count > 0)
                options = methodProviders.Select(obj => new Option(obj.MethodName + "(" + obj.ParamTypes + ")", obj.MethodProviderId.ToString())).ToList();
            else
                options.Add(new Option("No Data found", "0"));
            var response = new SelectResponse<List<Option>> {
                Result = options,
                TotalRecords = options.Count
            };
            return response;

        }

        [SelectMethod(ApiName = "get method providers autocomplete by requesttypeid", AppName = "platform",
            Description = "to get method providers by requesttypeid", UniqueName = "ellano_platform_dataapis_getmethodprovidersautocompletebyrequesttypeid",
            MethodName = "methodproviderautocompletebyrequesttype", ModuleName = "dataapis", PackageName = "ellano", ParamName1 = "requesttypeid", ParamName2 = "systemname", ParamName3 = "term", ParamName4 = "authtoken")]
        public SelectResponse<List<Option>> MethodProviderAutoCompleteByRequestType(SelectRequest srequest, int requesttypeid, string systemname, string term, string authtoken) {
            // Adds the RequestTypeId condition to the request before delegating, so the term and
            // SystemName conditions are combined with it.
            var filter = srequest.Filter();
            filter &= Exp.Eq(MethodProvider.Property.RequestTypeId.ToString(), requesttypeid);
            srequest.Filter(filter);
            var response = MethodProviderAutoComplete(srequest, systemname, term, authtoken);
            return response;

        }


        [SelectMethod(ApiName = "Get Managers", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "getmanagers"
            , Description = "To get all managers using systemname", UniqueName = "ellano_platform_dataapis_getmanagers")]
        public SelectResponse<List<string>> GetManagers(SelectRequest request) {
            
            List<string> res = new List<string>();
            // Reads distinct SystemName values straight from the method provider table with the
            // Select builder instead of loading whole MethodProvider rows.
            var s = new Select("ellanodatasources_methodproviders").Columns("SystemName")
                .Distinct();
            var dt = GetDataTable(request,s,null);

            string r = "";
            // Each row's SystemName is converted to text and added in the order the table returns
            // it.
            for (int a = 0; a < dt.Rows.Count; a++) {
                r= dt.Rows[a]["SystemName"].ToString();
                res.Add(r);
            }

            var response = new SelectResponse<List<string>> {
                Result = res,
            };
            return response;
        }

        [SelectMethod(ApiName = "Get Managers AutoComplete", AppName = "platform",
            Description = "To Get managers", UniqueName = "ellano_platform_dataapis_getmanagerautocomplete",
            MethodName = "managerautocomplete", ModuleName = "dataapis", PackageName = "ellano", ParamName1 = "term", ParamName2 = "authtoken")]
        public SelectResponse<List<Option>> ManagerAutoComplete(SelectRequest srequest, string term, string authtoken) {
            var filter = srequest.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined") {
                // Unlike MethodProviderAutoComplete, this matches the term against SystemName
                // rather than MethodName.
                filter &= Exp.Like(MethodProvider.Property.SystemName.ToString(), term);
            }
            srequest.Filter(filter);
            srequest.SetPaging(0, 10);
            // The ten-row page is applied to MethodProvider rows before Distinct, so fewer than
            // ten names come back when several rows share a SystemName.
            var methodProvidersRes = GetList<MethodProvider>(srequest);
            var methodProviders = methodProvidersRes.Result.Select(a => a.SystemName).Distinct();
            List<Option> options = new List<Option>();
            // The check uses the raw row count, which is above zero whenever any row matched, even
            // if all rows share one name.
            if (methodProvidersRes.Result.Count > 0)
                options = methodProviders.Select(obj => new Option(obj, obj)).ToList();
            else
                options.Add(new Option("No Data found", "0"));
            // Shortens only the display text: it takes the part before the first comma, then the
            // last dot-separated segment. For example,
            // "Ellano.Platform.Forms.Managers.FormManager, Ellano.Platform" shows as
            // "FormManager", while the value keeps the full text. "No Data found" has no comma or
            // dot and stays as it is.
            foreach (var item in options) {
                var sysNameWithParams = item.SelectText.Split(',');
                var sysName = sysNameWithParams[0].Split('.');
                item.SelectText = sysName[sysName.Length - 1];
            }

            var response = new SelectResponse<List<Option>> {
                Result = options,
                TotalRecords = options.Count
            };
            return response;
        }

        [SelectMethod(ApiName = "Get IManager AutoComplete", AppName = "platform",
            Description = "To IManager AutoComplete", UniqueName = "ellano_platform_dataapis_getimanagerautocomplete",
            MethodName = "imanagerautocomplete", ModuleName = "dataapis", PackageName = "ellano", ParamName1 = "term", ParamName2 = "authtoken")]
        public SelectResponse<List<Option>> IManagerAutoComplete(SelectRequest srequest, string term, string authtoken) {
            var Managers = _reflectionHelper.FindClassesOfType<IManager>(true);
            if (!string.IsNullOrEmpty(term) && term != "undefined") {
                // The term is matched case-insensitively anywhere in the type's FullName, in
                // memory, with no paging, so every matching type is returned.
                Managers = Managers.Where(obj => obj.FullName.Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();

            }
            List<Option> options = new List<Option>();
            // FullName serves as both text and value, and the AssemblyQualifiedName is passed as a
            // third argument, which is the form Type.GetType in GetProperties can resolve across
            // assemblies.
            if (Managers.ToList().Count > 0)
                options = Managers.Select(obj => new Option(obj.FullName, obj.FullName, obj.AssemblyQualifiedName)).ToList();
            else
                options.Add(new Option("No Data found", "0"));
            var response = new SelectResponse<List<Option>> {
                Result = options,
                TotalRecords = options.Count
            };
            return response;
        }

        public ActionResponse RefreshDataApis(ActionRequest request) {
            // Refreshes every IManager type by passing its AssemblyQualifiedName to the per-type
            // overload; a failing type does not stop the loop.
            var Managers = _reflectionHelper.FindClassesOfType<IManager>(true);
             IEnumerable<string> errors = new List<string>();
            foreach (var type in Managers) {
                var result = RefreshDataApis(request, type.AssemblyQualifiedName);
                if (result.Status == ResponseStatus.Error)
                    errors = errors.Concat(result.Errors);
            }
            // DataApiList is replaced with an empty list after the loop whether or not any type
            // failed.
            DataApiList = new List<DataApiOptions>();
            // Success is reported only when no type returned an error; otherwise the error
            // response carries every collected message.
            if (errors.ToList().Count == 0)
                return ActionResponse.CreateSuccessResponse("Refreshed");
            else
                return ActionResponse.CreateErrorResponse("Refreshed", errors);
        }

    }
}
