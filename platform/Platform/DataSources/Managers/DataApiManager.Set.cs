/*
 * Runs one data API write request and returns its result as an ActionResponse, recording the call
 * in an API log along the way. Set first checks for an identity and, if a source name is given,
 * sets the caller's source from it. It then looks for a matching entry in DataApiList, the
 * in-memory cache of reflected methods, and invokes it. On a cache miss it loads the DataApi
 * definition and branches on its API type and execution type: integration, custom reflected
 * method, report, or generic form save. Custom methods it runs are added to DataApiList, so
 * matching later calls use the first path. The finally block writes the log only when some step
 * has set isCustomLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Reflection;
using Ellano.Dependency;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.Forms.Managers;
using Ellano.Platform.Integrations.Managers;
using Ellano.Platform.Integrations.Requests;
using Ellano.Platform.Analytics.Requests;
using Ellano.Platform.Analytics.Managers;
using System.Dynamic;
using Ellano.Security.Principal;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Enums;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager
    {
        public ActionResponse Set(ActionRequest request, SetApiOptions options)
        {
            // A missing identity is rejected before the log is built and before the try block, so
            // this failure is never logged.
            if (request.Identity == null) return ActionResponse.CreateErrorResponse("417", "User Authentication Failed");
            var isCustomLog = false;
            var isTransaction = false;
            // Integration calls are always logged; isReturn is only used to turn that on.
            var isReturn = options.IsIntegration;
            if (isReturn) isCustomLog = true;
            // RequestObject prefers Data, falls back to ListData, and is null when both are
            // absent; Parameters becomes an empty string rather than null.
            var log = new Requests.DataApiLog
            {
                RequestUrl = options.RequestUrl,
                RequestObject = options.Data != null ? JsonSerializer.Serialize(options.Data) : options.ListData != null ? JsonSerializer.Serialize(options.ListData) : null,
                IdValue = options.IdValue,
                Parameters = options.Parameters == null ? "" : JsonSerializer.Serialize(options.Parameters),
                RefId = options.RefId,
                DataApiLogId = options.DataApiLogId,
                RemotePkId = options.RemotePkId
            };

            try
            {
                dynamic res = null;
                Infos.DataApiOptions dataApiOptions = null;
                // selectRequest is derived from request once and used for every source, form, API
                // and report lookup below.
                var selectRequest = SelectRequest.FromRequest(request);
                var formManager = DependencyConfig.Resolve<IFormManager>();

                if (!string.IsNullOrEmpty(options.SourceName))
                {
                    var sourceManager = DependencyConfig.Resolve<ISourceManager>();
                    var sources = sourceManager.GetSource(selectRequest, options.SourceName);
                    if (sources.Result == null) return ActionResponse.CreateErrorResponse("417", "Source not found");
                    // This writes the named source's id into the caller's identity, which is the
                    // same request later passed to the invoked methods.
                    request.Identity.SourceId = sources.Result.SourceId;
                }

                // For dynamic form saves, the saved record's primary key is copied into log.PkId
                // after execution.
                if (options.MethodName == "savedynform")
                {
                    isTransaction = true;
                    // Id 0 is rejected, as is an id whose form lookup returns null.
                    var formId = Convert.ToInt64(options.IdValue);
                    if (formId == 0) return ActionResponse.CreateErrorResponse("417", "Form Not Found !");
                    var form = formManager.GetForm(selectRequest, formId).Result;
                    if (form == null) return ActionResponse.CreateErrorResponse("417", "Form Not Found !");
                    var key = form.PrimaryKeyColumn;
                    var keyData = options.Data;
                    if (keyData.ContainsKey(key))
                    {
                        var pkRefId = 0L;
                        var pkRefIdVal = keyData[form.PrimaryKeyColumn].ToString();
                        // A key value that does not parse as a long leaves pkRefId at 0, so RefId
                        // is logged as 0 rather than failing.
                        long.TryParse(pkRefIdVal, out pkRefId);
                        log.RefId = pkRefId;
                    }
                }
                // The first filter runs against the cache and keeps entries with SetOptions for
                // this request type and tenant. After ToList the second filter needs equal
                // package, app, module and method names. It also needs the same DataApiId, unless
                // options.DataApiId is 0, and the same parameter keys in the same order. Keys
                // {a,b} against cached {b,a} do not match. When options.Parameters is null, the
                // cached Parameters must also be null.
                dataApiOptions = DataApiList.Where(a => a.SetOptions != null && a.RequestTypeId == options.RequestTypeId && a.TenantId == request.Identity.TenantId)
                    .ToList().Where(a => a.SetOptions == null ? a.SetOptions == options :
                    a.SetOptions.PackageName == options.PackageName && a.SetOptions.AppName == options.AppName &&
                    a.SetOptions.ModuleName == options.ModuleName && a.SetOptions.MethodName == options.MethodName &&
                    (options.DataApiId == 0 || a.DataApiId == options.DataApiId) &&
                    (options.Parameters != null ? a.SetOptions.Parameters != null && a.SetOptions.Parameters.Keys.SequenceEqual(options.Parameters.Keys) :
                    a.SetOptions.Parameters == options.Parameters)).FirstOrDefault();

                if (dataApiOptions is not null)
                {
                    if (dataApiOptions.EnableLog) isCustomLog = true;
                    log.DataApiId = dataApiOptions.DataApiId;
                    log.ApiName = dataApiOptions.ApiName;
                    log.StatusCode = 0;
                    log.RequestUrl = options.RequestUrl;
                    log.ApiTypeId = dataApiOptions.ApiTypeId;
                    log.RequestTypeId = options.RequestTypeId;

                    // Starting from the ActionRequest, BuildRequest adds arguments using the
                    // cached alias names and data types. Its ParamTypes list is used to pick the
                    // method overload.
                    var buildRequest = BuildRequest(selectRequest, new Requests.DataApiOptions
                    {
                        RequestParameters = new List<object> { request },
                        ParamTypes = new List<Type> { typeof(ActionRequest) },
                        SetOptions = options,
                        AliasNames = dataApiOptions.AliasNames,
                        DataTypes = dataApiOptions.DataTypes
                    });
                    if (buildRequest.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("417", "Invalid Parameters");

                    var buildData = buildRequest.Result;
                    // The method is found by name and the exact parameter type array, then invoked
                    // on the cached instance. Exceptions it throws arrive wrapped by reflection,
                    // which is why the catch block reads InnerException.
                    res = dataApiOptions.Constructor.GetType().GetMethod(dataApiOptions.MethodFullName, buildData.ParamTypes.ToArray())
                        .Invoke(dataApiOptions.Constructor, buildData.RequestParameters.ToArray());
                    // These lines overwrite the shared cached entry with this call's arguments and
                    // options.
                    dataApiOptions.ParamTypes = buildData.ParamTypes;
                    dataApiOptions.RequestParameters = buildData.RequestParameters;
                    dataApiOptions.SetOptions = options;
                }
                else
                {
                    var dataApi = new SelectResponse<DataSources.Infos.DataApi>();
                    // A nonzero DataApiId wins. Otherwise the definition is found by its name
                    // tuple, parameters, request type and HasIdValue.
                    if (options.DataApiId != 0) dataApi = GetDataApi(selectRequest, options.DataApiId);
                    else dataApi = GetDataApi(selectRequest, options.PackageName, options.AppName, options.ModuleName,
                        options.MethodName, options.Parameters, options.RequestTypeId, options.HasIdValue);

                    if (dataApi.Result is null) return ActionResponse.CreateErrorResponse(GetErrorCode(GetType().Name,
                        MethodBase.GetCurrentMethod().Name, dataApi.Message), "DataApi Not Found");
                    if (dataApi.Result.EnableLog) isCustomLog = true;
                    log.DataApiId = dataApi.Result.DataApiId;
                    log.ApiName = dataApi.Result.ApiName;
                    log.StatusCode = 0;
                    log.RequestObject = options.Data != null ? JsonSerializer.Serialize(options.Data) : options.ListData != null ? JsonSerializer.Serialize(options.ListData) : null;
                    log.ApiTypeId = dataApi.Result.ApiTypeId;
                    log.RequestTypeId = options.RequestTypeId;

                    // Integration-type APIs are handed to the integrator unless the call already
                    // comes from an integration, in which case it falls through to local
                    // execution. The early return still runs the finally block, and the log is
                    // written only if isCustomLog is set.
                    if (dataApi.Result.ApiTypeId == (int)ApiType.Integration && !options.IsIntegration)
                    {
                        var integratorManager = DependencyConfig.Resolve<IIntegratorManager>();
                        var executeService = new ExecuteService
                        {
                            SetOptions = options,
                            DataApiInfo = dataApi.Result,
                            RequestUrl = options.RequestUrl
                        };
                        res = integratorManager.ExecuteIntegratorService(request, executeService);
                        log.ResponseObject = JsonSerializer.Serialize(res);
                        return res;
                    }

                    string fromUrl = dataApi.Result.FromUrl;
                    // An empty MappingJson gives a null mapping. It serves as alias names for
                    // custom methods and as the compare template for generic saves.
                    var mapping = String.IsNullOrEmpty(dataApi.Result.MappingJson) ? null : JsonSerializer.Deserialize(dataApi.Result.MappingJson, typeof(Dictionary<string, object>)) as Dictionary<string, object>;
                    if (dataApi.Result.ExecutionTypeId == (int)ExecutionType.Customize)
                    {
                        // SystemName must resolve through Type.GetType, and the type needs a
                        // public parameterless constructor for Activator.CreateInstance.
                        var type = Type.GetType(dataApi.Result.SystemName);
                        var constructor = Activator.CreateInstance(type);
                        var param = new List<object> { request };
                        var paramTypes = new List<Type> { typeof(ActionRequest) };
                        var paramType = dataApi.Result.ParamTypes;
                        // ParamTypes holds JSON for a string-to-string dictionary of parameter
                        // data types.
                        var dataType = JsonSerializer.Deserialize(paramType, typeof(Dictionary<string, string>));
                        var buildRequest = BuildRequest(selectRequest, new Requests.DataApiOptions
                        {
                            AliasNames = mapping,
                            DataTypes = dataType,
                            RequestParameters = param,
                            SetOptions = options,
                            ParamTypes = paramTypes,
                        });
                        if (buildRequest.Status == ResponseStatus.Error) return ActionResponse.CreateErrorResponse("417", "Invalid Parameters");

                        var buildData = buildRequest.Result;
                        res = constructor.GetType().GetMethod(dataApi.Result.MethodFullName, buildData.ParamTypes.ToArray()).Invoke(constructor, buildData.RequestParameters.ToArray());
                        buildData.MethodFullName = dataApi.Result.MethodFullName;
                        buildData.RequestTypeId = options.RequestTypeId;
                        buildData.TenantId = request.Identity.TenantId;
                        buildData.ApiName = dataApi.Result.ApiName;
                        buildData.EnableLog = dataApi.Result.EnableLog;
                        buildData.ApiTypeId = dataApi.Result.ApiTypeId;
                        buildData.DataApiId = dataApi.Result.DataApiId;
                        buildData.AliasNames = mapping;
                        buildData.DataTypes = dataType;
                        buildData.ParamTypes = paramTypes;
                        buildData.Constructor = constructor;
                        // The built entry carries the method, the instance and the metadata the
                        // cache filter reads. Integration calls are not cached.
                        if (!options.IsIntegration) DataApiList.Add(buildData);
                    }
                    else if (dataApi.Result.ExecutionTypeId == (int)ExecutionType.Report)
                    {
                        var staticFilter = string.Empty;
                        // An explicit StaticFilter is used as given; only the stored filter gets
                        // placeholder substitution.
                        if (!string.IsNullOrEmpty(options.StaticFilter))
                        {
                            staticFilter = options.StaticFilter;
                        }
                        else
                        {
                            staticFilter = dataApi.Result.StaticFilter;
                            if (options.Data != null && staticFilter != null)
                            {
                                foreach (var item in options.Data)
                                {
                                    // Placeholders in square brackets take values from Data and
                                    // those in braces take values from Parameters. For example,
                                    // "Cust = [CustomerId] AND Region = {region}" with CustomerId
                                    // 5 and region 3 becomes "Cust = 5 AND Region = 3". A null
                                    // value removes its placeholder.
                                    staticFilter = staticFilter.Replace("[" + item.Key + "]", item.Value?.ToString());
                                }
                            }
                            if (options.Parameters != null && staticFilter != null)
                            {
                                foreach (var item in options.Parameters)
                                {
                                    staticFilter = staticFilter.Replace("{" + item.Key + "}", item.Value?.ToString());
                                }
                            }
                        }
                        var reportManager = DependencyConfig.Resolve<IReportManager>();
                        var reportViewerRequest = new ReportViewer
                        {
                            ReportId = Convert.ToInt64(dataApi.Result.IdValue),
                            StaticFilter = staticFilter
                        };
                        if (String.IsNullOrEmpty(options.ReturnType)) options.ReturnType = "JSONarray";
                        res = reportManager.GetReportjson(selectRequest, reportViewerRequest.ReportId, reportViewerRequest.StaticFilter, options.ReturnType);
                        // Report results return directly with Result unserialized, unlike the
                        // shared path below, which serializes Result. An empty code becomes "0".
                        return new ActionResponse
                        {
                            Code = string.IsNullOrEmpty(res.Code) ? "0" : res.Code,
                            Message = res.Message,
                            Result = res.Result,
                            Errors = res.Errors,
                            Status = res.Status
                        };
                    }
                    else if (dataApi.Result.ExecutionTypeId == (int)ExecutionType.GenericDML)
                    {
                        dynamic custom = new ExpandoObject();
                        var idValue = Convert.ToInt64(dataApi.Result.IdValue);
                        if (mapping is not null)
                        {
                            // The same MappingJson is parsed a second time into a separate
                            // dictionary, which CompareJson receives alongside mapping.
                            var mappingFields = String.IsNullOrEmpty(dataApi.Result.MappingJson) ? null : JsonSerializer.Deserialize(dataApi.Result.MappingJson, typeof(Dictionary<string, object>)) as Dictionary<string, object>;
                            var givenVal = options.Data;
                            var compareManager = DependencyConfig.Resolve<IProviderManager>();
                            var resp = compareManager.CompareJson(givenVal, mapping, mappingFields);
                            // On success CompareJson's result is JSON text that becomes the
                            // ExpandoObject saved as the form record. Without a mapping, an empty
                            // ExpandoObject is saved.
                            if (resp.Status == ResponseStatus.Success) custom = JsonSerializer.Deserialize(resp.Result.ToString(), typeof(ExpandoObject));
                            else
                            {
                                // A failed comparison is returned as is, and because isCustomLog
                                // is not yet set for this path it is logged only for integration
                                // or EnableLog calls.
                                log.ResponseObject = JsonSerializer.Serialize(resp);
                                log.StatusCode = 2;
                                log.ExceptionMessage = resp.Message;
                                return resp;
                            }
                        }
                        // IdValue here is the form id; generic saves are always logged, and the
                        // record key from Result goes to PkId.
                        res = formManager.SaveDynForm(request, idValue, custom);
                        isCustomLog = true;
                        log.PkId = res.Result == null ? 0 : res.Result;
                    }
                }
                // The invoked method's result is serialized to a JSON string here, so callers
                // receive Result as text. TotalRecords is passed through.
                var data = new ActionResponse
                {
                    Code = string.IsNullOrEmpty(res.Code) ? "0" : res.Code,
                    Message = res.Message,
                    Result = res.Result == null ? null : JsonSerializer.Serialize(res.Result),
                    Errors = res.Errors,
                    Status = res.Status,
                    TotalRecords = res.TotalRecords
                };

                // Status code 2 marks a failed call in the log; the paths above set it to 0
                // beforehand.
                if (data.Status == ResponseStatus.Error) log.StatusCode = 2;
                if (isCustomLog)
                {
                    log.ResponseObject = JsonSerializer.Serialize(data);
                }
                if (isTransaction)
                {
                    // For dynamic form saves, the record key returned by the save replaces the
                    // RefId-derived key logged earlier.
                    log.PkId = res.Result == null ? 0 : res.Result;
                }
                return data;
            }
            catch (Exception ex)
            {
                // Any exception rolls back the request's transaction before the failure is logged.
                request.RollbackTransaction();
                isCustomLog = true;
                // The inner exception's message is used when present, because reflected calls wrap
                // the real error.
                var message = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                log.ExceptionMessage = message;
                log.StackTrace = ex.InnerException == null ? ex.StackTrace : ex.InnerException.StackTrace;
                log.InnerException = ex.InnerException == null ? "" : ex.InnerException.Message;
                // The logged error code is computed from the outer message, while the returned one
                // uses the chosen message.
                log.ErrorCode = GetErrorCode(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                log.StatusCode = 2;
                return ActionResponse.CreateErrorResponse(GetErrorCode(GetType().Name, MethodBase.GetCurrentMethod().Name, message), message);
            }
            finally
            {
                // The log is written on every exit, including early returns and exceptions, but
                // only when isCustomLog was set on that path.
                if (isCustomLog) SaveDataApiLog(request, log);
            }
        }
    }
}
