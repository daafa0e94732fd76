/*
 * Keeps data API definitions and a persistent queue of deferred API calls. Import resolves the
 * installed app and the report, form or method provider that an API points at, then upserts a
 * DataApi record by unique id inside a transaction. SaveApiQueue stores queue rows with the
 * caller's identity encrypted. The queue executors read InQueue rows oldest first, mark each
 * InProgress, replay it through Set under its stored identity and record Completed or Failed. A
 * static flag, checked and set under a lock, makes an overlapping drain return at once, and count
 * and delete helpers work on the same queue table.
 */
using Ellano.Core.Helpers;
using Ellano.Data;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using Ellano.Platform.Apps.Managers;
using Ellano.Dependency;
using Ellano.Platform.Analytics.Managers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.DataSources.Entities;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Providers;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.Forms.Managers;

using Ellano.Platform.Managers;
using Ellano.Security.Principal;

using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Ellano.Data.Enums;
using Ellano.Data.Expressions;
using Exp = Ellano.Data.Expressions.Exp;
using Sql = Ellano.Data.Sql;
using Ellano.Platform.DataSources.Managers;
using Ellano.Data.Sorting;
using System.Linq;
using System.Net.Http.Json;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        #region Variables
        private IReflectionHelper _reflectionHelper = new ReflectionHelper();
        /// <summary>
        /// Static, so it is shared by every instance in the process; it is true while a queue drain
        /// is running.
        /// </summary>
        private static bool IsAlreadyExecuting = false;
        /// <summary>
        /// Guards the check-and-set of IsAlreadyExecuting so that two threads cannot both see false
        /// and both start a drain.
        /// </summary>
        private static readonly object queueLock = new object();
        #endregion

        #region Constructor
        public DataApiManager() : base() {

        }
        #endregion

        #region CheckInfo > Temp
        private static List<Infos.DataApiOptions> DataApiList = new List<Infos.DataApiOptions>();

        /// <summary>
        /// Instantiates every type found for IInfo and runs its query with a one-row limit under a
        /// fixed identity with tenant 2. It returns the first type whose table comes back null or
        /// whose query throws, otherwise "All Success". Types with a null query, and types that are
        /// NBaseInfo or ICommonBaseInfo, are skipped.
        /// </summary>
        public string checkInfos()
        {
            // This local is resolved from the dependency container and hides the field of the same
            // name for the rest of the method.
            var _reflectionHelper = DependencyConfig.Resolve<IReflectionHelper>();
            var lstInfos = _reflectionHelper.FindClassesOfType(typeof(IInfo), false);
            // One request is reused for every type, and paging is set again on each pass.
            SelectRequest request = new SelectRequest(null);
            request.Identity = new AppIdentity("testuser", 1);
            request.Identity.TenantId = 2;
            foreach (var type in lstInfos)
            {
                // CreateInstance and GetQuery run before the try, so an exception here propagates
                // to the caller instead of producing a type-name result.
                var baseInstance = (IInfo)Activator.CreateInstance(type);
                Sql.Select query = baseInstance.GetQuery();
                NBaseInfo baseinfo = baseInstance as NBaseInfo;
                ICommonBaseInfo commonbaseinfo = baseInstance as ICommonBaseInfo;
                try
                {
                    if (query != null && baseinfo == null && commonbaseinfo == null)
                    {
                        // Both the request paging and the query limit are set to one row, so the
                        // probe only checks that the query executes.
                        request.SetPaging(0, 1);
                        query = query.SetMaxResults(1);
                        var dt = GetDataTable(request, query);
                        // A null table is reported with the type name plus the query text, while a
                        // thrown exception reports only the type name.
                        if (dt == null)
                            return baseInstance.GetType().AssemblyQualifiedName + "query : " + query.ToString();
                    }
                }
                catch (Exception)
                {
                    return baseInstance.GetType().AssemblyQualifiedName;
                }
            }
            return "All Success";
        }
        #endregion

        /// <summary>
        /// Imports a data API definition: it resolves the linked ids, builds the record and saves
        /// it as an insert or as an update of the record with the same unique id.
        /// </summary>
        public ActionResponse<Infos.DataApi> Import(ActionRequest request, bool IsDuplicate, Providers.DataApi obj)
        {
            var appManager = DependencyConfig.Resolve<IAppManager>();
            var reportManager = DependencyConfig.Resolve<IReportManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();

            // The commits below happen only when tx.StartedLocal, so a transaction opened by an
            // outer caller is left for that caller to commit.
            using (RequestTransaction tx = request.BeginTransaction())
            {
                SelectRequest select = SelectRequest.FromRequest(request);
                List<string> lstDependencyApis = new List<string>();
                long installedAppId = 0;
                // With no InstalledAppUniqueId, installedAppId stays 0.
                if (obj.InstalledAppUniqueId != null)
                {
                    var installedApp = appManager.GetInstalledApp(select, obj.InstalledAppUniqueId).Result;
                    installedAppId = installedApp.InstalledAppId;
                }

                //check report or form
                long methodProviderId = 0;
                string id_value = "";
                if (obj.ExecutionType == ExecutionType.Report)
                {
                    // GetReport is called before ImportReport, so an existing report's id wins.
                    // ImportReport still runs in both cases, and its id is used only when no
                    // report existed beforehand.
                    var report = reportManager.GetReport(select, obj.Report.UniqueId);
                    var reportResp = reportManager.ImportReport(request, obj.Report, false);
                    id_value = report.Result == null ? reportResp.Result.ReportId.ToString() : report.Result.ReportId.ToString();
                }
                else if (obj.ExecutionType == ExecutionType.Form)
                {
                    // A form is imported only when none exists with this unique id. If that import
                    // fails, the local transaction is committed and a 417 response carries the
                    // form errors.
                    var form = formManager.GetForm(select, obj.FormUniqueId.ToString()).Result;
                    if (form == null)
                    {
                        var formResp = formManager.ImportForm(request, obj.Form, false, false);
                        if (formResp.Status == ResponseStatus.Success)
                            id_value = formResp.Result.FormId.ToString();
                        else
                        {
                            if (tx.StartedLocal) request.CommitTransaction();
                            return ActionResponse<Infos.DataApi>.CreateErrorResponse("417", formResp.Errors);
                        }
                    }
                    else
                    {
                        id_value = form.FormId.ToString();
                    }
                }
                else if (obj.ExecutionType == ExecutionType.Method)
                {
                    // Only the provider's id is kept; it decides below whether a Method-type API
                    // gets saved.
                    var methodProvider = GetMethodProvider(select, obj.MethodProviderUniqueId.ToString()).Result;
                    methodProviderId = methodProvider.MethodProviderId;
                }

                /* Saving DataApi */
                var dataApi = new Requests.DataApi()
                {
                    DataApiId = 0,
                    ApiName = obj.ApiName,
                    PackageName = obj.PackageName,
                    AppName = obj.AppName,
                    ModuleName = obj.ModuleName,
                    MethodName = obj.MethodName,
                    UniqueId = IsDuplicate ? obj.DataApiUniqueId.ToString() + "_duplicate" : obj.DataApiUniqueId.ToString(),
                    InstalledAppId = installedAppId,
                    ExecutionTypeId = (int)obj.ExecutionType,
                    RequestTypeId = (int)obj.RequestType,
                    MethodProviderId = methodProviderId,
                    IdValue = id_value,
                    Description = obj.Description,
                    MappingJson = obj.MappingJson,
                    ParamName1 = obj.ParamName1 == null ? "" : obj.ParamName1,
                    ParamName2 = obj.ParamName2 == null ? "" : obj.ParamName2,
                    ParamName3 = obj.ParamName3 == null ? "" : obj.ParamName3,
                    ParamName4 = obj.ParamName4 == null ? "" : obj.ParamName4,
                    ParamName5 = obj.ParamName5 == null ? "" : obj.ParamName5,
                    ParamName6 = obj.ParamName6 == null ? "" : obj.ParamName6,
                    ParamName7 = obj.ParamName7 == null ? "" : obj.ParamName7,
                    ParamName8 = obj.ParamName8 == null ? "" : obj.ParamName8,
                    StaticFilter = obj.StaticFilter,
                    ApiTypeId = (int)obj.ApiType,
                    HasIdValue = obj.HasIdValue
                };
                /*Checking if method is already there or not*/
                var exist = GetDataApi(select, dataApi.UniqueId);

                // Copying the existing DataApiId makes SaveDataApi update the stored record
                // instead of inserting a second one with the same unique id.
                if (exist.Result != null)
                {
                    /* Checking Already there Dataapi then updating using DataApiId */
                    dataApi.DataApiId = exist.Result.DataApiId;
                }

                // When the check below fails, this empty response is what the method returns.
                var responseApi = new ActionResponse<Infos.DataApi>();
                // A Method API needs a non-zero provider id, and Report and Form APIs need a
                // non-empty IdValue; None and Custom are always saved. In any other case nothing
                // is saved, but the transaction is still committed.
                if ((dataApi.ExecutionTypeId == (int)ExecutionType.Method && dataApi.MethodProviderId != 0) ||
                    (dataApi.ExecutionTypeId == (int)ExecutionType.Report && dataApi.IdValue != "") ||
                    (dataApi.ExecutionTypeId == (int)ExecutionType.Form && dataApi.IdValue != "") ||
                    dataApi.ExecutionTypeId == (int)ExecutionType.None ||
                    dataApi.ExecutionTypeId == (int)ExecutionType.Custom)
                {
                    responseApi = this.SaveDataApi(request, dataApi);
                }

                if (tx.StartedLocal) request.CommitTransaction();
                // lstDependencyApis is never added to in this method, so the returned Errors list
                // is empty.
                responseApi.Errors = lstDependencyApis;

                return responseApi;
            }
        }

        /// <summary>
        /// Inserts or updates one queue row. An empty ApiQueueId creates a new entity; otherwise
        /// the row with that id is overwritten.
        /// </summary>
        public ActionResponse SaveApiQueue(ActionRequest request, Requests.ApiQueue obj)
        {
            SelectRequest select = SelectRequest.FromRequest(request);

            ApiQueueEntity apiQueueEntity = new ApiQueueEntity();
            if (string.IsNullOrEmpty(obj.ApiQueueId))
            {
                apiQueueEntity.__IsNewEntity = true;
            }
            else
            {
                apiQueueEntity.__Id = obj.ApiQueueId;  // db primary column values
                apiQueueEntity.__IsNewEntity = false;
            }
            apiQueueEntity.TenantName = request.Identity.Name;
            apiQueueEntity.RequestObject = obj.RequestObject;
            // The identity is stored encrypted and later read back through
            // IdentityRegistry.GetIdentityByAuthToken by both executors, so a queued call runs as
            // the user who queued it.
            apiQueueEntity.Identity = request.Identity.Encrypt();
            apiQueueEntity.ApiStatusId = obj.ApiStatusId;
            // The status text is derived from the numeric id; an id with no ApiStatus member gives
            // a null name.
            apiQueueEntity.ApiStatus = System.Enum.GetName(typeof(ApiStatus), obj.ApiStatusId);
            apiQueueEntity.Headers = obj.Headers;
            apiQueueEntity.ResponseStatus = obj.ResponseStatus;
            apiQueueEntity.MethodName = obj.MethodName;
            apiQueueEntity.RequestUrl = obj.RequestUrl;
            apiQueueEntity.RemotePkId = obj.RemotePkId;
            apiQueueEntity.RefId = obj.RefId;
            apiQueueEntity.RefColumnName1 = obj.RefColumnName1;
            apiQueueEntity.RefColumnName2 = obj.RefColumnName2;
            apiQueueEntity.RefColumnName3 = obj.RefColumnName3;
            apiQueueEntity.RefColumnName4 = obj.RefColumnName4;
            apiQueueEntity.RefColumnValue1 = obj.RefColumnValue1;
            apiQueueEntity.RefColumnValue2 = obj.RefColumnValue2;
            apiQueueEntity.RefColumnValue3 = obj.RefColumnValue3;
            apiQueueEntity.RefColumnValue4 = obj.RefColumnValue4;

            // save the apiQueueEntity obj object to database
            var apiQueueResponse = _nsRepository.Save(request, apiQueueEntity);

            // On success only a message is returned, not the saved entity.
            if (apiQueueResponse.Status == ResponseStatus.Success)
            {
                apiQueueEntity = apiQueueResponse.Result;
                return ActionResponse.CreateSuccessResponse("Api Queue saved Successfuly", null);
            }
            else
            {
                return ActionResponse.CreateErrorResponse("417", "Api Queue Save failed");
            }
        }

        [ActionMethod(
             ApiName = "Execute Failed Api",
             PackageName = "ellano",
             AppName = "platform",
             ModuleName = "dataapis",
             MethodName = "executefailedapiqueue",
             Description = "To Execute FailedApiQueue by Api Queue",
             UniqueName = "ellano_platform_dataapis_executefailedapiqueue",
             ParamName1 = "id"
             )]
        public ActionResponse ExecuteFailedApiQueue(ActionRequest request, string apiQueueId)
        {
            SelectRequest select = SelectRequest.FromRequest(request);
            select.Filter(Exp.Eq("ApiQueueId", apiQueueId));
            var record = _nsRepository.Get<ApiQueueEntity>(select, apiQueueId);
            if (record != null)
            {
                // set identity
                var identity = IdentityRegistry.GetIdentityByAuthToken(record.Identity);
                // The caller's identity on the request is replaced, so both Set and the status
                // save below run under the identity stored in the row.
                request.Identity = identity;
                // Execute Api Queue
                var ExecuteApi = JsonSerializer.Deserialize<SetApiOptions>(record.RequestObject);

                var response = this.Set(request, ExecuteApi);
                if (response.Status == ResponseStatus.Success)
                {
                    record.ApiStatusId = (int)ApiStatus.Completed;
                }
                else
                {
                    record.ApiStatusId = (int)ApiStatus.Failed;
                }
                record.ResponseStatus = response.Message;
                var apiQueueResponse = _nsRepository.Save(request, record);
                // Only an Error status is turned into the generic "Failed" response; a success, or
                // any other status, is returned unchanged.
                if (response.Status == ResponseStatus.Error)
                    return ActionResponse.CreateErrorResponse("417", "Failed");
                else
                    return response;
            }
            return ActionResponse.CreateErrorResponse("417", "Api Queue Not Found");
        }

        [ActionMethod(
             ApiName = "Execute ApiQueue",
             PackageName = "ellano",
             AppName = "platform",
             ModuleName = "dataapis",
             MethodName = "executeapiqueue",
             Description = "To Execute ApiQueue",
             UniqueName = "ellano_platform_dataapis_executeapiqueue"
             )]
        public ActionResponse ExecuteApiQueue(ActionRequest request)
        {
            // Runs synchronously, so the caller waits for the whole drain, including its repeat
            // passes. It reports success even when another drain was already running and this call
            // returned early.
            _ExecuteApiQueue(request);
            return ActionResponse.CreateSuccessResponse("Thread Completed");
        }

        /// <summary>
        /// Drains the queue in passes, and each pass processes all InQueue rows in parallel.
        /// </summary>
        private void _ExecuteApiQueue(ActionRequest request)
        {
            try
            {
                // If another drain holds the flag, this call returns without touching the queue,
                // and the rows are left for that drain or a later call.
                lock (queueLock)
                {
                    if (IsAlreadyExecuting)
                        return;// wait next schedule to complete;
                    IsAlreadyExecuting = true;
                }
                SelectRequest select = SelectRequest.FromRequest(request);
                // Returns only InQueue rows, ordered by created date ascending.
                SelectResponse<List<Infos.ApiQueue>> apiQueues = GetApiQueueItems(select);
                if (apiQueues.Result.Count != 0)
                {
                    int started = 0;
                    // Each item gets its own ActionRequest, so swapping in the stored identity for
                    // one item does not affect the others or the outer request.
                    Parallel.ForEach(apiQueues.Result, item =>
                    {
                        var send_request = new ActionRequest();
                        send_request.Identity = request.Identity;
                        SelectRequest sel = SelectRequest.FromRequest(send_request);
                        // The entity is created up front so that the catch block still has an
                        // object to save if Get throws.
                        ApiQueueEntity obj = new ApiQueueEntity();
                        try
                        {
                            // Execute Api Queue
                            obj = _nsRepository.Get<ApiQueueEntity>(sel, item.ApiQueueId);
                            /* Update the Api Status as In Progress */
                            obj.ApiStatus = ApiStatus.InProgress.ToString();
                            obj.ApiStatusId = (int)ApiStatus.InProgress;
                            var apiResponse = _nsRepository.Save(send_request, obj);
                            if (apiResponse.Status == ResponseStatus.Success)
                            {
                                // Counts only rows successfully claimed. Interlocked is needed
                                // because the loop body runs on several threads.
                                Interlocked.Increment(ref started);
                                // set identity
                                var identity = IdentityRegistry.GetIdentityByAuthToken(item.Identity);
                                send_request.Identity = identity;
                                var ExecuteApi = JsonSerializer.Deserialize<SetApiOptions>(item.RequestObject);
                                ExecuteApi.IsQueue = true;
                                var response = this.Set(send_request, ExecuteApi);
                                if (response.Status == ResponseStatus.Success)
                                {
                                    obj.ApiStatus = ApiStatus.Completed.ToString();
                                    obj.ApiStatusId = (int)ApiStatus.Completed;
                                }
                                else
                                {
                                    obj.ApiStatus = ApiStatus.Failed.ToString();
                                    obj.ApiStatusId = (int)ApiStatus.Failed;
                                }
                                obj.ResponseStatus = response.Message;
                                var apiQueueResponse = _nsRepository.Save(send_request, obj);
                            }
                        }
                        catch (Exception ex)
                        {
                            obj.ApiStatus = ApiStatus.Failed.ToString();
                            obj.ApiStatusId = (int)ApiStatus.Failed;
                            // The inner exception's message is preferred when there is one, since
                            // it is usually the more specific error.
                            obj.ResponseStatus = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                            var apiQueueResponse = _nsRepository.Save(send_request, obj);
                        }
                    });
                    // The flag is cleared before recursing, so the recursive call gets past the
                    // check at the top.
                    IsAlreadyExecuting = false;
                    // Another pass runs whenever this one claimed at least one row. For example,
                    // if 5 rows were claimed and 2 new ones were queued meanwhile, the next pass
                    // handles the 2; a pass that finds nothing, or claims nothing, ends the drain.
                    if (started > 0)
                        _ExecuteApiQueue(request);// recursive to complete remaining Queue Data
                }
                else
                    IsAlreadyExecuting = false;
            }
            catch (Exception)
            {
                // Clearing the flag on failure keeps later calls from being blocked before the
                // exception is rethrown.
                IsAlreadyExecuting = false;
                throw;
            }
        }

        [ActionMethod(
             ApiName = "Re Intiate ApiQueue",
             PackageName = "ellano",
             AppName = "platform",
             ModuleName = "dataapis",
             MethodName = "reintiateapiqueue",
             Description = "To Re Intiate ApiQueue",
             UniqueName = "ellano_platform_dataapis_reintiateapiqueue"
             )]
        public ActionResponse ExecuteApiQueueAsync(ActionRequest request)
        {
            // Fire-and-forget: the response returns immediately, and any exception from the drain
            // stays on the task, which nothing here observes.
            Task.Run(() => _ExecuteApiQueue(request));
            return ActionResponse.CreateSuccessResponse("Thread Started");
        }

        /// <summary>
        /// Adds an InQueue condition to the request's existing filter, sorts oldest first and reads
        /// six columns. This changes the filter and sort of the passed request.
        /// </summary>
        public SelectResponse<List<Infos.ApiQueue>> GetApiQueueItems(SelectRequest request)
        {
            var filterset = request.Filter();
            filterset &= Exp.Eq(Infos.ApiQueue.Property.ApiStatusId.ToString(), (int)ApiStatus.InQueue);
            SortList sortList = new SortList();
            sortList.Add(new Sort("createddate", SortOrder.Ascending));
            request.SortBy(sortList);
            request.Filter(filterset);
            Infos.ApiQueue logCacheInfo = new Infos.ApiQueue();
            List<string> columns = new List<string>();
            columns.Add("createddate");
            columns.Add("ApiQueueId");
            columns.Add("MethodName");
            columns.Add("ApiStatusId");
            columns.Add("Identity");
            columns.Add("RequestObject");
            // Only the listed columns are fetched, so other Infos.ApiQueue properties stay at
            // their defaults.
            GetOptions logOptions = new GetOptions() { TableName = logCacheInfo.__TableName, Columns = columns };
            var jsonResult = _nsRepository.GetList(request, logOptions);
            // TotalRecords is taken from the repository's count, not from the length of the
            // deserialized list.
            var result = JsonSerializer.Deserialize(jsonResult.Data, typeof(List<Infos.ApiQueue>)) as List<Infos.ApiQueue>;
            SelectResponse<List<Infos.ApiQueue>> responseInfo = new SelectResponse<List<Infos.ApiQueue>>();
            responseInfo.Result = result;
            responseInfo.TotalRecords = jsonResult.Count;
            return responseInfo;
        }

        [ActionMethod(
             ApiName = "Delete ApiQueue",
             PackageName = "ellano",
             AppName = "platform",
             ModuleName = "dataapis",
             MethodName = "deleteapiqueue",
             Description = "To delete Completed stage ApiQueue Items",
             UniqueName = "ellano_platform_dataapis_deleteapiqueue"
             )]
        public ActionResponse DeleteApiQueue(ActionRequest request)
        {
            // Deletes every Completed row, one by one, inside a single transaction that is
            // committed only if it was started here.
            using (RequestTransaction tx = request.BeginTransaction())
            {
                SelectRequest select = SelectRequest.FromRequest(request);
                select.Filter(Exp.Eq("ApiStatusId", (int)ApiStatus.Completed));
                var getList = _nsRepository.GetList<ApiQueueEntity>(select);
                if (getList.Count > 0)
                {
                    foreach (var fieldInfo in getList)
                    {
                        _nsRepository.Delete<ApiQueueEntity>(request, fieldInfo.ApiQueueId);
                    }
                }
                if (tx.StartedLocal) request.CommitTransaction();
                return ActionResponse.CreateSuccessResponse("Deleted", null);
            }
        }

        [SelectMethod( ApiName = "get api queue count", AppName = "platform", Description = "get api queue count", UniqueName = "ellano_platform_dataapis_getapiqueuecountbystatus", MethodName = "getapiqueuecountbystatus", ModuleName = "dataapis", PackageName = "ellano", HasIdValue = true)]
        public SelectResponse GetApiQueueCountByStatus(SelectRequest request, int ApiStatusId)
        {
            // An ApiStatusId of 0 adds no status condition, so every row matching the request's
            // filter is counted.
            var filterset = request.Filter();
            if (ApiStatusId != 0)
                filterset &= Exp.Eq(Infos.ApiQueue.Property.ApiStatusId.ToString(), ApiStatusId);

            request.Filter(filterset);
            return GetApiQueueCount(request);
        }

        [SelectMethod( ApiName = "get api queue count", AppName = "platform", Description = "get api queue count", UniqueName = "ellano_platform_dataapis_getapiqueuecount", MethodName = "getapiqueuecount", ModuleName = "dataapis", PackageName = "ellano" )]
        public SelectResponse GetApiQueueCount(SelectRequest request)
        {
            // Counts rows of the queue table directly in the tenant's database, inside the
            // request's transaction when one is set.
            var filterset = request.Filter();
            Infos.ApiQueue apiQueue = new Infos.ApiQueue();

            ConnectionInfo conInfo = new ConnectionInfo();
            conInfo.DatabaseId = request.Identity.TenantId.ToString();
            conInfo.Transaction = request.Transaction;

            // With no filter, Exp.True counts every row in the table.
            if (filterset == null)
                filterset = Exp.True;

            var count = _nsdbContext.Count(conInfo, apiQueue.__TableName, filterset);

            var response = new SelectResponse();
            response.TotalRecords = count;
            return response;
        }
    }
}
