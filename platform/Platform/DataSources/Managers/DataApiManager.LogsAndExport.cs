/*
 * Deletes single table rows by key, records and reads API call logs, replays a logged call, and
 * exports or imports a DataApi definition as XML. Logging uses two records. SaveDataApiLog finds
 * or creates a parent DataApiLogEntity, then calls SaveApiLogItem to add an ApiLogItemEntity that
 * points back to it through DataApiLogId and DataApiLogUniqueId. ExecuteFailedApi reads a saved
 * log and sends its request to Set again, under the identity that was stored with it. Export turns
 * the object built by ExportDataApi into XML, and Import reads that XML back. NewUniqueId and its
 * static counter give unique numbers to both kinds of log record.
 */
using Ellano.Core;
using Ellano.Data;
using Ellano.Data.Expressions;
using Ellano.Data.Sorting;
using Ellano.Data.Enums;
using Ellano.Dependency;
using Ellano.Platform.Analytics.Enums;
using Ellano.Platform.Analytics.Infos;
using Ellano.Platform.Analytics.Managers;
using Ellano.Platform.Analytics.Providers;
using Ellano.Platform.Apps.Enums;
using Ellano.Platform.Apps.Infos;
using Ellano.Platform.Apps.Managers;
using Ellano.Platform.Apps.Providers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Managers;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.DataSources.Entities;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Providers;
using Ellano.Platform.Forms.Infos;
using Ellano.Platform.Forms.Managers;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Keys;
using Ellano.Security;
using Ellano.Security.Principal;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Ellano.Platform.DataSources.Managers
{
	#region DataApiManager

    /// <summary>
    /// Provides data methods for repository:DataApi
    /// Repository can have different managers.
    /// Methods that starts with general terms such as Get, GetList, GetData,Find, etc have predefined behaviour. 
    /// Methods that starts with other names are custom methods without predefined behaviour
    /// When adding new methods please do not use above predefined words. 
    /// </summary>
    internal partial class DataApiManager
	{
        /// <summary>
        /// Counter shared by every instance in the process. It changes only through
        /// Interlocked.Increment, so concurrent callers each get their own value.
        /// </summary>
        private static long _uniqueIdSequence;

        /// <summary>
        /// Builds a number from the local clock, down to the second, followed by five digits of
        /// counter. The 14-digit value of yyyyMMddHHmmss, say T, is multiplied by 100000, and the
        /// counter modulo 100000 is added. With the counter at 123456 the result is T*100000+23456.
        /// The suffix repeats after every 100000 increments, so two ids drawn in the same second
        /// are distinct only while fewer than 100000 are drawn.
        /// </summary>
        private static long NewUniqueId()
        {
            return System.Convert.ToInt64(DateTime.Now.ToString("yyyyMMddHHmmss")) * 100000 + System.Threading.Interlocked.Increment(ref _uniqueIdSequence) % 100000;
        }

        [ActionMethod(ApiName="Dynamic Delete",PackageName="ellano",AppName="platform",ModuleName="dataapis",MethodName="dynamicdelete",Description="To Delete table data",
		UniqueName="ellano_platform_dataapis_dynamicdelete")]
        public ActionResponse Delete(ActionRequest request, DeleteApiOptions options)
        {
			// BeginTransaction may join a transaction the caller already opened. StartedLocal is
			// true only when this method opened it, so only then does it commit or roll back
			// below.
			using (RequestTransaction trans = request.BeginTransaction())
            {
                try
                {
                    object id =null;
                    // DataType is compared in lower case. Any value other than int64, int32 or
                    // string leaves id null, and null is what reaches the repository. A
                    // non-numeric Id makes Convert throw, and the catch below handles that.
                    if (options.DataType.ToLower() == "int64")
                        id = Convert.ToInt64(options.Id.ToString());
                    else if (options.DataType.ToLower() == "int32") id = Convert.ToInt32(options.Id.ToString());
                    else if (options.DataType.ToLower() == "string") id = options.Id.ToString();
                    // The repository deletes by table name, key column and typed key value, all
                    // taken from the options.
                    EntityOptions deleteOption = new EntityOptions()
                        {
                            Id = id, PkColumn = options.PkColumn, TableName = options.TableName
                        };
                    var response = _repository.Delete(request, deleteOption);
                    // Only the Error status counts as failure. Any other status from the
                    // repository is committed and reported as deleted, with the repository's
                    // message.
                    if (response.Status == ResponseStatus.Error)
                    {
                        if (trans.StartedLocal)
                            request.RollbackTransaction();
                        return ActionResponse.CreateErrorResponse("Error", response.Message);
                    }

                   
                    if (trans.StartedLocal)
                        request.CommitTransaction();
                    return ActionResponse.CreateSuccessResponse("Record Deleted", response.Message);
                }
                catch (Exception ex)
                {
                    // Any exception, including conversion failures above, rolls back a transaction
                    // this method opened and returns the exception text as the message.
                    if (trans.StartedLocal)
                        request.RollbackTransaction();
                    return ActionResponse.CreateErrorResponse("Error", ex.Message);
                }
            }
        }
       
       

        [ActionMethod(ApiName="Reset Static Variable",PackageName="ellano",AppName="platform",ModuleName="dataapis",MethodName="resetstaticvariable",Description="To Reset Static Variable",
		UniqueName="ellano_platform_dataapis_resetstaticvariable")]
        public  ActionResponse ResetStaticVariable(ActionRequest request)
        {
            // Replaces DataApiList with a new empty list, so every entry it held before is
            // dropped.
            DataApiList=new List<Infos.DataApiOptions>();
            return ActionResponse.CreateSuccessResponse("Success");
        }

        [SelectMethod(ApiName="Get apilogitems",PackageName="ellano",AppName="platform",ModuleName="dataapis",MethodName="getapilogitems",Description="To get apilogitems by id",
		UniqueName="ellano_platform_dataapis_getapilogitems",ParamName1="refid",
					  ParamName2="page",
					  ParamName3="rows")]
		public SelectResponse<string>  GetApiLogItems(SelectRequest request,long RefId,int page,int rows)
		 {
		
			// Starts from whatever filter the caller set and narrows it to items with the given
			// RefId.
			var exp = request.Filter();
             exp &= Exp.Eq(ApiLogItem.Property.RefId.ToString(), RefId);

            // Sorts by createddate, newest first. The sort is placed on the request before the
            // query runs.
            request.SortBy(new SortList(){new Sort("createddate",SortOrder.Descending)});
            request.Filter(exp);
			// The instance is used only for its __TableName.
			var info = new ApiLogItem();
			

            // Only these four columns are read, so each page returns summary fields and not full
            // request or response bodies.
            List<string> columns = new List<string>();
            columns.Add("createddate");
            columns.Add("ApiLogItemId");
            columns.Add("RemotePkId");
            columns.Add("Status");

			// page and rows are passed unchanged as PageIndex and PageSize.
			var obj = new GetOptions
            { 
                  TableName = info.__TableName , 
                  Columns=columns,
                  PageIndex = page,
                  PageSize = rows
            };

            var result = _nsRepository.GetList(request, obj);
				
			// TotalRecords holds the repository's total count, separate from the page in Result,
			// so callers can work out the page count.
			var response = new SelectResponse<string>(){ Result = result.Data, TotalRecords = result.Count };
			
			return response;	
          
		 }

        [SelectMethod(ApiName="Get apilogitem",PackageName="ellano",AppName="platform",ModuleName="dataapis",MethodName="getapilogitem",Description="To get apilogitem by id",
		UniqueName="ellano_platform_dataapis_getapilogitem",HasIdValue=true)]
        public SelectResponse<ApiLogItem>  GetApiLogItem(SelectRequest request,string ApiLogItemId)
		{
			// Combines the caller's filter with equality on ApiLogItemId, and GetSingle returns
			// the matching item.
			var exp = request.Filter();
            exp &= Exp.Eq(ApiLogItem.Property.ApiLogItemId.ToString(), ApiLogItemId);

            request.Filter(exp);
             return GetSingle<ApiLogItem>(request);

        }

        [SelectMethod(ApiName="get api log count",AppName="platform", Description="get api log count",
		UniqueName="ellano_platform_dataapis_getapilogcount",MethodName= "getapilogcount",ModuleName= "dataapis",PackageName= "ellano")]
		public  SelectResponse GetDataApiLogCount(SelectRequest request)
		{

			// The caller's filter is counted as is, with no extra condition added.
			var exp =request.Filter();
			var item=new Infos.DataApiLog();
			// The count runs in the database named by the tenant id and inside the request's
			// transaction, so rows written earlier in that transaction are counted.
			var conn=new ConnectionInfo(){DatabaseId=request.Identity.TenantId.ToString(),Transaction=request.Transaction};
			var count=_nsdbContext.Count(conn,item.__TableName,exp);

			SelectResponse response=new SelectResponse();
			response.TotalRecords=count;
			return response;
		}

        /// <summary>
        /// Inserts or updates a DataApiLog. An existing log is matched first by RemotePkId,
        /// ApiTypeId and RefId. If RemotePkId is empty and PkId is not 0, it is matched by PkId and
        /// ApiTypeId. Otherwise the caller's DataApiLogId is used as given. When obj.IsNew is
        /// false, an ApiLogItem is also written.
        /// </summary>
        public ActionResponse SaveDataApiLog(ActionRequest  request,Requests.DataApiLog obj)
		{
			var gRequest=SelectRequest.FromRequest(request);
           

            var item = new Entities.DataApiLogEntity();
            if (!string.IsNullOrEmpty(obj.RemotePkId))
            {
               var exp=gRequest.Filter();
                exp &= Exp.Eq("RemotePkId", obj.RemotePkId);
                exp &= Exp.Eq("ApiTypeId", obj.ApiTypeId);
                exp &= Exp.Eq("RefId", obj.RefId);
                gRequest.Filter(exp);
                var items = _nsRepository.GetList<Entities.DataApiLogEntity>(gRequest);
                // When several logs match, only the first one's id is used.
                if (items.Count > 0)
                {
                    obj.DataApiLogId = items[0].DataApiLogId;
                }

            }
            else if(obj.PkId !=0)
            {
                var exp=gRequest.Filter();
               
                exp &= Exp.Eq("PkId", obj.PkId);
                exp &= Exp.Eq("ApiTypeId", obj.ApiTypeId);
                gRequest.Filter(exp);
                var items = _nsRepository.GetList<Entities.DataApiLogEntity>(gRequest);
                if (items.Count > 0)
                {
                    obj.DataApiLogId = items[0].DataApiLogId;
                }
            }

			// An existing log keeps its stored descriptive fields, such as ApiName, RefId and the
			// request columns. Only the outcome fields set after this block are replaced.
			if (!string.IsNullOrEmpty(obj.DataApiLogId))
			{
				// gRequest still carries the lookup filter added above when the record is loaded
				// by id.
				item = _nsRepository.Get<Ellano.Platform.DataSources.Entities.DataApiLogEntity>(gRequest, obj.DataApiLogId);
				item.__Id = obj.DataApiLogId;
				item.DataApiLogId = obj.DataApiLogId;
                item.__IsNewEntity = false;
			}
			else
			{
                // A new log gets a fresh UniqueId, and every descriptive field is copied from obj.
                item.__IsNewEntity = true;
				Int64 numberId = NewUniqueId();
				item.UniqueId=numberId;
                item.TenantName = obj.TenantName;
                item.RequestObject = obj.RequestObject;
                item.RequestUrl = obj.RequestUrl;
                item.ApiTypeId = obj.ApiTypeId;

                // The identity is stored encrypted, and ExecuteFailedApi later restores it through
                // IdentityRegistry.GetIdentityByAuthToken.
                item.Identity = request.Identity.Encrypt();
          

                item.ApiName = obj.ApiName;
                item.RequestTypeId = obj.RequestTypeId;
                item.RefId = obj.RefId;
                item.RefGuid = obj.RefGuid;
               
                item.RefColumnName1 = obj.RefColumnName1;
                item.RefColumnName2 = obj.RefColumnName2;
                item.RefColumnName3 = obj.RefColumnName3;
                item.RefColumnName4 = obj.RefColumnName4;
                item.RefColumnValue1 = obj.RefColumnValue1;
                item.RefColumnValue2 = obj.RefColumnValue2;
                item.RefColumnValue3 = obj.RefColumnValue3;
                item.RefColumnValue4 = obj.RefColumnValue4;
               
                item.IdValue = obj.IdValue;
                item.Parameters  = obj.Parameters;
                item.RemotePkId  = obj.RemotePkId;
                // Names are stored next to the numeric ids by casting them to the enums. An id
                // with no enum member gives its number as a string.
                item.ApiType = ((ApiType) obj.ApiTypeId).ToString();
                item.RequestType = ((RequestType)obj.RequestTypeId).ToString();
                item.DataApiId = obj.DataApiId;
               



            }
            // Outcome fields are written on both the insert and the update path, so each save
            // reflects the latest attempt.
            item.ExceptionMessage = obj.ExceptionMessage;
               
            item.StatusCode = obj.StatusCode;
            item.ErrorCode = obj.ErrorCode;
            item.InnerException  = obj.InnerException;
            item.ResponseObject  = obj.ResponseObject;
            item.StackTrace  = obj.StackTrace;
                item.PkId = obj.PkId;
                // Status is the ResponseStatus name of StatusCode. For example, a StatusCode equal
                // to ResponseStatus.Error is stored as "Error".
                item.Status = ((ResponseStatus) obj.StatusCode).ToString();

            // Save returns the stored entity, whose __Id and UniqueId are copied into obj below.
            var response =_nsRepository.Save<Ellano.Platform.DataSources.Entities.DataApiLogEntity>(request, item);
			if (response.Status == ResponseStatus.Success)
			{
				item = response.Result;
                obj.DataApiLogId = item.__Id;
                obj.DataApiLogUniqueId = item.UniqueId;
                // DataApiLogId and DataApiLogUniqueId are set on obj before this call, and
                // SaveApiLogItem copies both to link the item to this log. If the item save fails
                // after the log was saved, the method returns an error, but the log save is not
                // undone here.
                if (!obj.IsNew)
                {
                    var logResponse = SaveApiLogItem(request, obj);
                    
                        if (logResponse.Status == ResponseStatus.Success)
                            return ActionResponse.CreateSuccessResponse("DataApi Log saved Successfuly", item.__Id);
                        else
                            return ActionResponse.CreateErrorResponse("417", "ApiLogItem Save failed");
                   
                }
                else
				    return ActionResponse.CreateSuccessResponse("DataApi Log saved Successfuly", item.__Id);

			}
			else
				return ActionResponse.CreateErrorResponse("417", "DataApi Log Save failed");

        }

        /// <summary>
        /// Only updates a log that already exists. An empty DataApiLogId returns an error without
        /// touching storage.
        /// </summary>
        public ActionResponse UpdateDataApiLog(ActionRequest request, Requests.DataApiLog obj)
        {
            var gRequest = SelectRequest.FromRequest(request);
            if (!string.IsNullOrEmpty(obj.DataApiLogId))
            {
                // Loads the stored log and then overwrites only its request, response and outcome
                // fields. All other columns keep their saved values.
                var item =_nsRepository.Get<Ellano.Platform.DataSources.Entities.DataApiLogEntity>(gRequest, obj.DataApiLogId);

                item.RequestObject = obj.RequestObject;
                item.ResponseObject = obj.ResponseObject;
                item.ExceptionMessage = obj.ExceptionMessage;
                    item.StatusCode = obj.StatusCode;
                    item.StackTrace = obj.StackTrace;
                    item.InnerException = obj.InnerException;
                    item.ErrorCode = obj.ErrorCode;
                    // Status is derived from StatusCode the same way as in SaveDataApiLog.
                    item.Status = ((ResponseStatus) obj.StatusCode).ToString();

                var response =_nsRepository.Save<Ellano.Platform.DataSources.Entities.DataApiLogEntity>(request, item);
                if (response.Status == ResponseStatus.Success)
                {
                    return ActionResponse.CreateSuccessResponse("Success");
                }
                else
                    return ActionResponse.CreateErrorResponse("Error", "Failed");

            }
            else
                return ActionResponse.CreateErrorResponse("Error", "Failed");
        }
        /// <summary>
        /// Writes one attempt record under a DataApiLog. An empty ApiLogItemId creates a new item
        /// with its own UniqueId and descriptive fields copied from obj. Any other value loads that
        /// item and changes only the fields set after the branch.
        /// </summary>
        public ActionResponse SaveApiLogItem(ActionRequest request, Requests.DataApiLog obj)
        {
            var gRequest = SelectRequest.FromRequest(request);
            var item = new Entities.ApiLogItemEntity();
            // Unlike SaveDataApiLog, Status is set here only for new items. An existing item keeps
            // its earlier Status even though StatusCode is overwritten below.
            if (string.IsNullOrEmpty(obj.ApiLogItemId))
            {
                item.__IsNewEntity = true;
                long numberId = NewUniqueId();
                item.UniqueId = numberId;
                item.RefColumnName1 = obj.RefColumnName1;
                item.RefColumnName2 = obj.RefColumnName2;
                item.RefColumnName3 = obj.RefColumnName3;
                item.RefColumnName4 = obj.RefColumnName4;
                item.RefColumnValue1 = obj.RefColumnValue1;
                item.RefColumnValue2 = obj.RefColumnValue2;
                item.RefColumnValue3 = obj.RefColumnValue3;
                item.RefColumnValue4 = obj.RefColumnValue4;
                item.TenantName = obj.TenantName;
                item.RequestObject = obj.RequestObject;
                item.Identity = request.Identity.Encrypt();
                item.ApiTypeId = obj.ApiTypeId;
                item.DataApiId = obj.DataApiId;
                item.RequestUrl = obj.RequestUrl;
                item.ApiName = obj.ApiName;
                item.RefGuid = obj.RefGuid;

                item.RefId = obj.RefId;

                item.ApiType = ((ApiType) obj.ApiTypeId).ToString();
                item.RequestType = ((RequestType) obj.RequestTypeId).ToString();
                item.Status = ((ResponseStatus) obj.StatusCode).ToString();
                item.RemotePkId = obj.RemotePkId;
                item.RequestTypeId = obj.RequestTypeId;
            }
            else
            {
                // The loaded item is marked as existing so that Save updates it rather than
                // inserting a copy.
                item = _nsRepository.Get<Ellano.Platform.DataSources.Entities.ApiLogItemEntity>(gRequest, obj.ApiLogItemId);
                item.__Id = obj.ApiLogItemId;
                item.__IsNewEntity = false;
            }

            // The parent link comes from obj. Callers must set DataApiLogId and DataApiLogUniqueId
            // first, as SaveDataApiLog does.
            item.DataApiLogId = obj.DataApiLogId;
            item.ExceptionMessage = obj.ExceptionMessage;
            item.StatusCode = obj.StatusCode;
            item.ErrorCode = obj.ErrorCode;
            item.InnerException = obj.InnerException;
            item.ResponseObject = obj.ResponseObject;
            item.StackTrace = obj.StackTrace;

            item.PkId = obj.PkId;
            item.DataApiLogUniqueId = obj.DataApiLogUniqueId;
            
            var response =_nsRepository.Save<Ellano.Platform.DataSources.Entities.ApiLogItemEntity>(request, item);

            if (response.Status == ResponseStatus.Success)
            {

                return ActionResponse.CreateSuccessResponse("ApiLogItem saved Successfuly", null);

            }
            else
                return ActionResponse.CreateErrorResponse("417", "ApiLogItem Save failed");

        }

		[ActionMethod(ApiName="Execute Failed Api",PackageName="ellano",AppName="platform",ModuleName="dataapis",MethodName="executefailedapi",Description="To Execute FailedApi by DataApiLogId",
		UniqueName="ellano_platform_dataapis_executefailedapi",ParamName1="id")]
		public ActionResponse ExecuteFailedApi(ActionRequest request,String DataApiLogId)
		{

			// The transaction is committed only when Set succeeds and this method opened it. Every
			// other return leaves it uncommitted when the using block disposes it.
			using (var trans = request.BeginTransaction())
            {
			 var req = SelectRequest.FromRequest(request);
			var logObj=GetDataApiLog(req,DataApiLogId).Result;
                if (logObj != null)
                {
                    // Replaces the identity on the request with the one rebuilt from the log, so
                    // Set and any later use of this request run as the original caller.
                    var identity = IdentityRegistry.GetIdentityByAuthToken(logObj.Identity);
                    request.Identity = identity;

                    // RequestObject must hold JSON for an object. Parameters may be empty, which
                    // gives null options, and otherwise is read as a name-to-value map.
                    dynamic data = JsonSerializer.Deserialize<ExpandoObject>(logObj.RequestObject);
                    IDictionary<string, object> paramOptions =String.IsNullOrEmpty(logObj.Parameters)?null: JsonSerializer.Deserialize<IDictionary<string, object>>(logObj.Parameters);
                    
                        // Only Action, Update and Delete requests are replayed. Other request
                        // types fall through to the final "Failed" response without calling Set.
                        if (logObj.RequestTypeId == (int)RequestType.Action || logObj.RequestTypeId == (int)RequestType.Update ||logObj.RequestTypeId==(int)RequestType.Delete)
                        {
                            var setOptions = new SetApiOptions()
                            {
                                DataApiId = logObj.DataApiId,
                                RequestTypeId = logObj.RequestTypeId,
                                Data = data,
                                IdValue = logObj.IdValue,
                                Parameters = paramOptions,
                                RefId = logObj.RefId
                            };

                            // Set receives the same DataApiId, request type, body, id value,
                            // parameters and RefId that were logged.
                            var res = Set(request, setOptions);
                            // A replay that returns Error gives a fixed "Failed" message, and
                            // Set's own message is not passed on.
                            if (res.Status == ResponseStatus.Error)
                            {
                                return ActionResponse.CreateErrorResponse("417", "Failed");
                            }
                            else
                            {
                                if (trans.StartedLocal) request.CommitTransaction();
                                return res;
                            }
                        }
                }
                else
                    return ActionResponse.CreateErrorResponse("Error", "Api Not Found");
               
                    return ActionResponse.CreateErrorResponse("417", "Failed");
            }
		}
        /// <summary>
        /// Combines the caller's filter with equality on DataApiLogId and returns the single match.
        /// ExecuteFailedApi treats a null Result as not found.
        /// </summary>
        public SelectResponse<Infos.DataApiLog> GetDataApiLog(SelectRequest request,String DataApiLogId)
		{
			var exp = request.Filter();
		    exp &= Exp.Eq(Infos.DataApiLog.Property.DataApiLogId.ToString(), DataApiLogId);
		    request.Filter(exp);
            var response= GetSingle<Ellano.Platform.DataSources.Infos.DataApiLog>(request);
            return response;
        }

        [SelectMethod(ApiName="Export DataApis",AppName="platform",Description="To Export DataApis Data",
		UniqueName="ellano_platform_dataapis_export",MethodName= "export",ModuleName= "dataapis",PackageName= "ellano",HasIdValue=true)]
		public SelectResponse Export(SelectRequest srequest,Int64 DataApiId)
		{
			// The DataApi object, with any embedded report or form, is built by ExportDataApi and
			// then serialized.
			Providers.DataApi dataApi=ExportDataApi(srequest,DataApiId);
			string xmlStr="";
            XmlDocument doc;
            using (var sw = new StringWriter())
            {
                XmlSerializer x = new XmlSerializer(typeof(Providers.DataApi));
                x.Serialize(sw, dataApi);
                xmlStr = sw.ToString();
            }
            // A StringWriter is UTF-16, so the serializer writes encoding="utf-16" into the
            // declaration. Removing that attribute leaves a declaration with no encoding.
            xmlStr = xmlStr.Replace(" encoding=\"utf-16\"", "");
            doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            var response=new SelectResponse();
			// The result is the XmlDocument's InnerXml string, which Import can read back with the
			// same XmlSerializer type.
			response.Result =doc.InnerXml;
			return response;	
		}
        public Providers.DataApi ExportDataApi(SelectRequest srequest,Int64 DataApiId)
		{
			// The app, report and form managers are taken from the dependency container for each
			// call.
			var appManager=DependencyConfig.Resolve<IAppManager>();
			var reportMgr=DependencyConfig.Resolve<IReportManager>();
			var formMgr=DependencyConfig.Resolve<IFormManager>();
			// Loads the stored DataApi and its installed app. InstalledAppUniqueId is null when
			// the app lookup returns no result.
			var info=GetDataApi(srequest,DataApiId).Result;
			var installApp=appManager.GetInstalledApp(srequest,info.InstalledAppId).Result;
			// Empty ParamName values become null, and XmlSerializer leaves out elements for null
			// strings, so unused parameter slots do not appear in the XML.
			Providers.DataApi dataApi=new Providers.DataApi()
			{
				DataApiUniqueId=new UniqueKey(info.UniqueId),
				ApiName=info.ApiName,
				PackageName=info.PackageName,
				 AppName=info.AppName,
				 ModuleName=info.ModuleName,
				 MethodName=info.MethodName,
				 InstalledAppUniqueId=installApp!=null?installApp.UniqueId:null,
				 ExecutionType=(ExecutionType)info.ExecutionTypeId,
				 RequestType=(RequestType)info.RequestTypeId,
				 MethodProviderUniqueId=new UniqueKey(info.MethodProviderUniqueId),
				SystemName=info.SystemName,
				Description=info.Description,
				MappingJson=info.MappingJson,
				ParamName1=info.ParamName1==""?null:info.ParamName1,
				ParamName2=info.ParamName2==""?null:info.ParamName2,
				ParamName3=info.ParamName3==""?null:info.ParamName3,
				 ParamName4=info.ParamName4==""?null:info.ParamName4,
				 ParamName5=info.ParamName5==""?null:info.ParamName5,
				 ParamName6=info.ParamName6==""?null:info.ParamName6,
				 ParamName7=info.ParamName7==""?null:info.ParamName7,
				 ParamName8=info.ParamName8==""?null:info.ParamName8,
				 StaticFilter=info.StaticFilter,
				ApiType=(ApiType)info.ApiTypeId,
				HasIdValue=info.HasIdValue
				

			};
			// An empty IdValue becomes "0" so that the Convert.ToInt64 calls below do not throw.
			// This change is made on info only and is not copied into dataApi.
			if(String.IsNullOrEmpty(info.IdValue))
				info.IdValue="0";
			Analytics.Providers.Report report=new Analytics.Providers.Report();
			FormExport form=new FormExport();
			// ExecutionTypeId decides what gets embedded: a report export, a form export, or
			// nothing for other types.
			if(info.ExecutionTypeId==(int)ExecutionType.Report)
			{
			
				var reportInfo=reportMgr.GetReport(srequest,Convert.ToInt64(info.IdValue)).Result;
				var reportInstallApp=appManager.GetInstalledApp(srequest,reportInfo.InstalledAppId).Result;
				// The report's installed app UniqueId is passed to ExportReport, or an empty
				// string when no app is found.
				report=reportMgr.ExportReport(srequest,Convert.ToInt64(info.IdValue),reportInstallApp!=null? reportInstallApp.UniqueId:"");
				dataApi.Report=report;
			}
			else if(info.ExecutionTypeId==(int)ExecutionType.Form)
			{
				// FormUniqueId is set only when the form lookup returns a result. ExportForm is
				// still called with the id either way.
				var formInfo=formMgr.GetForm(srequest,Convert.ToInt64(info.IdValue));
				if(formInfo.Result!=null)
					dataApi.FormUniqueId=new UniqueKey(formInfo.Result.FormUniqueId);
				// The form is exported by id alone, with 0 and an empty string in the other
				// arguments.
				form=formMgr.ExportForm(srequest,0,"",Convert.ToInt64(info.IdValue));
				
				dataApi.Form=form;
			}
			
			return dataApi;
		}

        [ActionMethod(ApiName="Import DataApis",AppName="platform",Description="To Create DataApi using Export Data",
		UniqueName="ellano_platform_dataapis_import",MethodName= "import",ModuleName= "dataapis",PackageName= "ellano")]
		public ActionResponse Import(ActionRequest request,FileInfo FilePath)
		{
			// Reads the whole file with the same XmlSerializer type that Export writes, so the
			// file must contain a serialized Providers.DataApi.
			Providers.DataApi dataApiRequest=new Providers.DataApi();
			XmlSerializer ser = new XmlSerializer(dataApiRequest.GetType());
			using(StreamReader sw=new StreamReader(FilePath.FullName))
            {
                dataApiRequest= (Providers.DataApi)ser.Deserialize(sw);
            }
			// Creation is handed to the three-argument Import overload, with false as its flag.
			var response=Import(request,false,dataApiRequest);
			// Only Result is copied into the returned response. Its other members keep their
			// default values.
			ActionResponse actionResponse=new ActionResponse();
			actionResponse.Result =response.Result;
			return actionResponse;
		}





	}
	#endregion
}
