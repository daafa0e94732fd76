/*
 * Declares the manager contract for data lists, data sources, data source providers and their
 * settings, plus building and running queries. Reads take a SelectRequest and return
 * SelectResponse; writes take an ActionRequest and return ActionResponse typed with the saved
 * info. Lookups are overloaded by numeric id or by unique id.
 */
using System.Collections.Generic;
using System.Dynamic;
using Ellano.Core.Helpers.AutoComplete;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    public interface IDataListManager : IManager
    {
        SelectResponse<List<DataList>> GetDataLists(SelectRequest request);
        SelectResponse<DataList> GetDataList(SelectRequest request, long Id);
        SelectResponse<DataList> GetDataList(SelectRequest request, string UniqueId);
        SelectResponse<List<Option>> DataListAutoComplete(SelectRequest srequest, string term, string authtoken);
        /// <summary>
        /// Import and export move a list through the Providers.DataList form.
        /// </summary>
        ActionResponse<DataList> ImportDataList(ActionRequest actionRequest, Providers.DataList dataList);
        Providers.DataList ExportDataList(SelectRequest srequest, long DataListId);
        ActionResponse RefreshDataLists(ActionRequest request);
        ActionResponse<DataSourceProvider> RefreshDataSourceProviders(ActionRequest request);
        SelectResponse<DataSourceProvider> GetDataSourceProvider(SelectRequest request, string UniqueId);
        SelectResponse<DataSourceProvider> GetDataSourceProvider(SelectRequest request, long DataSourceProviderId);
        SelectResponse<List<DataSourceProvider>> GetDataSourceProviders(SelectRequest request);
        /// <summary>
        /// Needs both a unique id and a provider id, the keys listed in
        /// SourceSettingOption.Property.
        /// </summary>
        SelectResponse<SourceSettingOption> GetSourceSettingOptions(SelectRequest request, string UniqueId, long DataSourceProviderId);
        SelectResponse<DataSource> GetDataSource(SelectRequest request, string UniqueId);
        SelectResponse<DataSource> GetDataSource(SelectRequest request, long DataSourceId);
        SelectResponse<List<DataSource>> GetDataSourcesByProviderId(SelectRequest request, long dataSourceProviderId);
        ActionResponse<DataSource> SaveDataSource(ActionRequest actionRequest, Requests.DataSource dataSource);
        ActionResponse<DataSourceSetting> SaveDataSourceSetting(ActionRequest actionRequest, Requests.DataSourceSetting dataSourceSetting);
        ActionResponse<DataList> SaveDataList(ActionRequest actionRequest, Requests.DataList dataList);
        /// <summary>
        /// Returns a Query, so the result carries both the query text and dynamic data.
        /// </summary>
        ActionResponse<Query> BuildQuery(ActionRequest request, Requests.Query obj);
        /// <summary>
        /// Takes query text directly and returns dynamic rows.
        /// </summary>
        SelectResponse<ExpandoObject> GetData(SelectRequest request, string querystring);
        SelectResponse<DataList> GetDataListById(SelectRequest selectRequest, long dataListId);
    }
}
