/*
 * Declares the manager contract for data APIs and their method providers, the API queue, API call
 * logs, and import and export. Read operations take a SelectRequest and return SelectResponse
 * values; write operations take an ActionRequest and return ActionResponse, some typed with the
 * saved info. Lookups are overloaded by numeric id, by unique id, or by name parts. Log and queue
 * ids are strings, matching the string keys in the info types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellano.Core.Helpers.AutoComplete;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    public interface IDataApiManager : IManager
    {
        /// <summary>
        /// Generic get and set entry points; what runs is chosen through the options objects.
        /// </summary>
        SelectResponse Get(SelectRequest request, GetApiOptions options);
        ActionResponse Set(ActionRequest request, SetApiOptions options);
        ActionResponse RefreshDataApis(ActionRequest request);
        /// <summary>
        /// Overload that takes a Manager name.
        /// </summary>
        ActionResponse RefreshDataApis(ActionRequest request, string Manager);

        ActionResponse<Infos.DataApi> SaveDataApi(ActionRequest request, Requests.DataApi obj);
        SelectResponse<Infos.DataApi> GetDataApi(SelectRequest request, long DataApiId);
        SelectResponse<Infos.DataApi> GetDataApi(SelectRequest request, string UniqueId);
        /// <summary>
        /// Finds an API by package, app, module and method names plus request type and id flag, the
        /// same fields listed in DataApi.Property.
        /// </summary>
        SelectResponse<Infos.DataApi> GetDataApi(SelectRequest request, string PackageName, string AppName, string ModuleName, string MethodName,
            IDictionary<string, object> Parameters, int RequestTypeId, bool HasIdvalue);
        SelectResponse<List<Infos.DataApi>> GetDataApis(SelectRequest request);
        SelectResponse<List<Infos.DataApi>> GetDataApis(SelectRequest request, long InstalledAppId);
        ActionResponse Delete(ActionRequest request, long Id);
        ActionResponse Delete(ActionRequest request, DeleteApiOptions options);
        SelectResponse<Infos.DataApi> GetDataApiExecutionData(SelectRequest request, long DataApiId);

        ActionResponse<Infos.MethodProvider> SaveMethodProvider(ActionRequest request, Requests.MethodProvider obj);
        SelectResponse<Infos.MethodProvider> GetMethodProvider(SelectRequest request, long MethodProviderId);
        SelectResponse<Infos.MethodProvider> GetMethodProvider(SelectRequest request, string UniqueId);
        SelectResponse<List<Infos.MethodProvider>> GetMethodProviders(SelectRequest request, string SystemName);
        /// <summary>
        /// Narrows the providers of a system to one request type code.
        /// </summary>
        SelectResponse<List<Infos.MethodProvider>> GetMethodProviders(SelectRequest request, string SystemName, int RequestTypeId);
        /// <summary>
        /// Autocomplete methods take a search term and auth token and return Option lists.
        /// </summary>
        SelectResponse<List<Option>> MethodProviderAutoComplete(SelectRequest srequest, string systemname, string term, string authtoken);
        SelectResponse<List<Option>> MethodProviderAutoCompleteByRequestType(SelectRequest srequest, int requesttypeid, string systemname, string term, string authtoken);
        SelectResponse<List<string>> GetManagers(SelectRequest request);
        SelectResponse<List<Option>> ManagerAutoComplete(SelectRequest srequest, string term, string authtoken);
        SelectResponse<List<Option>> IManagerAutoComplete(SelectRequest srequest, string term, string authtoken);
        SelectResponse<string> GetProperties(SelectRequest srequest, string paramType);

        /// <summary>
        /// Queue operations: save, run all, run asynchronously, rerun one failed item by id, list,
        /// delete and count, optionally by ApiStatus code.
        /// </summary>
        ActionResponse SaveApiQueue(ActionRequest request, Requests.ApiQueue obj);
        ActionResponse ExecuteApiQueue(ActionRequest request);
        ActionResponse ExecuteApiQueueAsync(ActionRequest request);
        ActionResponse ExecuteFailedApiQueue(ActionRequest request, string apiQueueId);
        SelectResponse<List<Infos.ApiQueue>> GetApiQueueItems(SelectRequest request);
        ActionResponse DeleteApiQueue(ActionRequest request);
        SelectResponse GetApiQueueCount(SelectRequest request);
        SelectResponse GetApiQueueCountByStatus(SelectRequest request, int ApiStatusId);

        /// <summary>
        /// Log operations share the DataApiLog request type, including SaveApiLogItem.
        /// </summary>
        ActionResponse SaveDataApiLog(ActionRequest request, Requests.DataApiLog obj);
        ActionResponse UpdateDataApiLog(ActionRequest request, Requests.DataApiLog obj);
        ActionResponse SaveApiLogItem(ActionRequest request, Requests.DataApiLog obj);
        SelectResponse<Infos.DataApiLog> GetDataApiLog(SelectRequest request, String DataApiLogId);
        SelectResponse<ApiLogItem> GetApiLogItem(SelectRequest request, string ApiLogItemId);
        /// <summary>
        /// Items are looked up by RefId and paged by page and rows, and the result comes back as a
        /// string.
        /// </summary>
        SelectResponse<string> GetApiLogItems(SelectRequest request, long RefId, int page, int rows);
        SelectResponse GetDataApiLogCount(SelectRequest request);
        ActionResponse ExecuteFailedApi(ActionRequest request, String DataApiLogId);

        /// <summary>
        /// Export returns a response; ExportDataApi returns the provider object that Import accepts
        /// back.
        /// </summary>
        SelectResponse Export(SelectRequest srequest, Int64 DataApiId);
        Providers.DataApi ExportDataApi(SelectRequest srequest, Int64 DataApiId);
        /// <summary>
        /// Import either takes that object with an IsDuplicate flag or reads a file.
        /// </summary>
        ActionResponse<Infos.DataApi> Import(ActionRequest request, bool IsDuplicate, Providers.DataApi obj);
        ActionResponse Import(ActionRequest request, FileInfo FilePath);
        ActionResponse ResetStaticVariable(ActionRequest request);
    }
}
