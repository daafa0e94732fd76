/*
 * Stores and reads data lists, data sources, data source providers and their setting options, and
 * turns the stored parts of a builder-type data list into a SQL query that it runs. Read methods
 * AND an equality or LIKE condition onto the request's existing filter, write the result back into
 * the request, and call base GetSingle or GetList. Save methods begin a request transaction, load
 * the existing entity by id or create a new one when the id is 0, copy the fields, save through
 * _repository, and commit only when StartedLocal is set. SaveDataList saves a list's tables,
 * columns, joins and condition groups through the underscore helpers; GetDataListById reads them
 * back through the matching getters and passes them to BuildQuery, which runs the built text
 * through GetData. The two refresh methods find provider classes by reflection, create an instance
 * of each and insert or update one row per provider, keyed by its unique id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Ellano.Core.Helpers;
using Ellano.Core.Helpers.AutoComplete;
using Ellano.Data;
using Ellano.Data.Expressions;
using Ellano.Dependency;
using Ellano.Platform.Analytics.Managers;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Entities;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.Forms.Managers;
using Ellano.Security.Principal;

namespace Ellano.Platform.DataSources.Managers
{
    /// <summary>
    /// Manager for data lists and data sources built on BaseManager. The base.GetList,
    /// base.GetSingle and base.GetDataTable calls and the _repository field used for loads, saves
    /// and stored procedures are not declared here. Most read methods narrow the caller's
    /// SelectRequest in place, so a request passed in keeps the added condition after the call
    /// returns.
    /// </summary>
    class DataListManager : Ellano.Platform.Managers.BaseManager, IDataListManager
    {
        /// <summary>
        /// Reflection helper that both refresh methods use to list the classes implementing a
        /// provider interface; one instance is created with each manager.
        /// </summary>
        Ellano.Core.Helpers.IReflectionHelper _reflectionhelper = new Ellano.Core.Helpers.ReflectionHelper();

        /// <summary>
        /// Does nothing; the reflection helper is set up by its field initializer.
        /// </summary>
        public DataListManager()
        {

        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datalists", AppName = "platform", Description = "Get the list of all datalists", UniqueName = "ellano_datasources_datalists_get", MethodName = "getall", ModuleName = "datalists", PackageName = "ellano")]
        public Ellano.Platform.Data.SelectResponse<System.Collections.Generic.List<Ellano.Platform.DataSources.Infos.DataList>> GetDataLists(Ellano.Platform.Data.SelectRequest request)
        {
            // Any exception from the base list query is turned into an error response below
            // instead of reaching the caller.
            try
            {
                // Runs with the request's filter and paging exactly as given; no condition is
                // added here.
                return base.GetList<Ellano.Platform.DataSources.Infos.DataList>(request);
            }
            catch (System.Exception ex)
            {
                // The error response carries the full exception text from ToString(), including
                // the stack trace, not just the message.
                return Ellano.Platform.Data.SelectResponse<System.Collections.Generic.List<Ellano.Platform.DataSources.Infos.DataList>>.CreateErrorResponse("417", ex.ToString());
            }
        }

        /// <summary>
        /// Maps a provider-side data list onto a save request and passes it to SaveDataList. It
        /// looks up an existing row by the provider's unique id first, so importing the same list
        /// twice updates the stored row instead of adding a second one.
        /// </summary>
        public Ellano.Platform.Data.ActionResponse<Ellano.Platform.DataSources.Infos.DataList> ImportDataList(Ellano.Platform.Data.ActionRequest actionRequest, Ellano.Platform.DataSources.Providers.DataList dataList)
        {
            // A null list returns error code "1" before any lookup or save is attempted.
            if (dataList == null)
            {
                return Ellano.Platform.Data.ActionResponse<Ellano.Platform.DataSources.Infos.DataList>.CreateErrorResponse("1", "Data list cannot be null");
            }
            Ellano.Platform.DataSources.Requests.DataList dl = new Ellano.Platform.DataSources.Requests.DataList();

            dl.ContactColumns = dataList.ContactColumns;
            dl.DataListName = dataList.DataListName;
            dl.DataListTypeId = dataList.DataListType;
            // The unique key is stored as a string; this string is also the key for the
            // existing-row lookup below.
            dl.UniqueId = dataList.UniqueId.ToString();
            // A select request built from the action request for the lookup; GetDataList adds a
            // UniqueId condition to its filter.
            Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);
            dl.DataSourceId = dataList.DataSourceId;
            dl.QueryString = dataList.QueryString;
            dl.StartingDate = dataList.StartingDate;
            dl.TenureType = dataList.TenureType;
            // The stored field is an int, so the value goes through Convert.ToInt32 here.
            dl.TenureValue = Convert.ToInt32(dataList.TenureValue);
            dl.TenureTypeId = dataList.TenureTypeId;
            dl.StoredProcedureName = dataList.StoredProcedureName;
            dl.NextRunDate = dataList.NextRunDate;
            dl.Scheduler = dataList.Scheduler;

            // Looks for an already stored list with the same unique id string.
            Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList> datalist = GetDataList(srequest, dl.UniqueId);
            // When nothing matches, DataListId stays as the new request object holds it, and
            // SaveDataList takes the insert branch when that value is 0.
            if (datalist.Result != null)
            {
                // Copying the stored id makes SaveDataList load and update that row in place
                // instead of inserting.
                dl.DataListId = datalist.Result.DataListId;
            }
            dl.FlatTableName = dataList.FlatTableName;
            // The enum is stored as its int value, the same form SaveDataList compares against
            // QueryType.Builder.
            dl.QueryTypeId = (int)dataList.QueryType;

            // The save runs in its own transaction handling; its response is returned unchanged to
            // the caller.
            return SaveDataList(actionRequest, dl);
        }

        /// <summary>
        /// Reverse of the import: reads a stored list by id and copies its fields into a
        /// provider-side DataList, wrapping the unique id string back in a UniqueKey.
        /// </summary>
        public Ellano.Platform.DataSources.Providers.DataList ExportDataList(Ellano.Platform.Data.SelectRequest srequest, long DataListId)
        {
            // GetDataList adds a DataListId condition to srequest's filter, so the caller's
            // request stays narrowed afterwards.
            Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList> ddl = GetDataList(srequest, DataListId);
            // Returns null rather than an error response when no list has this id; callers must
            // check for null.
            if (ddl.Result == null)
                return null;
            Ellano.Platform.DataSources.Providers.DataList dl = new Ellano.Platform.DataSources.Providers.DataList
            {
                DataListName = ddl.Result.DataListName,
                DataListType = ddl.Result.DataListTypeId,
                UniqueId = new Ellano.Platform.Keys.UniqueKey(ddl.Result.UniqueId),
                QueryString = ddl.Result.QueryString,
                QueryType = ddl.Result.QueryTypeId,
                SearchColumns = ddl.Result.SearchColumns,
                ContactColumns = ddl.Result.ContactColumns,
                Parameters = ddl.Result.Parameters,
                StartingDate = ddl.Result.StartingDate,
                TenureType = ddl.Result.TenureType,
                TenureTypeId = ddl.Result.TenureTypeId,
                TenureValue = ddl.Result.TenureValue,
                NextRunDate = ddl.Result.NextRunDate,
                StoredProcedureName = ddl.Result.StoredProcedureName,
                FlatTableName = ddl.Result.FlatTableName,
                IsFlatTable = ddl.Result.IsFlatTable,
                Scheduler = ddl.Result.Scheduler,
                OnEvent = ddl.Result.OnEvent,
                SortBy = ddl.Result.SortBy,
                IsStoredProcedure = ddl.Result.IsStoredProcedure,

            };
            // Set after the initializer; the result is the same as setting it inside it.
            dl.ProviderClass = ddl.Result.ProviderClass;
            
            return dl;
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datalist by id", AppName = "platform", Description = "Get the datalist info by id", UniqueName = "ellano_datasources_datalists_getbyid", MethodName = "get", ModuleName = "datalists", PackageName = "ellano", HasIdValue = true)]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList> GetDataList(Ellano.Platform.Data.SelectRequest request, long Id)
        {
            // Starts from whatever filter the caller already set, so extra conditions such as a
            // status filter still apply.
            Exp exp = request.Filter();
            // Example: with Id 42 the request ends up filtering on its previous conditions AND
            // DataListId = 42.
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataList.Property.DataListId.ToString(), Id);
            // Writing the combined filter back changes the caller's request, which matters when
            // the same request is reused for a later query.
            request.Filter(exp);
            // GetSingle returns one row; callers in this class test Result for null to detect that
            // no list matched.
            return base.GetSingle<Ellano.Platform.DataSources.Infos.DataList>(request);
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datalist by uniqueid", AppName = "platform", Description = "uniqueid(string) is required", UniqueName = "ellano_datasources_datalists_getbyuniqueid", MethodName = "get", ModuleName = "datalists", PackageName = "ellano", ParamName1 = "uniqueid")]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList> GetDataList(Ellano.Platform.Data.SelectRequest request, string UniqueId)
        {
            // Same pattern as the lookup by id, but matching the string UniqueId; ImportDataList
            // and RefreshDataLists use it to decide between insert and update.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataList.Property.UniqueId.ToString(), UniqueId);
            request.Filter(exp);
            // If several rows shared a unique id, which one GetSingle returns is decided by the
            // base method, not here.
            return base.GetSingle<Ellano.Platform.DataSources.Infos.DataList>(request);
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "Get DataLists", AppName = "platform", Description = "To Get DataLists", UniqueName = "ellano_datasources_datalists_getDataLists", MethodName = "getall_autocomplete", ModuleName = "datalists", PackageName = "ellano", ParamName1 = "term", ParamName2 = "authtoken")]
        public Ellano.Platform.Data.SelectResponse<List<Option>> DataListAutoComplete(Ellano.Platform.Data.SelectRequest srequest, string term, string authtoken)
        {
            try
            {
                // A null or empty term, or the literal text "undefined", adds no name condition,
                // so the first page of all lists is returned.
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                {
                    Exp exp = srequest.Filter();
                    // LIKE condition on the list name built with Exp.Like from the raw term.
                    exp &= Exp.Like(DataList.Property.DataListName.ToString(), term);
                    srequest.Filter(exp);
                }

                // Paging is set to (0, 10) before querying, overriding any paging the caller
                // placed on the request.
                srequest.SetPaging(0, 10);

                // Errors from the list query are already turned into error responses inside
                // GetDataLists; exceptions raised here are caught below.
                var res = GetDataLists(srequest);
                var options = new List<Option>();
                // Each list becomes an Option of its name and its id as text, which is the shape
                // an autocomplete control gets back.
                if (res.Result.Count > 0)
                    options = res.Result.Select(obj => new Option(obj.DataListName, obj.DataListId.ToString())).ToList();
                else
                    options.Add(new Option("No Data found", "0"));

                // TotalRecords is the number of options returned, so it is 1 for the placeholder
                // and at most the page size otherwise, not the total number of matching lists.
                return new Ellano.Platform.Data.SelectResponse<List<Option>> { Result = options, TotalRecords = options.Count };
            }
            catch (Exception ex)
            {
                return Ellano.Platform.Data.SelectResponse<List<Option>>.CreateErrorResponse("417", ex.ToString());
            }

        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasourceprovider by uniqueid", AppName = "platform", Description = "uniqueid(string) is required", UniqueName = "ellano_datasources_datasourceproviders_getbyuniqueid", MethodName = "providers", ModuleName = "datasources", PackageName = "ellano", ParamName1 = "uniqueId")]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSourceProvider> GetDataSourceProvider(Ellano.Platform.Data.SelectRequest request, string UniqueId)
        {
            try
            {
                Ellano.Data.Expressions.Exp exp = request.Filter();
                // RefreshDataSourceProviders calls this with each provider's unique id to decide
                // whether that provider already has a row.
                exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataSourceProvider.Property.UniqueId.ToString(), UniqueId);
                request.Filter(exp);
                // Result is null when no provider row has this unique id.
                return base.GetSingle<Ellano.Platform.DataSources.Infos.DataSourceProvider>(request);
            }
            catch (System.Exception ex)
            {
                return Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSourceProvider>.CreateErrorResponse("417", ex.ToString());
            }

        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasource provider by id", AppName = "platform", Description = "Get the datasourceprovider by id", UniqueName = "ellano_datasources_datasourceproviders_getbyid", MethodName = "providers", ModuleName = "datasources", PackageName = "ellano", HasIdValue = true)]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSourceProvider> GetDataSourceProvider(Ellano.Platform.Data.SelectRequest request, long DataSourceProviderId)
        {
            try
            {
                Ellano.Data.Expressions.Exp exp = request.Filter();
                // Used after a refresh to reload the last saved provider by its generated id.
                exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataSourceProvider.Property.DataSourceProviderId.ToString(), DataSourceProviderId);
                request.Filter(exp);
                return base.GetSingle<Ellano.Platform.DataSources.Infos.DataSourceProvider>(request);
            }
            catch (System.Exception ex)
            {
                // Errors are returned as an error response carrying the full exception text.
                return Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSourceProvider>.CreateErrorResponse("417", ex.ToString());
            }
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get setting option by uniqueid and providerid", AppName = "platform", Description = "uniqueid(string) and providerid is required", UniqueName = "ellano_datasources_settingoptions_getbyuniqueidandProviderId", MethodName = "settingoptions", ModuleName = "datasources", PackageName = "ellano", ParamName1 = "uniqueid", ParamName2 = "providerid")]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.SourceSettingOption> GetSourceSettingOptions(Ellano.Platform.Data.SelectRequest request, string UniqueId, long DataSourceProviderId)
        {
            // The unique id and provider id conditions are built first; the request's own filter
            // is ANDed on only when one is set.
            Ellano.Data.Expressions.Exp exp = Exp.Eq(Ellano.Platform.DataSources.Infos.SourceSettingOption.Property.UniqueId.ToString(), UniqueId) & Exp.Eq(Ellano.Platform.DataSources.Infos.SourceSettingOption.Property.DataSourceProviderId.ToString(), DataSourceProviderId);
            // RefreshDataSourceProviders sets the filter to a Value equality before each call, so
            // together a lookup matches on option unique id, provider id and value.
            exp = request.Filter() == null ? exp : exp & request.Filter();
            request.Filter(exp);
            // Result is null when no option row matches; the refresh then creates one.
            return base.GetSingle<Ellano.Platform.DataSources.Infos.SourceSettingOption>(request);
        }


        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasource by uniqueid", AppName = "platform", Description = "Get the datasource by uniqueid", UniqueName = "ellano_datasources_getbyuniqueid", MethodName = "get", ModuleName = "datasources", PackageName = "ellano", ParamName1 = "uniqueid")]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSource> GetDataSource(Ellano.Platform.Data.SelectRequest request, string UniqueId)
        {
            try
            {
                Ellano.Data.Expressions.Exp exp = request.Filter();
                // Same filter-and-single pattern as the other lookups, keyed on the data source's
                // unique id string.
                exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataSource.Property.UniqueId.ToString(), UniqueId);
                request.Filter(exp);
                return base.GetSingle<Ellano.Platform.DataSources.Infos.DataSource>(request);
            }
            catch (Exception ex)
            {
                return Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataSource>.CreateErrorResponse("417", ex.ToString());
            }
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasource by id", AppName = "platform", Description = "Get the datasource by id", UniqueName = "ellano_datasources_getbyid", MethodName = "get", ModuleName = "datasources", PackageName = "ellano", HasIdValue = true)]
        public Ellano.Platform.Data.SelectResponse<DataSource> GetDataSource(Ellano.Platform.Data.SelectRequest request, long DataSourceId)
        {
            // No try/catch here, unlike the unique-id overload, so database exceptions reach the
            // caller.
            Ellano.Data.Expressions.Exp exp = request.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataSource.Property.DataSourceId.ToString(), DataSourceId);
            request.Filter(exp);
            return base.GetSingle<Ellano.Platform.DataSources.Infos.DataSource>(request);
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasource provider", AppName = "platform", Description = "Get the datasourceproviders", UniqueName = "ellano_datasources_datasourceproviders_getall", MethodName = "providers", ModuleName = "datasources", PackageName = "ellano")]
        public Ellano.Platform.Data.SelectResponse<System.Collections.Generic.List<Ellano.Platform.DataSources.Infos.DataSourceProvider>> GetDataSourceProviders(Ellano.Platform.Data.SelectRequest request)
        {
            // Returns every provider the request's filter and paging allow; nothing is added here.
            return base.GetList<Ellano.Platform.DataSources.Infos.DataSourceProvider>(request);
        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datasources by providerid", AppName = "platform", Description = "providerid is required", UniqueName = "ellano_datasources_datasources_getbyproviderid", MethodName = "get", ModuleName = "datasources", PackageName = "ellano", ParamName1 = "providerid")]
        public Ellano.Platform.Data.SelectResponse<System.Collections.Generic.List<Ellano.Platform.DataSources.Infos.DataSource>> GetDataSourcesByProviderId(Ellano.Platform.Data.SelectRequest request, long dataSourceProviderId)
        {
            Ellano.Data.Expressions.Exp exp = request.Filter();
            // Narrows to data sources linked to one provider id and returns them as a list.
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataSource.Property.DataSourceProviderId.ToString(), dataSourceProviderId);
            request.Filter(exp);
            return base.GetList<Ellano.Platform.DataSources.Infos.DataSource>(request);
        }

        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "refresh datalists", AppName = "platform", Description = "Refresh DataList Providers", UniqueName = "ellano_datasources_datalists_refresh", MethodName = "refreshdatalists", ModuleName = "datasources", PackageName = "ellano")]
        public Ellano.Platform.Data.ActionResponse RefreshDataLists(ActionRequest request)
        {
            // Every class implementing IDataListProvider found by the reflection helper gets one
            // stored data list row.
            IEnumerable<Type> types = _reflectionhelper.FindClassesOfType<Ellano.Platform.DataSources.Providers.IDataListProvider>(true);
            foreach (Type type in types)
            {
                // One transaction per provider type, so each provider's row is committed
                // separately; an exception has no catch here and leaves this method, while rows
                // committed for earlier providers stay.
                using (RequestTransaction transaction = request.BeginTransaction())
                {
                    // A fresh select request on each pass keeps the UniqueId condition added by
                    // the lookup from piling up across providers.
                    var srequest = Ellano.Platform.Data.SelectRequest.FromRequest(request);
                    // CreateInstance with true also accepts a non-public parameterless
                    // constructor; a provider class without one throws here.
                    Ellano.Platform.DataSources.Providers.IDataListProvider provider = (Ellano.Platform.DataSources.Providers.IDataListProvider)Activator.CreateInstance(type, true);

                    // The provider's unique key string is the match key against stored rows.
                    var res = GetDataList(srequest, provider.UniqueKey.ToString());
                    DataListEntity datalist = null;

                    // No stored row yet, so a new entity is created with creation fields taken
                    // from the request identity and a UTC timestamp.
                    if (res.Result == null)
                    {
                        AppIdentity appIdentity = request.Identity;
                        datalist = new DataListEntity()
                        {
                            __IsNewEntity = true,
                            UniqueId = provider.UniqueKey.ToString(),
                            createdby = appIdentity.UserId,
                            createddate = DateTime.UtcNow,
                            statusid = 1,
                        };
                    }
                    else
                    {
                        // An existing row is loaded through the repository so the save below
                        // updates it instead of adding a duplicate.
                        datalist = _repository.Get<DataListEntity>(srequest, res.Result.DataListId);
                    }

                    // Every refresh overwrites these fields from the provider, so values edited in
                    // the stored row are replaced by the provider's values each time.
                    datalist.UniqueId = provider.UniqueKey.ToString();
                    datalist.DataListName = provider.DataListName;
                    datalist.DataListTypeId = (int)provider.DataListType;
                    datalist.QueryTypeId = (int)provider.QueryType;
                    datalist.SearchColumns = provider.SearchColumns;
                    datalist.ContactColumns = provider.ContactColumns;
                    datalist.Parameters = provider.Parameters;
                    datalist.QueryString = provider.QueryString;
                    datalist.SortBy = provider.SortBy;
                    datalist.IsStoredProcedure = provider.IsStoredProcedure;
                    // ClassPackage is stored as text and comes back out through ExportDataList as
                    // ProviderClass.
                    datalist.ProviderClass = provider.ClassPackage.ToString();
                    // new DateTime() is DateTime.MinValue, so each refresh resets both run dates
                    // to that value.
                    datalist.NextRunDate = new DateTime();
                    datalist.StartingDate = new DateTime();
                    // The provider's DataSource enum value is stored as the int data source id.
                    datalist.DataSourceId = (int)provider.DataSource;

                    // The save response is not inspected; the loop continues whatever its status.
                    var rresponse = _repository.Save(request, datalist);

                    // Commits only when this call started the transaction, leaving the commit to
                    // an outer caller otherwise.
                    if (transaction.StartedLocal)
                        request.CommitTransaction(false);
                }

            }
            // Returns success whenever the loop finishes, including when no provider classes were
            // found.
            return ActionResponse.CreateSuccessResponse("DataLists Refreshed successfully", null);
        }

        /// <summary>
        /// Inserts or updates one row per IDataSourceProvider class and one setting-option row for
        /// each value of each option the provider declares, all inside one transaction. The
        /// returned status and provider come from the last provider saved.
        /// </summary>
        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "refresh datasourceproviders", AppName = "platform", Description = "Refresh Datasource Providers", UniqueName = "ellano_datasources_datasourceproviders_refresh", MethodName = "refreshdatasourceprovider", ModuleName = "datasourceproviders", PackageName = "ellano")]
        public Ellano.Platform.Data.ActionResponse<Ellano.Platform.DataSources.Infos.DataSourceProvider> RefreshDataSourceProviders(Ellano.Platform.Data.ActionRequest request)
        {
            try
            {

                // Provider classes are found the same way as for data lists, through the
                // reflection helper.
                IEnumerable<Type> types = _reflectionhelper.FindClassesOfType<Ellano.Platform.DataSources.Providers.IDataSourceProvider>(true);
                // Replaced on each pass; after the loop it only ever refers to the last provider
                // handled.
                Ellano.Platform.DataSources.Entities.DataSourceProviderEntity datasourceproviderentity = new Ellano.Platform.DataSources.Entities.DataSourceProviderEntity();
                // Holds the last provider save response; with no provider types it stays this
                // freshly built object, and its default Status decides the branch taken below.
                Ellano.Platform.Data.ActionResponse<Ellano.Platform.DataSources.Entities.DataSourceProviderEntity> rresponse = new Ellano.Platform.Data.ActionResponse<Ellano.Platform.DataSources.Entities.DataSourceProviderEntity>();
                // A single transaction covers every provider and option, so the rollback below
                // covers all of them when it runs.
                using (RequestTransaction transaction = request.BeginTransaction())
                {
                    // One select request is shared by every lookup in the loop; each provider
                    // lookup ANDs its condition onto whatever filter the request holds at that
                    // moment.
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(request);
                    foreach (Type type in types)
                    {
                        // Non-public parameterless constructors are accepted, as in
                        // RefreshDataLists.
                        Ellano.Platform.DataSources.Providers.IDataSourceProvider provider = (Ellano.Platform.DataSources.Providers.IDataSourceProvider)Activator.CreateInstance(type, true);

                        // Looks for a stored provider with this unique id string.
                        var res = GetDataSourceProvider(srequest, provider.UniqueId.ToString());

                        if (res.Result == null)
                        {
                            // Creation fields come from the select request's identity, which was
                            // built from the action request.
                            AppIdentity appIdentity = srequest.Identity;
                            datasourceproviderentity = new DataSourceProviderEntity()
                            {

                                UniqueId = provider.UniqueId.ToString(),
                                createdby = appIdentity.UserId,
                                createddate = DateTime.UtcNow,
                                statusid = 1,
                            };
                            // Marks the entity for insert; the update branch sets the flag to
                            // false explicitly.
                            datasourceproviderentity.__IsNewEntity = true;
                        }
                        else
                        {
                            // Loads the stored provider so the save updates that row.
                            datasourceproviderentity = _repository.Get<DataSourceProviderEntity>(srequest, res.Result.DataSourceProviderId);
                            datasourceproviderentity.__IsNewEntity = false;
                        }

                        datasourceproviderentity.UniqueId = provider.UniqueId.ToString();
                        datasourceproviderentity.ProviderClass = provider.ClassPackage.ToString();
                        // Provider type is stored as the enum's name text, not its number.
                        datasourceproviderentity.ProviderType = provider.ProviderType.ToString();
                        datasourceproviderentity.DataSourceProviderName = provider.DataSourceProviderName;
                        // The saved entity's __Id is the provider id that every setting-option row
                        // below points to.
                        rresponse = _repository.Save(request, datasourceproviderentity);

                        // Providers with no Options produce only the provider row.
                        if (provider.Options != null)
                        {
                            // Placeholder only; it is replaced for every value in the loop.
                            Ellano.Platform.DataSources.Entities.SourceSettingOptionsEntity settingOptions = new DataSources.Entities.SourceSettingOptionsEntity();
                            foreach (Ellano.Platform.DataSources.Providers.SettingOption option in provider.Options)
                            {
                                foreach (Ellano.Platform.DataSources.Providers.SettingValue value in option.Values)
                                {
                                    // Replaces the request's whole filter with a Value equality,
                                    // dropping earlier conditions; the option lookup then adds
                                    // unique id and provider id. Example: one option with values A
                                    // and B yields two rows that share UniqueId and SettingName
                                    // and differ in Value.
                                    srequest.Filter(Exp.Eq(Ellano.Platform.DataSources.Infos.SourceSettingOption.Property.Value.ToString(), value.ToString()));
                                    // The provider id comes from the save just made, so the option
                                    // rows are linked even for a provider inserted on this pass.
                                    var sres = GetSourceSettingOptions(srequest, option.UniqueId.ToString(), rresponse.Result.__Id);

                                    if (sres.Result == null)
                                    {
                                        AppIdentity appIdentity = srequest.Identity;
                                        settingOptions = new Ellano.Platform.DataSources.Entities.SourceSettingOptionsEntity()
                                        {
                                            __IsNewEntity = true,
                                            UniqueId = option.UniqueId.ToString(),
                                            createdby = appIdentity.UserId,
                                            createddate = DateTime.UtcNow,
                                            statusid = 1,
                                        };
                                    }
                                    else
                                    {
                                        // An existing option row for this id, provider and value
                                        // is reloaded and updated in place.
                                        settingOptions = _repository.Get<SourceSettingOptionsEntity>(srequest, sres.Result.SourceSettingOptionId);
                                        settingOptions.__IsNewEntity = false;
                                    }

                                    settingOptions.UniqueId = option.UniqueId.ToString();
                                    // Values are stored as their ToString() text, the same text
                                    // used in the lookup filter.
                                    settingOptions.Value = value.ToString();
                                    settingOptions.SettingName = option.SettingName;
                                    settingOptions.DataSourceProviderId = rresponse.Result.__Id;
                                    // The option save response is not checked.
                                    var response = _repository.Save(request, settingOptions);
                                }

                            }
                        }
                    }

                    // Only the status of the last provider save decides between commit and
                    // rollback.
                    if (rresponse.Status == ResponseStatus.Success)
                    {
                        // The last saved provider is reloaded by id and returned as the method's
                        // result.
                        datasourceproviderentity = rresponse.Result;

                        // Reads the provider again by its id within the open transaction to get
                        // the info form for the response.
                        var res = GetDataSourceProvider(srequest, datasourceproviderentity.__Id);

                        // Commits only when the transaction began in this call; nested callers
                        // commit it themselves.
                        if (transaction.StartedLocal)
                            request.CommitTransaction();

                        return ActionResponse<DataSourceProvider>.CreateSuccessResponse("DataSourceProviders Refreshed Successfuly", res.Result);
                    }
                    else
                    {
                        // Rolls back every provider and option saved in this transaction when it
                        // began here.
                        if (transaction.StartedLocal)
                            request.RollbackTransaction();

                        return ActionResponse<DataSourceProvider>.CreateErrorResponse("417", "DataSourceProviders Refresh failed");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike most methods here, the error carries only the exception message, not the
                // full ToString() text.
                return ActionResponse<DataSourceProvider>.CreateErrorResponse("417", ex.Message);
            }
            finally { }

        }

        /// <summary>
        /// Saves a data list and, in this order, refreshes a flat table when asked, inserts or
        /// updates the list row, writes builder child rows (tables, columns, joins, condition
        /// groups) for builder queries, creates or updates a report for report-type lists, commits,
        /// and rereads the saved list. Child rows are linked to the list through the saved entity's
        /// __Id.
        /// </summary>
        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "save datalist", AppName = "platform", Description = "Save DataList", UniqueName = "ellano_datasources_datalist_save", MethodName = "savedatalist", ModuleName = "datalists", PackageName = "ellano")]
        public ActionResponse<DataList> SaveDataList(Ellano.Platform.Data.ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataList dataList)
        {
            try
            {
                // Resolved from the dependency container on each call; used to look up the doc
                // property of each selected column.
                IDocTypeManager _docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();

                // Stays an empty response unless the reread after commit runs.
                var dlres = new Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList>();
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    Ellano.Platform.DataSources.Entities.DataListEntity entity = new Ellano.Platform.DataSources.Entities.DataListEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    // Only an explicit true runs the flat-table procedure, and it runs before the
                    // list row is saved.
                    if (dataList.IsFlatTable == true)
                    {
                        // The procedure result is ignored; an exception from it is rethrown from
                        // _SaveFlatTable and reaches this method's catch.
                        _SaveFlatTable(actionRequest, dataList.DataListName, dataList.QueryString);
                    }

                    // Id 0 means insert; any other id loads the stored row, and a failed load
                    // leaves entity as the repository returned it.
                    if (dataList.DataListId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListEntity>(srequest, dataList.DataListId);
                        entity.__IsNewEntity = false;
                    }
                    // A list without a unique id gets a fixed prefix plus its name, spaces kept;
                    // two lists with the same name would get the same unique id.
                    if (string.IsNullOrEmpty(dataList.UniqueId))
                        dataList.UniqueId = "ellano_" + dataList.DataListName;

                    entity.DataListName = dataList.DataListName;
                    entity.DataListTypeId = dataList.DataListTypeId;
                    entity.UniqueId = dataList.UniqueId;
                    entity.DataSourceId = dataList.DataSourceId;
                    entity.QueryString = dataList.QueryString;
                    entity.QueryTypeId = dataList.QueryTypeId;
                    // Comma-separated columns are stored pipe-separated, e.g. "email,phone"
                    // becomes "email|phone"; null leaves the field as it was.
                    if (dataList.ContactColumns != null)
                    {
                        entity.ContactColumns = dataList.ContactColumns.Replace(",", "|");
                    }
                    entity.StartingDate = dataList.StartingDate;
                    entity.TenureTypeId = dataList.TenureTypeId;
                    entity.TenureValue = dataList.TenureValue;
                    entity.TenureType = dataList.TenureType;
                    // A null NextRunDate is stored as DateTime.MinValue.
                    entity.NextRunDate = dataList.NextRunDate != null ? dataList.NextRunDate : new DateTime();
                    entity.FlatTableName = dataList.FlatTableName;
                    entity.IsFlatTable = dataList.IsFlatTable;
                    // The save status is not checked; saveRes.Result.__Id is read below as the
                    // list id for every child row.
                    var saveRes = _repository.Save(actionRequest, entity);

                    // Builder lists must carry a QueryRequest whose four collections are non-null,
                    // since each Count is read without a null check.
                    if (dataList.QueryTypeId == (int)QueryType.Builder)
                    {
                        // Each table row links a doc type and alias to the list.
                        if (dataList.QueryRequest.DocTables.Count > 0)
                        {
                            foreach (var table in dataList.QueryRequest.DocTables)
                            {
                                Ellano.Platform.DataSources.Requests.DataListTable DataListTable = new Ellano.Platform.DataSources.Requests.DataListTable()
                                {
                                    DocTypeId = table.DocTypeId,
                                    AliasName = table.AliasName,
                                    DataListId = saveRes.Result.__Id

                                };
                                // _SaveDataListTable returns an error response instead of
                                // throwing, which is why this step checks the status.
                                var _dtres = _SaveDataListTable(actionRequest, DataListTable);
                                if (_dtres.Status != ResponseStatus.Success)
                                {
                                    // A failed table save rolls back the whole data list save when
                                    // the transaction began here and returns the table's code and
                                    // message.
                                    if (transaction.StartedLocal)
                                        actionRequest.RollbackTransaction();
                                    return ActionResponse<DataList>.CreateErrorResponse(_dtres.Code, _dtres.Message);
                                }
                            }
                        }
                        if (dataList.QueryRequest.DocProperties.Count > 0)
                        {
                            foreach (var column in dataList.QueryRequest.DocProperties)
                            {
                                // The property lookup supplies the doc type id stored with each
                                // column; a missing property makes cres.Result null and throws
                                // here.
                                var cres = _docTypeManager.GetProperty(srequest, column.DocPropertyId);
                                Ellano.Platform.DataSources.Requests.DataListColumn DataListColumn = new Ellano.Platform.DataSources.Requests.DataListColumn()
                                {
                                    DocPropertyId = cres.Result.DocPropertyId,
                                    DocTypeId =cres.Result.DocTypeId,
                                    DataListId= saveRes.Result.__Id
                                };
                                // The column save result is ignored; its exceptions reach the
                                // catch of this method.
                                var _dcres = _SaveDataListColumns(actionRequest, DataListColumn);
                            }
                        }
                        if (dataList.QueryRequest.DataListJoins.Count > 0)
                        {
                            foreach (var join in dataList.QueryRequest.DataListJoins)
                            {
                                // Each join is passed with its existing id, so a join id other
                                // than 0 updates that stored join row.
                                Ellano.Platform.DataSources.Requests.DataListJoin DataListJoin = new Ellano.Platform.DataSources.Requests.DataListJoin()
                                {
                                    DataListJoinId = join.DataListJoinId,
                                    LeftDocPropertyId = join.LeftDocPropertyId,
                                    RightDocPropertyId = join.RightDocPropertyId,
                                    JoinTypeId = join.JoinTypeId,
                                    DataListId = saveRes.Result.__Id
                                };
                                var _djres = _SaveDataListJoins(actionRequest, DataListJoin);
                            }
                        }
                        if (dataList.QueryRequest.ConditionGroups.Count > 0)
                        {
                            foreach (var group in dataList.QueryRequest.ConditionGroups)
                            {
                                // Conditions are copied into info objects carrying the list id,
                                // and the group saver parses their text operator fields into
                                // enums.
                                List<Ellano.Platform.DataSources.Infos.DataListCondition> conditions = new List<DataListCondition>();
                                foreach (var condition in group.Conditions)
                                {
                                    Ellano.Platform.DataSources.Infos.DataListCondition cond = new DataListCondition()
                                    {
                                        DataListConditionId = condition.DataListConditionId,
                                        DocPropertyId = condition.DocPropertyId,
                                        ConditionType = condition.ConditionType,
                                        ConditionValue = condition.ConditionValue,
                                        RelationalOperatorType = condition.RelationalOperatorType,
                                        DataListId = saveRes.Result.__Id
                                    };
                                    conditions.Add(cond);
                                }

                                // The group keeps its own id, operator and group number;
                                // _SaveDataListConditionGroups saves it and then each condition
                                // with the new group's id.
                                var DataListConditionGroup = new Ellano.Platform.DataSources.Requests.DataListsConditionGroup()
                                {
                                    DataListConditionGroupId = group.DataListConditionGroupId,
                                    LogicalOperatorType = group.LogicalOperatorType,
                                    GroupId = group.GroupId,
                                    Conditions = conditions
                                };
                                // An operator name that Enum.Parse cannot read throws inside the
                                // group saver and reaches this method's catch.
                                var _dcgres = _SaveDataListConditionGroups(actionRequest, DataListConditionGroup);
                            }
                        }
                    }


                    // Report-type lists also get a report with the same name, created or updated
                    // through the report manager.
                    if (dataList.DataListTypeId == (int)DataListType.Report) // Generate Report
                    {
                        IReportManager _reportManager = DependencyConfig.Resolve<IReportManager>();
                        var sr = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);
                        long reportId = 0;

                        // A report found by list name has its id reused so the save updates it;
                        // otherwise the id stays 0.
                        var reportRes = _reportManager.GetReportsByReportName(sr, dataList.DataListName);
                        if (reportRes.Result != null)
                        {
                            reportId = reportRes.Result.ReportId;
                        }
                        // The report copies the list's query text, links to the list by id and
                        // uses the name with spaces turned into underscores in its unique id, e.g.
                        // "Sales Leads" becomes the prefix plus "Sales_Leads".
                        var report = new Ellano.Platform.Analytics.Requests.Report
                        {
                            ReportId = reportId,
                            ReportName = dataList.DataListName,
                            ReportTypeId = 1,
                            DataListId = entity.__Id,
                            ReportGroupId = 0,
                            ReportColumns = null,
                            ChartColumns = null,
                            ReportQuery = dataList.QueryString,
                            UniqueId = "Galmelio_Platform_Analytics_Reports_" + dataList.DataListName.Replace(' ', '_'),
                            SortColumns = "[{\"Name\":\"1\",\"Order\":\"Asc\"}]",
                        };
                        // The report save result is not checked.
                        var rs = _reportManager.SaveReport(actionRequest, report);
                    }

                    // Commits before the reread, so the returned list reflects saved data.
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();

                    // Rereads the list by its saved id to return the info form; the reread adds a
                    // DataListId condition to srequest's filter.
                    dlres = GetDataList(srequest, saveRes.Result.__Id);
                }
                // Returns success even when the reread found nothing and Result is null.
                return ActionResponse<DataList>.CreateSuccessResponse("DataList Saved Successfully", dlres.Result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "save datasource", AppName = "platform", Description = "Save DataSource", UniqueName = "ellano_datasources_datasource_save", MethodName = "savedatasource", ModuleName = "datasources", PackageName = "ellano")]
        public ActionResponse<DataSource> SaveDataSource(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataSource dataSource)
        {
            // Inserts or updates a data source row in a transaction and returns success with a
            // null Result.
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataSourceEntity entity = new DataSourceEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (dataSource.DataSourceId == 0)
                    {
                        entity.__IsNewEntity = true;
                        // New data sources get a fixed prefix plus the name as unique id; an
                        // existing row keeps its unique id after a rename.
                        entity.UniqueId = "EllanoDataSources_" + dataSource.DataSourceName;
                    }
                    else
                    {
                        // Any id other than 0 loads the stored row for update.
                        entity = _repository.Get<DataSourceEntity>(srequest, dataSource.DataSourceId);
                    }
                    entity.DataSourceName = dataSource.DataSourceName;
                    entity.DataSourceProviderId = dataSource.DataSourceProviderId;
                    entity.UserId = dataSource.UserId;
                    // Credential fields are copied from the request as given.
                    entity.Password = dataSource.Password;
                    entity.UserDeviceId = dataSource.UserDeviceId;
                    // The save status is not inspected before returning success.
                    var response = _repository.Save(actionRequest, entity);
                    // Commits only when this call began the transaction.
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataSource>.CreateSuccessResponse("DataSource Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "save datasource setting", AppName = "platform", Description = "Save DataSource Setting", UniqueName = "ellano_datasources_datasourcesetting_save", MethodName = "savedatasourcesetting", ModuleName = "datasources", PackageName = "ellano")]
        public ActionResponse<DataSourceSetting> SaveDataSourceSetting(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataSourceSetting dataSourceSetting)
        {
            // Same insert-or-update pattern as SaveDataSource, keyed by SettingId, with no unique
            // id assigned.
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataSourceSettingEntity entity = new DataSourceSettingEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (dataSourceSetting.SettingId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataSourceSettingEntity>(srequest, dataSourceSetting.SettingId);
                    }
                    entity.SettingName = dataSourceSetting.SettingName;
                    // The setting value is stored as given, linked to a provider by
                    // DataSourceProviderId.
                    entity.SettingValue = dataSourceSetting.SettingValue;
                    entity.DataSourceProviderId = dataSourceSetting.DataSourceProviderId;
                    var response = _repository.Save(actionRequest, entity);
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                // Success is returned with a null Result whatever the save status was.
                return ActionResponse<DataSourceSetting>.CreateSuccessResponse("DataSourceSetting Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts or updates one selected column of a data list. SaveDataList sends requests
        /// without a DataListColumnId, so from there each call takes the insert branch.
        /// </summary>
        public ActionResponse<DataListColumn> _SaveDataListColumns(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataListColumn column)
        {
            try
            {
                // Inside SaveDataList this call joins the transaction already open; the commit
                // below runs only when StartedLocal is set.
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataListColumnEntity entity = new DataListColumnEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (column.DataListColumnId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListColumnEntity>(srequest, column.DataListColumnId);
                    }
                    entity.DataListId = column.DataListId;
                    entity.DocPropertyId = column.DocPropertyId;
                    entity.DocTypeId = column.DocTypeId;
                    // The save status is not checked here.
                    var response = _repository.Save(actionRequest, entity);
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataListColumn>.CreateSuccessResponse("DataList Column Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts or updates one table of a data list. It is the one child saver here that checks
        /// its save status and turns exceptions into an error response, which SaveDataList relies
        /// on to roll back.
        /// </summary>
        public ActionResponse<DataListColumn> _SaveDataListTable(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataListTable dataListTable)
        {
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataListTableEntity entity = new DataListTableEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (dataListTable.DataListTableId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListTableEntity>(srequest, dataListTable.DataListTableId);
                    }
                    entity.DataListId = dataListTable.DataListId;
                    entity.AliasName = dataListTable.AliasName;
                    entity.DocTypeId = dataListTable.DocTypeId;
                    var response = _repository.Save(actionRequest, entity);
                    // A failed save returns before the commit; the transaction is still disposed
                    // by the using block.
                    if (response.Status != ResponseStatus.Success)
                        return ActionResponse<DataListColumn>.CreateErrorResponse("417", "Error in Saving DataList Table");
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataListColumn>.CreateSuccessResponse("DataList Table Saved Successfully", null);
            }
            catch (Exception)
            {
                // Any exception becomes the same fixed error response, so the original exception
                // text is not passed back.
                return ActionResponse<DataListColumn>.CreateErrorResponse("417", "Error in Saving DataList Table");
            }
        }

        /// <summary>
        /// Inserts or updates one join row of a data list, in the same transaction pattern as the
        /// other savers.
        /// </summary>
        public ActionResponse<DataListJoin> _SaveDataListJoins(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataListJoin join)
        {
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataListJoinEntity entity = new DataListJoinEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (join.DataListJoinId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListJoinEntity>(srequest, join.DataListJoinId);
                    }
                    entity.DataListId = join.DataListId;
                    entity.LeftDocPropertyId = join.LeftDocPropertyId;
                    entity.RightDocPropertyId = join.RightDocPropertyId;
                    entity.JoinTypeId = join.JoinTypeId;
                    // Alias names are copied from the request; SaveDataList does not set them, so
                    // they hold whatever the request object holds by default.
                    entity.LeftDocTableAliasName = join.LeftDocTableAliasName;
                    entity.RightDocTableAliasName = join.RightDocTableAliasName;
                    // The save status is not checked; exceptions are rethrown to the caller.
                    var response = _repository.Save(actionRequest, entity);
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataListJoin>.CreateSuccessResponse("DataList Joins Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts or updates one condition row; called once per condition by
        /// _SaveDataListConditionGroups with the group's new id.
        /// </summary>
        public ActionResponse<DataListCondition> _SaveDataListConditions(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataListsCondition condition)
        {
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    Ellano.Platform.DataSources.Entities.DataListConditionsEntity entity = new Ellano.Platform.DataSources.Entities.DataListConditionsEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (condition.DataListConditionId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListConditionsEntity>(srequest, condition.DataListConditionId);
                    }
                    entity.DataListId = condition.DataListId;
                    entity.DocPropertyId = condition.DocPropertyId;
                    // The group id ties the condition to its group, which is how
                    // _GetDataListConditions finds it later.
                    entity.DataListConditionGroupId = condition.DataListConditionGroupId;
                    entity.ConditionType = condition.ConditionType;
                    entity.ConditionValue = condition.ConditionValue;
                    entity.RelationalOperatorType = condition.RelationalOperatorType;
                    // Save status is not checked; exceptions reach the group saver and then
                    // SaveDataList.
                    var response = _repository.Save(actionRequest, entity);
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataListCondition>.CreateSuccessResponse("DataList Conditions Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves a condition group, then each of its conditions with the group's new id. Operator
        /// names arrive as text and are parsed into enums here before being stored as ints.
        /// </summary>
        public ActionResponse<DataListConditionGroup> _SaveDataListConditionGroups(ActionRequest actionRequest, Ellano.Platform.DataSources.Requests.DataListsConditionGroup conditiongroups)
        {
            try
            {
                using (RequestTransaction transaction = actionRequest.BeginTransaction())
                {
                    DataListConditionGroupEntity entity = new DataListConditionGroupEntity();
                    Ellano.Platform.Data.SelectRequest srequest = Ellano.Platform.Data.SelectRequest.FromRequest(actionRequest);

                    if (conditiongroups.DataListConditionGroupId == 0)
                    {
                        entity.__IsNewEntity = true;
                    }
                    else
                    {
                        entity = _repository.Get<DataListConditionGroupEntity>(srequest, conditiongroups.DataListConditionGroupId);
                    }
                    entity.GroupId = conditiongroups.GroupId;
                    // Enum.Parse with ignoreCase true accepts any letter case of a member name and
                    // also numeric text; null throws ArgumentNullException and an unknown name
                    // throws ArgumentException.
                    entity.LogicalOperatorType = (int)(ConditionType)Enum.Parse(typeof(ConditionType), conditiongroups.LogicalOperatorType, true);
                    // The group is saved first because each condition needs response.Result.__Id
                    // as its group id.
                    var response = _repository.Save(actionRequest, entity);
                    // A group with null Conditions saves only the group row.
                    if (conditiongroups.Conditions != null)
                    {
                        foreach (var condition in conditiongroups.Conditions)
                        {
                            // Condition type and relational operator are parsed the same
                            // case-insensitive way; one unparseable condition throws and stops the
                            // remaining conditions.
                            var condres = _SaveDataListConditions(
                                actionRequest,
                                new Ellano.Platform.DataSources.Requests.DataListsCondition
                                {
                                    DataListConditionId = condition.DataListConditionId,
                                    DataListId = condition.DataListId,
                                    DataListConditionGroupId = response.Result.__Id,
                                    DocPropertyId = condition.DocPropertyId,
                                    ConditionType = (int)(ConditionType)Enum.Parse(typeof(ConditionType), condition.ConditionType, true),
                                    ConditionValue = condition.ConditionValue,
                                    RelationalOperatorType = (int)(RelationalOperatorType)Enum.Parse(typeof(RelationalOperatorType), condition.RelationalOperatorType, true)
                                }
                                );
                        }
                    }
                    // Commits only when this call began the transaction; from SaveDataList the
                    // outer transaction commits.
                    if (transaction.StartedLocal)
                        actionRequest.CommitTransaction();
                }
                return ActionResponse<DataListConditionGroup>.CreateSuccessResponse("DataList Condition Groups Saved Successfully", null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the flat-table stored procedure with the list name as table name and the query
        /// text; it does nothing when either is null and returns null in both cases.
        /// </summary>
        public ActionResponse _SaveFlatTable(ActionRequest actionRequest, string datalistName, string queryString)
        {
            try
            {
                if (queryString != null && datalistName != null)
                {
                    List<Ellano.Data.Parameter> parameters = new List<Ellano.Data.Parameter>();
                    parameters.Add(new Ellano.Data.Parameter("p_TableName", datalistName));
                    parameters.Add(new Ellano.Data.Parameter("p_QueryString", queryString));
                    // The procedure name and both parameter names must match the database
                    // procedure exactly.
                    var res = _repository.ExecuteProcedure(actionRequest, "sp_Create_Refresh_FlatTable", parameters);
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a SQL SELECT from the selected properties, tables, joins and condition groups,
        /// runs it through GetData, and returns both the text and the rows. Example: property
        /// Orders.Total, one table Orders with alias o, no joins and one condition Status equal 5
        /// give "select Orders.Total from Orders as o where Orders.Status = '5'".
        /// </summary>
        [Ellano.Platform.DataSources.Attributes.ActionMethodAttribute(ApiName = "build query", AppName = "platform", Description = "build datalist query", UniqueName = "ellano_datasources_datalist_buildquery", MethodName = "buildquery", ModuleName = "datalist", PackageName = "ellano")]
        public Ellano.Platform.Data.ActionResponse<Query> BuildQuery(ActionRequest request, Ellano.Platform.DataSources.Requests.Query obj)
        {
            try
            {
                IDocTypeManager _docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();

                // Shared by every doc property lookup in the condition loop.
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // Each clause starts with its keyword and surrounding spaces so the parts can be
                // joined by plain concatenation.
                string select = "select ";
                string from = " from ";
                string where = " where ";
                string join = " ";

                if (obj.DocProperties != null)
                {
                    // Adds "Table.Property," per selected column; the trailing comma is removed
                    // before assembly.
                    foreach (DataListColumn column in obj.DocProperties)
                    {
                        select += column.DocTypeTableName + "." + column.DocPropertyName + ",";
                    }
                }

                if (obj.DocTables != null)
                {
                    // The comma-separated table list is used only when both tables and joins
                    // number more than one; two tables with one join take the other branch and
                    // name only the first table.
                    if (obj.DocTables.Count > 1 && obj.DataListJoins.Count > 1)
                    {
                        foreach (DataListTable table in obj.DocTables)
                        {
                            from += table.DocTypeTableName;
                            // In the list form an alias follows the table name after a space, with
                            // no "as".
                            if (table.AliasName != null)
                                from += " " + table.AliasName;
                            from += ",";
                        }
                        // Drops the trailing comma of the table list.
                        from = from.Remove(from.Length - 1, 1);
                    }
                    else
                    {
                        // Only the first table is named; an empty table list throws here and ends
                        // up as an error response.
                        from += obj.DocTables[0].DocTypeTableName;
                        if (obj.DocTables[0].AliasName != null)
                            from += " as " + obj.DocTables[0].AliasName;
                    }

                }

                // ConditionGroups and DataListJoins must be non-null, since their Count is read
                // directly.
                if (obj.ConditionGroups.Count != 0)
                {
                    foreach (DataListConditionGroup group in obj.ConditionGroups)
                    {
                        if (group.Conditions != null)
                        {
                            // Counts conditions inside a group so the connecting operator is
                            // placed before the second and later ones only.
                            int j = 0;
                            foreach (DataListCondition condition in group.Conditions)
                            {
                                string op = "";
                                j++;
                                // The literal "equal" is rewritten on the condition object itself;
                                // any other operator text is inserted unchanged, with no spaces
                                // added around it.
                                if (condition.RelationalOperatorType == "equal")
                                    condition.RelationalOperatorType = " = ";
                                // Table and column names come from the property lookup, not from
                                // the condition; a missing property throws and the error response
                                // below is returned.
                                var docRespone = _docTypeManager.GetDocPropertybyId(srequest, condition.DocPropertyId);
                                if (j > 1)
                                {
                                    // The condition's ConditionType text joins it to the previous
                                    // condition, e.g. " and ".
                                    op = " " + condition.ConditionType + " ";
                                }
                                where += op + docRespone.Result.PropTableName + "." + docRespone.Result.DocPropertyName + condition.RelationalOperatorType + "'" + condition.ConditionValue.Replace("'", "''") + "'";
                            }
                        }
                        // Groups are joined by the group's LogicalOperatorType, with none after
                        // the last group; no parentheses are added around groups.
                        if (obj.ConditionGroups.IndexOf(group) != (obj.ConditionGroups.Count - 1))
                        {
                            where += " " + group.LogicalOperatorType + " ";
                        }
                    }

                }

                if (obj.DataListJoins.Count != 0)
                {
                    foreach (var j in obj.DataListJoins)
                    {
                        // The join keyword is the JoinType enum name for the id; Enum.GetName
                        // returns null for an undefined id, leaving only " join ".
                        string op = " " + Enum.GetName(typeof(Ellano.Platform.DataSources.Enums.JoinType), j.JoinTypeId) + " join ";
                        // Example: type Inner, right table B, left A.id and right B.aid give "
                        // Inner join B on A.id = B.aid".
                        join += op + j.RightDocTableName + " on " + j.LeftDocTableName + "." + j.LeftDocPropertyName + " = " + j.RightDocTableName + "." + j.RightDocPropertyName;
                    }
                }

                // Removes the last character: the trailing comma, or with no properties the space
                // after "select".
                select = select.Remove(select.Length - 1, 1);
                string Query = select + from;
                // Joins always come before the WHERE clause; the four branches only differ in
                // which of them are present.
                if (obj.DataListJoins.Count != 0 && obj.ConditionGroups.Count != 0)
                {
                    Query = select + from + join + where;
                }
                else if (obj.DataListJoins.Count != 0 && obj.ConditionGroups.Count == 0)
                {
                    Query = select + from + join;
                }
                else if (obj.DataListJoins.Count == 0 && obj.ConditionGroups.Count != 0)
                {
                    Query = select + from + where;
                }
                else
                {
                    Query = select + from;
                }
                var sr = SelectRequest.FromRequest(request);
                // Runs the built text at once so the caller gets preview rows along with the
                // query.
                var res = GetData(sr, Query);

                var querydata = new Query
                {
                    QueryString = Query,
                    QueryData = res.Result
                };

                if (res == null)
                    return ActionResponse<Query>.CreateErrorResponse("417", "No data found");

                // Success response built directly, holding the query text and the rows from
                // GetData.
                return new Ellano.Platform.Data.ActionResponse<Query> { Result = querydata, Status = ResponseStatus.Success };

            }
            catch (Exception ex)
            {
                // Any failure during building or running becomes an error response with the full
                // exception text.
                return ActionResponse<Query>.CreateErrorResponse("417", ex.ToString());
            }
        }

        /// <summary>
        /// Runs raw query text with no parameters and returns a dynamic object holding column
        /// names, rows as string arrays and a null error field; a null table gives error code "1".
        /// </summary>
        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get data", AppName = "platform", Description = "get data", UniqueName = "ellano_datasources_datalist_getdata", MethodName = "getdata", ModuleName = "datalist", PackageName = "ellano", ParamName1 = "querystring")]
        public Ellano.Platform.Data.SelectResponse<ExpandoObject> GetData(Ellano.Platform.Data.SelectRequest request, string querystring)
        {
            List<Parameter> parameters = new List<Parameter>();
            // ExpandoObject lets the result carry columns, rows and error as dynamic members.
            dynamic dataSet = new ExpandoObject();
            // The text is executed as given with an empty parameter list.
            var dt = base.GetDataTable(request, querystring, parameters);
            if (dt != null)
            {
                List<string[]> rows = new List<string[]>();
                foreach (DataRow row in dt.Rows)
                {
                    int index = 0;
                    // One string per column, in the table's column order.
                    string[] rowdata = new string[dt.Columns.Count];
                    foreach (var value in row.ItemArray)
                    {
                        // Each cell is converted with ToString(); a database null (DBNull) becomes
                        // an empty string.
                        rowdata[index] = value.ToString();
                        index++;
                    }
                    rows.Add(rowdata);
                }

                List<string> columns = new List<string>();
                foreach (DataColumn column in dt.Columns)
                {
                    // Column names are kept in the same order as the row arrays, so rows[i][k]
                    // belongs to columns[k].
                    columns.Add(column.ColumnName);
                }

                dataSet.columns = columns;
                dataSet.rows = rows;
                dataSet.error = null;
                // Example: a table with columns Id and Name and one row (1, null) gives columns
                // ["Id","Name"], rows [["1",""]] and a count of 1.
                return Ellano.Platform.Data.SelectResponse<ExpandoObject>.CreateSuccessResponse("Success", dataSet, dt.Rows.Count);
            }
            else
            {
                return Ellano.Platform.Data.SelectResponse<ExpandoObject>.CreateErrorResponse("1", "No data found");
            }

        }

        [Ellano.Platform.DataSources.Attributes.SelectMethodAttribute(ApiName = "get datalist by id", AppName = "platform", Description = "get datalist by id", UniqueName = "ellano_datasources_datalist_getbyid", MethodName = "getdatalist", ModuleName = "datasources", PackageName = "ellano", ParamName1 = "datalistid")]
        public Ellano.Platform.Data.SelectResponse<Ellano.Platform.DataSources.Infos.DataList> GetDataListById(Ellano.Platform.Data.SelectRequest selectRequest, long dataListId)
        {
            // Stays empty unless a builder query produces text.
            string querystring = "";
            // Reads the list by id; the same selectRequest, already narrowed by DataListId, is
            // then passed to every child getter, and each ANDs its own condition onto it.
            var res = GetDataList(selectRequest, dataListId);

            if (res.Result != null)
            {
                // Only builder lists get their query text rebuilt from stored parts; other lists
                // return their stored QueryString unchanged.
                if (res.Result.QueryTypeId == (int)QueryType.Builder)
                {
                    // The doc type manager resolved here is not used further in this method.
                    IDocTypeManager _docTypeManager = DependencyConfig.Resolve<IDocTypeManager>();
                    Ellano.Platform.DataSources.Requests.Query queryrequest = new Ellano.Platform.DataSources.Requests.Query();

                    // An empty doc type id list; BuildQuery does not read DocTypeIds.
                    List<long> docTypeIds = new List<long>();

                    var columnres = _GetDataListColumns(selectRequest, dataListId);
                    // Groups come back with their conditions already attached, which BuildQuery
                    // needs for the WHERE clause.
                    var conditionGroup = _GetDataListConditionGroups(selectRequest, dataListId);
                    var joinres = _GetDataListJoins(selectRequest, dataListId);
                    var tableres = _GetDataListTables(selectRequest, dataListId);

                    queryrequest.DocProperties = columnres.Result;
                    queryrequest.DocTables = tableres.Result;
                    queryrequest.DocTypeIds = docTypeIds;
                    queryrequest.ConditionGroups = conditionGroup.Result;
                    queryrequest.DataListJoins = joinres.Result;

                    // BuildQuery takes an action request, so one is built from the select request.
                    var actionRequest = Ellano.Platform.Data.ActionRequest.FromRequest(selectRequest);

                    // Rebuilding also runs the query once through GetData, as BuildQuery always
                    // does.
                    var buildQuery = BuildQuery(actionRequest, queryrequest);
                    if (buildQuery.Result != null)
                    {
                        // When BuildQuery returns no Result, querystring stays empty and the
                        // stored query text is replaced by an empty string below.
                        querystring = buildQuery.Result.QueryString;
                    }
                    res.Result.QueryString = querystring;
                }
            }

            return res;

        }

        /// <summary>
        /// Lists the stored columns of one data list, used by GetDataListById to rebuild the SELECT
        /// part.
        /// </summary>
        public Ellano.Platform.Data.SelectResponse<List<Ellano.Platform.DataSources.Infos.DataListColumn>> _GetDataListColumns(Ellano.Platform.Data.SelectRequest selectRequest, long dataListId)
        {
            Ellano.Data.Expressions.Exp exp = selectRequest.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataListColumn.Property.DataListId.ToString(), dataListId);
            // The combined filter is written back, so the caller's request stays narrowed.
            selectRequest.Filter(exp);
            return base.GetList<Infos.DataListColumn>(selectRequest);
        }

        /// <summary>
        /// Lists the condition groups of one data list and fills each group's Conditions with its
        /// stored conditions.
        /// </summary>
        public Ellano.Platform.Data.SelectResponse<List<Ellano.Platform.DataSources.Infos.DataListConditionGroup>> _GetDataListConditionGroups(Ellano.Platform.Data.SelectRequest selectRequest, long dataListId)
        {
            Ellano.Data.Expressions.Exp exp = selectRequest.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataListConditionGroup.Property.DataListId.ToString(), dataListId);
            selectRequest.Filter(exp);
            var response = base.GetList<Infos.DataListConditionGroup>(selectRequest);
            // One conditions query per group, each starting from the filter selectRequest already
            // holds.
            foreach (var conditiongroup in response.Result)
            {
                // Only the Result list is kept; an error from the conditions query leaves
                // Conditions as that response's Result.
                conditiongroup.Conditions = _GetDataListConditions(selectRequest, conditiongroup.DataListConditionGroupId).Result;
            }
            return response;
        }
        /// <summary>
        /// Lists the conditions that belong to one condition group, matched on
        /// DataListConditionGroupId.
        /// </summary>
        public Ellano.Platform.Data.SelectResponse<List<Ellano.Platform.DataSources.Infos.DataListCondition>> _GetDataListConditions(Ellano.Platform.Data.SelectRequest selectRequest, long conditionGroupId)
        {
            Ellano.Data.Expressions.Exp exp = selectRequest.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataListCondition.Property.DataListConditionGroupId.ToString(), conditionGroupId);
            selectRequest.Filter(exp);
            return base.GetList<Infos.DataListCondition>(selectRequest);
        }

        /// <summary>
        /// Lists the stored joins of one data list, which BuildQuery turns into JOIN clauses.
        /// </summary>
        public Ellano.Platform.Data.SelectResponse<List<Ellano.Platform.DataSources.Infos.DataListJoin>> _GetDataListJoins(Ellano.Platform.Data.SelectRequest selectRequest, long dataListId)
        {
            Ellano.Data.Expressions.Exp exp = selectRequest.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataListJoin.Property.DataListId.ToString(), dataListId);
            selectRequest.Filter(exp);
            return base.GetList<Infos.DataListJoin>(selectRequest);
        }

        /// <summary>
        /// Lists the stored tables of one data list, which BuildQuery uses for the FROM clause.
        /// </summary>
        public Ellano.Platform.Data.SelectResponse<List<Ellano.Platform.DataSources.Infos.DataListTable>> _GetDataListTables(Ellano.Platform.Data.SelectRequest selectRequest, long dataListId)
        {
            Ellano.Data.Expressions.Exp exp = selectRequest.Filter();
            exp &= Exp.Eq(Ellano.Platform.DataSources.Infos.DataListTable.Property.DataListId.ToString(), dataListId);
            selectRequest.Filter(exp);
            return base.GetList<Infos.DataListTable>(selectRequest);
        }
    }
}
