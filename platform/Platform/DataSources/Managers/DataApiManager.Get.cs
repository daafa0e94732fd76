/*
 * Resolves a select request to a configured data API, runs it and returns a SelectResponse whose
 * Result is a string. It first searches the in-memory DataApiList for a cached entry for the
 * caller's tenant; on a hit it calls the cached target method again by reflection. On a miss it
 * loads the definition through GetDataApi and dispatches on API and execution type: an integrator
 * service, a reflected method whose resolved options are then cached, or a report. A DataApiLog is
 * filled along whichever branch runs, and the finally block saves it only if saveLog ended up
 * true.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Ellano.Dependency;
using Ellano.Platform.Analytics.Infos;
using Ellano.Platform.Analytics.Managers;
using Ellano.Platform.Analytics.Requests;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.Integrations.Managers;
using Ellano.Platform.Integrations.Requests;
using Ellano.Platform.Managers;
using Ellano.Security.Principal;
using DataApiOptions = Ellano.Platform.DataSources.Infos.DataApiOptions;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager, IManager
    {
        /// <summary>
        /// Requires request.Identity; options supplies the lookup keys (package, app, module and
        /// method names, DataApiId, parameters, HasIdValue) and is also passed on to target calls
        /// and stored in cache entries.
        /// </summary>
        public SelectResponse Get(SelectRequest request, GetApiOptions options)
        {
            bool saveLog;
            // Returns before the try block, so no log is written for an unauthenticated call.
            if (request.Identity == null)
            {
                return SelectResponse.CreateErrorResponse("417", "User Authentication Failed");
            }

            saveLog = false;
            bool isIntegration = options.IsIntegration;
            // Integration calls are always logged, and the catch block rethrows their exceptions
            // instead of turning them into responses.
            if (isIntegration)
            {
                saveLog = true;
            }

            // Carries only the identity; it is the request used for the integrator service, report
            // table data and saving the log.
            ActionRequest getDataApiRequest = new ActionRequest
            {
                Identity = request.Identity
            };
            // Seeded from options; the branch taken below fills in the API id, name, type and
            // status before finally saves it.
            Requests.DataApiLog dataApiLog = new Requests.DataApiLog
            {
                RequestUrl = options.RequestUrl,
                RefId = options.RefId,
                DataApiLogId = options.DataApiLogId
            };
            try
            {
                dynamic requestResult = null;
                DataApiOptions dataApiRequestOption = null;
                // This request is what every target method receives as its first parameter, both
                // on cache hits and misses.
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                // A cache entry matches only when it has GetOptions, is a Select type, belongs to
                // the caller's tenant and has the same names and HasIdValue. A DataApiId of 0
                // matches any id. Parameter keys must be equal in enumeration order, so keys {a,b}
                // do not match keys enumerated as {b,a}. When options.Parameters is null, only
                // entries whose Parameters are also null match. The first match wins.
                dataApiRequestOption =
                    (from apiOption in DataApiList.Where((DataApiOptions apiOption) =>
                            apiOption.GetOptions != null && apiOption.RequestTypeId == (int)RequestTypesEnum.Select &&
                            apiOption.TenantId == request.Identity.TenantId).ToList()
                        where apiOption.GetOptions.PackageName == options.PackageName && apiOption.GetOptions.AppName == options.AppName &&
                              apiOption.GetOptions.ModuleName == options.ModuleName && apiOption.GetOptions.MethodName == options.MethodName &&
                              apiOption.GetOptions.HasIdValue == options.HasIdValue &&
                              (options.DataApiId == 0L || apiOption.DataApiId == options.DataApiId) &&
                              ((options.Parameters != null)
                                  ? apiOption.GetOptions.Parameters != null && apiOption.GetOptions.Parameters.Keys.SequenceEqual(options.Parameters.Keys)
                                  : (apiOption.GetOptions.Parameters == options.Parameters))
                        select apiOption).FirstOrDefault();


                if (dataApiRequestOption != null)
                {
                    if (dataApiRequestOption.EnableLog)
                    {
                        saveLog = true;
                    }

                    // On this path RequestTypeId comes from options; TenantName is left unset,
                    // unlike the miss path.
                    dataApiLog.DataApiId = dataApiRequestOption.DataApiId;
                    dataApiLog.ApiName = dataApiRequestOption.ApiName;
                    dataApiLog.StatusCode = 0;
                    dataApiLog.RequestUrl = options.RequestUrl;
                    dataApiLog.ApiTypeId = dataApiRequestOption.ApiTypeId;
                    dataApiLog.RequestTypeId = options.RequestTypeId;
                    // When the cached IdValue is empty, the request counts as the same if the
                    // cached Parameters are null or hold equal key/value pairs in the same order.
                    // Otherwise only IdValue is compared. Example: cached {id:5} with request
                    // {id:5} reuses the stored parameters, while {id:6} rebuilds them.
                    bool isSameRequest = (string.IsNullOrEmpty(dataApiRequestOption.GetOptions.IdValue)
                        ? ((dataApiRequestOption.GetOptions.Parameters == null) ||
                           dataApiRequestOption.GetOptions.Parameters.SequenceEqual(options.Parameters))
                        : (dataApiRequestOption.GetOptions.IdValue == options.IdValue));
                    if (!isSameRequest)
                    {
                        // Parameters are rebuilt from the current selectRequest, using the alias
                        // names and data types kept in the cache entry.
                        Requests.DataApiOptions dataApiRequestOptions = new Requests.DataApiOptions
                        {
                            AliasNames = dataApiRequestOption.AliasNames,
                            DataTypes = dataApiRequestOption.DataTypes,
                            RequestParameters = new List<object> { selectRequest },
                            ParamTypes = new List<Type> { typeof(SelectRequest) },
                            GetOptions = options
                        };
                        SelectResponse<DataApiOptions> selectDataApiRequest =
                            BuildRequest(selectRequest, dataApiRequestOptions);
                        // This early return still passes through finally, so the log is saved if
                        // saveLog is already true.
                        if (selectDataApiRequest.Status == ResponseStatus.Failed)
                        {
                            return SelectResponse.CreateErrorResponse("417", "Invalid Parameters");
                        }

                        DataApiOptions dataApiOption = selectDataApiRequest.Result;
                        // Looks up the method on the cached instance by MethodFullName and the
                        // built parameter types. A missing method or a failing call ends in the
                        // catch block.
                        requestResult = dataApiRequestOption.Constructor.GetType().GetMethod(dataApiRequestOption.MethodFullName, dataApiOption.ParamTypes.ToArray())
                            .Invoke(dataApiRequestOption.Constructor, dataApiOption.RequestParameters.ToArray());
                        // Writes the built parameters and the current options back into the shared
                        // cache entry, so the next request with these same values takes the reuse
                        // branch below.
                        dataApiRequestOption.ParamTypes = dataApiOption.ParamTypes;
                        dataApiRequestOption.RequestParameters = dataApiOption.RequestParameters;
                        dataApiRequestOption.GetOptions = options;
                    }
                    else
                    {
                        // Copies the cached list so only this call sees the new selectRequest in
                        // slot 0. The remaining parameters are the ones stored by the last
                        // rebuild.
                        List<object> requestParameters = new List<object>(dataApiRequestOption.RequestParameters);
                        requestParameters[0] = selectRequest;
                        // Unlike the parameter list, the type list is changed in place on the
                        // cached entry.
                        dataApiRequestOption.ParamTypes[0] = typeof(SelectRequest);
                        requestResult = dataApiRequestOption.Constructor.GetType().GetMethod(dataApiRequestOption.MethodFullName, dataApiRequestOption.ParamTypes.ToArray())
                            .Invoke(dataApiRequestOption.Constructor, requestParameters.ToArray());
                    }
                }
                else
                {
                    IDictionary<string, object> getDataApiParameter = options.Parameters;
                    SelectResponse<Infos.DataApi> dataApi = new SelectResponse<Infos.DataApi>();
                    // A nonzero DataApiId selects the definition directly; otherwise it is looked
                    // up by names, parameters, request type and HasIdValue.
                    if (options.DataApiId != 0L)
                    {
                        dataApi = GetDataApi(selectRequest, options.DataApiId);
                    }
                    else
                    {
                        dataApi = GetDataApi(selectRequest, options.PackageName, options.AppName, options.ModuleName, options.MethodName, getDataApiParameter, options.RequestTypeId,
                            options.HasIdValue);
                    }

                    if (dataApi.Result == null)
                    {
                        // The error code is derived from this class and method name together with
                        // the lookup's message.
                        return SelectResponse.CreateErrorResponse(
                            GetErrorCode(GetType().Name, MethodInfo.GetCurrentMethod().Name, dataApi.Message), "DataApi Not Found");
                    }

                    if (dataApi.Result.EnableLog)
                    {
                        saveLog = true;
                    }

                    dataApiLog.DataApiId = dataApi.Result.DataApiId;
                    dataApiLog.RequestTypeId = dataApi.Result.RequestTypeId;
                    dataApiLog.ApiName = dataApi.Result.ApiName;
                    // TenantName is filled only on the cache-miss path.
                    dataApiLog.TenantName = request.Identity.Name;
                    dataApiLog.StatusCode = 0;
                    dataApiLog.ApiTypeId = dataApi.Result.ApiTypeId;
                    dataApiLog.RequestTypeId = options.RequestTypeId;
                    // Integration-type APIs are handed to the integrator manager unless this call
                    // already came in as an integration. The response is returned directly and
                    // nothing is cached.
                    if (dataApi.Result.ApiTypeId == (int)ApiType.Integration && !options.IsIntegration)
                    {
                        IIntegratorManager integrationManager = DependencyConfig.Resolve<IIntegratorManager>();
                        ExecuteService useIntegrationService = new ExecuteService
                        {
                            GetOptions = options,
                            DataApiInfo = dataApi.Result,
                            RequestUrl = options.RequestUrl
                        };
                        requestResult = integrationManager.ExecuteIntegratorService(getDataApiRequest, useIntegrationService);
                        // A null integrator result maps to Failed with code "0" and an empty
                        // Result. Unlike the common mapping below, Result is produced by ToString
                        // rather than _GetSerializedData.
                        return new SelectResponse
                        {
                            Code = ((requestResult == null || string.IsNullOrEmpty(requestResult.Code)) ? "0" : requestResult.Code),
                            Message = requestResult?.Message,
                            Result = ((requestResult == null || requestResult.Result == null) ? "" : requestResult.Result.ToString()),
                            Errors = requestResult?.Errors,
                            Status = requestResult == null ? ResponseStatus.Failed : requestResult.Status,
                            TotalRecords = requestResult == null ? 0 : requestResult.TotalRecords
                        };
                    }

                    // MappingJson becomes the alias-name dictionary; an empty MappingJson gives
                    // null aliases.
                    Dictionary<string, object> dataApiAliasNames = (string.IsNullOrEmpty(dataApi.Result.MappingJson)
                        ? null
                        : (JsonSerializer.Deserialize(dataApi.Result.MappingJson, typeof(Dictionary<string, object>)) as Dictionary<string, object>));
                    if (dataApi.Result.ExecutionTypeId == (int)ExecutionType.Method)
                    {
                        // SystemName must resolve to a type with a parameterless constructor;
                        // otherwise the failure surfaces in the catch block.
                        Type targetType = Type.GetType(dataApi.Result.SystemName);
                        object targetClassConstructor = Activator.CreateInstance(targetType);
                        List<object> parameters = new List<object> { selectRequest };
                        List<Type> paramTypes = new List<Type> { typeof(SelectRequest) };
                        // The stored ParamTypes JSON is read as a string-to-string dictionary and
                        // passed to BuildRequest as DataTypes.
                        object dataType = JsonSerializer.Deserialize(dataApi.Result.ParamTypes, typeof(Dictionary<string, string>));
                        Requests.DataApiOptions dataApiRequestOptions = new Requests.DataApiOptions
                        {
                            AliasNames = dataApiAliasNames,
                            DataTypes = dataType,
                            RequestParameters = parameters,
                            GetOptions = options,
                            ParamTypes = paramTypes
                        };
                        SelectResponse<DataApiOptions> selectDataApiRequest =
                            BuildRequest(selectRequest, dataApiRequestOptions);
                        if (selectDataApiRequest.Status == ResponseStatus.Failed)
                        {
                            return SelectResponse.CreateErrorResponse("417", "Invalid Parameters");
                        }

                        DataApiOptions dataApiOption = selectDataApiRequest.Result;
                        requestResult = targetClassConstructor.GetType().GetMethod(dataApi.Result.MethodFullName, dataApiOption.ParamTypes.ToArray())
                            .Invoke(targetClassConstructor, dataApiOption.RequestParameters.ToArray());
                        // After the call, the built options are completed with the definition's
                        // identity, tenant and instance so they can serve later requests as a
                        // cache entry.
                        dataApiOption.MethodFullName = dataApi.Result.MethodFullName;
                        dataApiOption.RequestTypeId = options.RequestTypeId;
                        dataApiOption.TenantId = request.Identity.TenantId;
                        dataApiOption.ApiName = dataApi.Result.ApiName;
                        dataApiOption.EnableLog = dataApi.Result.EnableLog;
                        dataApiOption.ApiTypeId = dataApi.Result.ApiTypeId;
                        dataApiOption.DataApiId = dataApi.Result.DataApiId;
                        dataApiOption.AliasNames = dataApiAliasNames;
                        dataApiOption.DataTypes = dataType;
                        dataApiOption.ParamTypes = paramTypes;
                        dataApiOption.Constructor = targetClassConstructor;
                        // Entries resolved during integration calls are not cached, so those calls
                        // always reload the definition.
                        if (!options.IsIntegration)
                        {
                            DataApiList.Add(dataApiOption);
                        }
                    }
                    else if (dataApi.Result.ExecutionTypeId == (int)ExecutionType.Report)
                    {
                        // Filter precedence: a non-empty options.StaticFilter is used verbatim.
                        // Otherwise the stored filter is used, where blank means no filter and
                        // {key} placeholders are replaced with parameter values. Example: "Region
                        // = '{region}'" with {region: "North"} becomes "Region = 'North'". A null
                        // value removes its placeholder.
                        string reportViewStaticFilter = string.Empty;
                        if (!string.IsNullOrEmpty(options.StaticFilter))
                        {
                            reportViewStaticFilter = options.StaticFilter;
                        }
                        else
                        {
                            reportViewStaticFilter = dataApi.Result.StaticFilter;
                            if (string.IsNullOrWhiteSpace(reportViewStaticFilter))
                            {
                                reportViewStaticFilter = null;
                            }

                            if (options.Parameters != null && reportViewStaticFilter != null)
                            {
                                IDictionary<string, object> parameters = options.Parameters;
                                foreach (KeyValuePair<string, object> item in parameters)
                                {
                                    reportViewStaticFilter = reportViewStaticFilter.Replace("{" + item.Key + "}", item.Value?.ToString());
                                }
                            }
                        }

                        IReportManager reportManager = DependencyConfig.Resolve<IReportManager>();
                        // For report APIs, IdValue holds the report id; a non-numeric IdValue
                        // throws in Convert.ToInt64.
                        ReportViewer reportViewer = new ReportViewer
                        {
                            ReportId = Convert.ToInt64(dataApi.Result.IdValue),
                            StaticFilter = reportViewStaticFilter
                        };
                        // Sets the default on the caller's options object itself, so the caller
                        // sees the new value.
                        if (string.IsNullOrEmpty(options.ReturnType))
                        {
                            options.ReturnType = "JSONarray";
                        }

                        SelectResponse<Analytics.Infos.Report> selectReportResponse = reportManager.GetReport(selectRequest, reportViewer.ReportId);
                        // Reports with DataSourceId 2 are read through GetTableData and returned
                        // from here. Every other source goes through GetReportjson and the common
                        // mapping below. Report results are never cached.
                        if (selectReportResponse.Result.DataSourceId == 2)
                        {
                            dynamic selectReportDataResponse = reportManager.GetTableData(getDataApiRequest, reportViewer);
                            // Result takes the Data member of the table result; Message, Errors
                            // and Status are read even when the dynamic result is null.
                            SelectResponse reportDataResponse = new SelectResponse
                            {
                                Code = ((selectReportDataResponse == null || string.IsNullOrEmpty(selectReportDataResponse.Code))
                                    ? "0"
                                    : selectReportDataResponse.Code),
                                Message = selectReportDataResponse.Message,
                                Result = ((selectReportDataResponse == null || selectReportDataResponse.Result == null)
                                    ? ""
                                    : selectReportDataResponse.Result.Data.ToString()),
                                Errors = selectReportDataResponse.Errors,
                                Status = selectReportDataResponse.Status,
                                TotalRecords = selectReportDataResponse.TotalRecords
                            };
                            // StatusCode 2 marks a failed call in the log; it otherwise stays at
                            // the 0 set earlier.
                            if (reportDataResponse.Status == ResponseStatus.Failed)
                            {
                                dataApiLog.StatusCode = 2;
                            }

                            if (saveLog)
                            {
                                dataApiLog.ResponseObject = reportDataResponse.Result;
                            }

                            return reportDataResponse;
                        }

                        // This dynamic result falls through to the common mapping below.
                        requestResult = reportManager.GetReportjson(selectRequest, reportViewer.ReportId, reportViewer.StaticFilter, options.ReturnType);
                    }
                }

                // Target results are read dynamically, so they must expose Code, Message, Result,
                // Errors, Status and TotalRecords; a missing member throws a
                // RuntimeBinderException, which is handled by the catch. A null result maps to
                // Failed, code "0", an empty Result and 0 records.
                SelectResponse selectResponse = new SelectResponse
                {
                    Code = ((requestResult == null || string.IsNullOrEmpty(requestResult.Code)) ? "0" : requestResult.Code),
                    Message = requestResult?.Message,
                    Result = ((requestResult == null || requestResult.Result == null) ? "" : _GetSerializedData(requestResult.Result)),
                    Errors = requestResult?.Errors,
                    Status = requestResult == null ? ResponseStatus.Failed : requestResult.Status,
                    TotalRecords = requestResult == null ? 0 : requestResult.TotalRecords
                };
                if (selectResponse.Status == ResponseStatus.Failed)
                {
                    dataApiLog.StatusCode = 2;
                }

                // The response body is kept in the log only when logging is on.
                if (saveLog)
                {
                    dataApiLog.ResponseObject = selectResponse.Result;
                }

                return selectResponse;
            }
            catch (Exception ex)
            {
                // Rethrows for integration callers; finally still runs and saves the log, because
                // saveLog was set true for integration calls.
                if (isIntegration)
                {
                    throw;
                }

                saveLog = true;
                // Reflection's Invoke wraps exceptions thrown by the target method, so the inner
                // exception carries the target's own message and stack trace.
                string exceptionMessage = ((ex.InnerException == null) ? ex.Message : ex.InnerException.Message);
                dataApiLog.ExceptionMessage = exceptionMessage;
                dataApiLog.StackTrace = ((ex.InnerException == null) ? ex.StackTrace : ex.InnerException.StackTrace);
                dataApiLog.InnerException = ((ex.InnerException == null) ? "" : ex.InnerException.Message);
                // The logged error code uses the outer message, while the returned code below uses
                // the inner one when present, so the two can differ.
                dataApiLog.ErrorCode = GetErrorCode(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
                dataApiLog.StatusCode = 2;
                return SelectResponse.CreateErrorResponse(GetErrorCode(GetType().Name, MethodInfo.GetCurrentMethod().Name, exceptionMessage),
                    exceptionMessage);
            }
            finally
            {
                // Runs after every return or throw inside the try block, including the early
                // "Invalid Parameters" and "DataApi Not Found" returns.
                if (saveLog)
                {
                    SaveDataApiLog(getDataApiRequest, dataApiLog);
                }
            }
        }
    }
}
