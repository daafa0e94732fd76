/*
 * Tests for the generic Get and Set gateway on IDataApiManager. The gateway finds a DataApi either
 * from package, app, module and method names with their parameter names, or from a DataApiId, and
 * then runs it as a manager method, report, DML statement, dynamic form save or integration. A
 * static Lazy refreshes the APIs and seeds GatewayRows, two reports, a form and an "erp" source
 * once per process, and every constructor touches it before running. The static helpers Select,
 * Action, Get, Set and Json are also used by DataListManagerTests. The tests also cover the lookup
 * cache and its reset, the identity check, failure messages and logging of failed calls.
 */
namespace Ellano.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using Ellano.Dependency;
    using Ellano.Platform.Data;
    using Ellano.Platform.DataSources.Managers;
    using Ellano.Platform.DataSources.Requests;
    using Xunit;

    public class GatewayTests
    {
        /// <summary>
        /// The Lazy makes this setup run only once, even though xUnit builds a new instance for
        /// every test. The create table has no "if not exists", so a second run would fail.
        /// </summary>
        private static readonly Lazy<bool> refreshed = new Lazy<bool>(() =>
        {
            DependencyConfig.Resolve<IDataApiManager>().RefreshDataApis(new ActionRequest { Identity = TestDb.Identity() });
            TestDb.Run(TestDb.TenantDb, "create table GatewayRows (Id bigint identity(1,1) primary key, Name nvarchar(50), Grp int);"
                + "insert into GatewayRows (Name, Grp) values ('a', 1), ('b', 2), ('c', 1);"
                + "insert into EllanoAnalytics_Reports (ReportName, UniqueId, ReportQuery, DataSourceId) values ('Gateway', 'gateway_report', 'select Id, Name, Grp from GatewayRows', 1),"
                + " ('Gateway Table', 'gateway_table_report', 'select Id, Name, Grp from GatewayRows', 2);"
                + "insert into EllanoForms_Forms (FormName, FormUniqueId, TableName, PrimaryKeyColumn) values ('Gateway Form', 'gateway_form', 'GatewayRows', 'Id');"
                + "insert into EllanoIntegrations_Sources (SourceName) values ('erp')");
            return true;
        });

        private readonly IDataApiManager manager;

        public GatewayTests()
        {
            // Reading Value is what runs the one-time setup. The result itself is not used.
            var _ = refreshed.Value;
            manager = DependencyConfig.Resolve<IDataApiManager>();
        }

        internal static SelectRequest Select() { return new SelectRequest { Identity = TestDb.Identity() }; }
        internal static ActionRequest Action() { return new ActionRequest { Identity = TestDb.Identity() }; }

        /// <summary>
        /// Builds read options under package "ellano" and app "platform" with request type 2.
        /// HasIdValue is set only when an id is given.
        /// </summary>
        internal static GetApiOptions Get(string module, string method, Dictionary<string, object> parameters = null, string id = null)
        {
            return new GetApiOptions { PackageName = "ellano", AppName = "platform", ModuleName = module, MethodName = method, Parameters = parameters, IdValue = id, HasIdValue = id != null, RequestTypeId = 2 };
        }

        /// <summary>
        /// Builds write options with request type 3. Any data object is serialized and read back as
        /// ApiData, so anonymous objects arrive as name/value data.
        /// </summary>
        internal static SetApiOptions Set(string module, string method, object data = null, string id = null)
        {
            return new SetApiOptions
            {
                PackageName = "ellano", AppName = "platform", ModuleName = module, MethodName = method, IdValue = id, HasIdValue = id != null, RequestTypeId = 3,
                Data = data == null ? null : JsonSerializer.Deserialize<ApiData>(JsonSerializer.Serialize(data))
            };
        }

        /// <summary>
        /// Saves an API under package "tests" and app "gateway" and returns its new id. EnableLog
        /// is on so that calls write DataApiLog rows, which later assertions count.
        /// </summary>
        private long SaveApi(string uniqueId, int executionTypeId, string idValue, string staticFilter = null, int apiTypeId = 1, string mapping = null, int requestTypeId = 2)
        {
            var saved = manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi
            {
                UniqueId = uniqueId, ApiName = uniqueId, PackageName = "tests", AppName = "gateway", ModuleName = "apis", MethodName = uniqueId,
                RequestTypeId = requestTypeId, ExecutionTypeId = executionTypeId, IdValue = idValue, StaticFilter = staticFilter, ApiTypeId = apiTypeId,
                MappingJson = mapping, EnableLog = true
            });
            return saved.Result.DataApiId;
        }

        internal static JsonElement Json(string result)
        {
            return JsonDocument.Parse(result).RootElement;
        }

        [Fact]
        public void GetRunsMethodApisByNamesParametersAliasesAndId()
        {
            // Clearing the static cache first keeps entries cached by earlier tests from affecting
            // the name lookups below.
            manager.ResetStaticVariable(Action());
            var modes = manager.Get(Select(), Get("themes", "getdisplaymodes"));
            Assert.True(modes.Status == ResponseStatus.Success, modes.Message);
            Assert.Equal(JsonValueKind.Array, Json(modes.Result).ValueKind);
            // An extra parameter named "foo" makes the name lookup fail, because parameter names
            // are part of the match.
            Assert.Equal("DataApi Not Found", manager.Get(Select(), Get("themes", "getdisplaymodes", new Dictionary<string, object> { ["foo"] = 1 })).Message);

            TestDb.Run(TestDb.TenantDb, "insert into EllanoDataSources_DataSources (DataSourceName, DataSourceProviderId) values ('gateway source', 4242)");
            // "providerid" is the alias stored in the mapping of datasources/getbyproviderid, so
            // it resolves to that method and finds the source seeded with provider 4242.
            var byProvider = manager.Get(Select(), Get("datasources", "get", new Dictionary<string, object> { ["providerid"] = 4242 }));
            Assert.Equal("gateway source", Json(byProvider.Result)[0].GetProperty("DataSourceName").GetString());

            var api = manager.GetDataApi(Select(), "ellano_platform_dataapis_getmanagerautocomplete").Result;
            var byId = manager.Get(Select(), Get("dataapis", "get", id: api.DataApiId.ToString()));
            Assert.Equal("ellano_platform_dataapis_getmanagerautocomplete", Json(byId.Result).GetProperty("UniqueId").GetString());
            // A lookup by DataApiId skips name matching. The authtoken parameter may be present or
            // absent, and both calls below return the same result.
            var byDataApiId = manager.Get(Select(), new GetApiOptions { DataApiId = api.DataApiId, Parameters = new Dictionary<string, object> { ["term"] = "ThemeManager", ["authtoken"] = "" } });
            Assert.Equal("ThemeManager", Json(byDataApiId.Result)[0].GetProperty("SelectText").GetString());
            var withoutToken = manager.Get(Select(), new GetApiOptions { DataApiId = api.DataApiId, Parameters = new Dictionary<string, object> { ["term"] = "ThemeManager" } });
            Assert.Equal("ThemeManager", Json(withoutToken.Result)[0].GetProperty("SelectText").GetString());

            // Runs an API with no parameters by id. Only the list of managers from the next call
            // is asserted.
            manager.Get(Select(), new GetApiOptions { DataApiId = manager.GetDataApi(Select(), "ellano_themes_getdisplaymodeslist").Result.DataApiId });
            var managers = manager.Get(Select(), new GetApiOptions { DataApiId = manager.GetDataApi(Select(), "ellano_platform_dataapis_getmanagers").Result.DataApiId });
            Assert.Contains(Json(managers.Result).EnumerateArray(), m => m.GetString().Contains("ThemeManager"));
        }

        [Fact]
        public void GetTakesTheCachedEntryUntilTheStaticVariableIsReset()
        {
            // The API is first saved with execution type 1 and then re-saved pointing at a real
            // method provider, with empty parameter names, so that it can run.
            var id = SaveApi("gateway_cached", 1, null);
            var provider = manager.GetMethodProvider(Select(), "ellano_themes_getdisplaymodeslist").Result;
            var api = manager.GetDataApi(Select(), id).Result;
            manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi
            {
                DataApiId = id, UniqueId = api.UniqueId, ApiName = api.ApiName, PackageName = "tests", AppName = "gateway", ModuleName = "apis", MethodName = "cached",
                RequestTypeId = 2, ExecutionTypeId = 1, MethodProviderId = provider.MethodProviderId, MappingJson = "{}", ApiTypeId = 1,
                ParamName1 = "", ParamName2 = "", ParamName3 = "", ParamName4 = "", ParamName5 = "", ParamName6 = "", ParamName7 = "", ParamName8 = ""
            });
            var options = new GetApiOptions { PackageName = "tests", AppName = "gateway", ModuleName = "apis", MethodName = "cached", RequestTypeId = 2 };
            // The first Get caches the resolved API. After the row is deleted directly in SQL, the
            // second Get still succeeds from the cache.
            Assert.Equal(ResponseStatus.Success, manager.Get(Select(), options).Status);
            TestDb.Run(TestDb.TenantDb, "delete from EllanoDataSources_DataApis where DataApiId = " + id);
            Assert.Equal(ResponseStatus.Success, manager.Get(Select(), options).Status);
            // Only after ResetStaticVariable does the lookup go to the database again and find
            // nothing.
            manager.ResetStaticVariable(Action());
            Assert.Equal("DataApi Not Found", manager.Get(Select(), options).Message);
        }

        [Fact]
        public void GetRunsReportAndIntegrationApis()
        {
            var reportId = TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'gateway_report'");
            var tableReportId = TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'gateway_table_report'");
            var parameters = new Dictionary<string, object> { ["grp"] = 1 };
            // The static filter "Grp = {grp}" is filled from the parameters, so grp 1 selects rows
            // a and c.
            var report = manager.Get(Select(), new GetApiOptions { DataApiId = SaveApi("gateway_report_api", 2, reportId.ToString(), "Grp = {grp}"), Parameters = parameters });
            Assert.Equal(new[] { "a", "c" }, Json(report.Result).EnumerateArray().Select(r => r.GetProperty("Name").GetString()));
            var table = manager.Get(Select(), new GetApiOptions { DataApiId = SaveApi("gateway_table_api", 2, tableReportId.ToString(), "Grp = {grp}"), Parameters = new Dictionary<string, object> { ["grp"] = 2 } });
            Assert.Equal("b", Json(table.Result)[0].GetProperty("Name").GetString());

            // API type 2 runs the same report as an integration with a fixed filter. Its calls are
            // logged under the API name because SaveApi turns logging on.
            var integration = manager.Get(Select(), new GetApiOptions { DataApiId = SaveApi("gateway_integration_api", 2, reportId.ToString(), "Grp = 2", apiTypeId: 2) });
            Assert.Equal("b", Json(integration.Result)[0].GetProperty("Name").GetString());
            Assert.True(TestDb.Scalar("select count(*) from EllanoDataSources_DataApiLog where ApiName = 'gateway_integration_api'") > 0);
        }

        [Fact]
        public void GetRefusesNoIdentityAndReportsMissingApisAndBadParameters()
        {
            // A request without an Identity is refused before any lookup is made.
            Assert.Equal("User Authentication Failed", manager.Get(new SelectRequest(), Get("themes", "getdisplaymodes")).Message);
            Assert.Equal("DataApi Not Found", manager.Get(Select(), Get("themes", "nosuchmethod")).Message);
            // A non-numeric provider id makes the call fail, and the failure is logged with
            // StatusCode 2 under the built-in API's name.
            var bad = manager.Get(Select(), Get("datasources", "get", new Dictionary<string, object> { ["providerid"] = "not a number" }));
            Assert.Equal(ResponseStatus.Error, bad.Status);
            // Execution type 0 runs nothing and gives Error with no message.
            var nothingRun = manager.Get(Select(), new GetApiOptions { DataApiId = SaveApi("gateway_none_api", 0, null) });
            Assert.Equal(ResponseStatus.Error, nothingRun.Status);
            Assert.Null(nothingRun.Message);
            Assert.True(TestDb.Scalar("select count(*) from EllanoDataSources_DataApiLog where StatusCode = 2 and ApiName = 'get datasources by providerid'") > 0);
        }

        [Fact]
        public void SetRunsMethodApisWithARequestObjectPlainValuesAndUploadedFiles()
        {
            // The Set result is the saved display mode as a JSON string. Sending its DisplayModeId
            // in the next call updates the same mode.
            var saved = manager.Set(Action(), Set("themes", "savedisplaymode", new { DisplayModeName = "Gateway Mode", PrimaryColor = "#abc" }));
            Assert.True(saved.Status == ResponseStatus.Success, saved.Message);
            var mode = Json((string)saved.Result);
            Assert.Equal("#abc", mode.GetProperty("PrimaryColor").GetString());

            var changed = manager.Set(Action(), Set("themes", "savedisplaymode", new { DisplayModeId = mode.GetProperty("DisplayModeId").GetInt64(), DisplayModeName = "Gateway Mode 2" }));
            Assert.Equal("Gateway Mode 2", Json((string)changed.Result).GetProperty("DisplayModeName").GetString());
            // The mapping makes the body key "name" fill DisplayModeName. The Set("", "") call
            // below is used only to turn the anonymous object into ApiData.
            var aliased = manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi
            {
                UniqueId = "gateway_aliased", ApiName = "gateway_aliased", PackageName = "tests", AppName = "gateway", ModuleName = "apis", MethodName = "aliased", RequestTypeId = 3, ExecutionTypeId = 1,
                MethodProviderId = manager.GetMethodProvider(Select(), "ellano_platform_forms_savedisplaymode").Result.MethodProviderId, MappingJson = "{\"DisplayModeName\":\"name\"}", ApiTypeId = 1,
                ParamName1 = "", ParamName2 = "", ParamName3 = "", ParamName4 = "", ParamName5 = "", ParamName6 = "", ParamName7 = "", ParamName8 = ""
            }).Result;
            var viaAlias = manager.Set(Action(), new SetApiOptions { DataApiId = aliased.DataApiId, RequestTypeId = 3, Data = Set("", "", new { name = "Aliased Mode" }).Data });
            Assert.Equal("Aliased Mode", Json((string)viaAlias.Result).GetProperty("DisplayModeName").GetString());

            // A queue item with status 4 holds a serialized Set call. Rerunning it by id through
            // executefailedapiqueue changes its status to 3.
            manager.SaveApiQueue(Action(), new ApiQueue { RemotePkId = "plain-values", ApiStatusId = 4, RequestObject = JsonSerializer.Serialize(Set("themes", "savedisplaymode", new { DisplayModeName = "Plain Values" })) });
            var queueId = new DataApiOperationsTests.SqlValue("select ApiQueueId from EllanoIntegrations_ApiQueueItems where RemotePkId = 'plain-values'").Text;
            var plain = Set("dataapis", "executefailedapiqueue");
            // Here the queue id is passed as a plain parameter. The body-values case below passes
            // it in Data instead, and both must succeed.
            plain.Parameters = new Dictionary<string, object> { ["id"] = queueId };
            var rerun = manager.Set(Action(), plain);
            Assert.True(rerun.Status == ResponseStatus.Success, rerun.Message);
            Assert.Equal(3L, TestDb.Scalar("select ApiStatusId from EllanoIntegrations_ApiQueueItems where RemotePkId = 'plain-values'"));
            manager.SaveApiQueue(Action(), new ApiQueue { RemotePkId = "body-values", ApiStatusId = 4, RequestObject = JsonSerializer.Serialize(Set("themes", "savedisplaymode", new { DisplayModeName = "Body Values" })) });
            var bodyQueueId = new DataApiOperationsTests.SqlValue("select ApiQueueId from EllanoIntegrations_ApiQueueItems where RemotePkId = 'body-values'").Text;
            var fromBody = manager.Set(Action(), new SetApiOptions { DataApiId = manager.GetDataApi(Select(), "ellano_platform_dataapis_executefailedapiqueue").Result.DataApiId, RequestTypeId = 3, Data = Set("", "", new { id = bodyQueueId }).Data });
            Assert.True(fromBody.Status == ResponseStatus.Success, fromBody.Message);
            Assert.Equal(3L, TestDb.Scalar("select ApiStatusId from EllanoIntegrations_ApiQueueItems where RemotePkId = 'body-values'"));

            var xml = System.IO.Path.Combine(TestDb.Folder, "upload.xml");
            // The getmanagers API is exported as XML and sent as an uploaded form file to
            // dataapis/import, which must return that API's unique id.
            var export = manager.Export(Select(), manager.GetDataApi(Select(), "ellano_platform_dataapis_getmanagers").Result.DataApiId).Result;
            var files = new Microsoft.AspNetCore.Http.FormFileCollection();
            var bytes = System.Text.Encoding.UTF8.GetBytes(export);
            files.Add(new Microsoft.AspNetCore.Http.FormFile(new System.IO.MemoryStream(bytes), 0, bytes.Length, "file", "dataapi.xml"));
            var options = Set("dataapis", "import");
            options.FormCollection = files;
            var imported = manager.Set(Action(), options);
            Assert.True(imported.Status == ResponseStatus.Success, imported.Message);
            Assert.Equal("ellano_platform_dataapis_getmanagers", Json((string)imported.Result).GetProperty("UniqueId").GetString());
        }

        [Fact]
        public void SetRunsReportGenericDmlSaveDynFormAndIntegrationApis()
        {
            var reportId = TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'gateway_report'");
            // The filter combines "[name]" from Data, written inside quotes, with "{grp}" from
            // Parameters. Name c in group 1 matches one row.
            var report = manager.Set(Action(), new SetApiOptions { DataApiId = SaveApi("gateway_set_report", 2, reportId.ToString(), "Name = '[name]' and Grp = {grp}", requestTypeId: 3),
                RequestTypeId = 3, Data = new ApiData { ["name"] = "c" }, Parameters = new Dictionary<string, object> { ["grp"] = 1 } });
            Assert.Equal("c", Json((string)report.Result)[0].GetProperty("Name").GetString());
            // With name set to null the filter does not narrow the result. At least three rows are
            // expected because other tests may add rows to GatewayRows.
            var unfiltered = manager.Set(Action(), new SetApiOptions { DataApiId = SaveApi("gateway_set_report_all", 2, reportId.ToString(), requestTypeId: 3),
                RequestTypeId = 3, Data = new ApiData { ["name"] = null } });
            Assert.True(Json((string)unfiltered.Result).GetArrayLength() >= 3, unfiltered.Message);

            var formId = TestDb.Scalar("select FormId from EllanoForms_Forms where FormUniqueId = 'gateway_form'");
            // Execution type 4 runs DML on the form's table. The mapping makes Name come from
            // "fullname" and Grp from "group".
            var dml = SaveApi("gateway_dml", 4, formId.ToString(), mapping: "{\"Name\":\"fullname\",\"Grp\":\"group\"}", requestTypeId: 3);
            var inserted = manager.Set(Action(), new SetApiOptions { DataApiId = dml, RequestTypeId = 3, Data = Set("", "", new { fullname = "dml row", group = 7 }).Data });
            Assert.True(inserted.Status == ResponseStatus.Success, inserted.Message);
            Assert.Equal(7L, TestDb.Scalar("select Grp from GatewayRows where Name = 'dml row'"));

            // savedynform takes the form id as IdValue and updates row Id 1. Its log entry carries
            // 1 as RefId.
            var dyn = manager.Set(Action(), Set("forms", "savedynform", new { Id = 1, Name = "renamed" }, formId.ToString()));
            Assert.True(dyn.Status == ResponseStatus.Success, dyn.Message);
            Assert.Equal(1L, TestDb.Scalar("select count(*) from GatewayRows where Id = 1 and Name = 'renamed'"));
            Assert.Equal(1L, TestDb.Scalar("select RefId from EllanoDataSources_DataApiLog where ApiName = 'Save Dyn Form' order by createddate desc limit 1"));
            // Form id "0" is reported as "Form Not Found !".
            Assert.Equal("Form Not Found !", manager.Set(Action(), Set("forms", "savedynform", new { Id = 1 }, "0")).Message);

            var integration = manager.Set(Action(), new SetApiOptions { DataApiId = SaveApi("gateway_set_integration", 2, reportId.ToString(), "Grp = 2", apiTypeId: 2, requestTypeId: 3), RequestTypeId = 3 });
            Assert.Equal("b", Json((string)integration.Result)[0].GetProperty("Name").GetString());
        }

        [Fact]
        public void SetLooksUpTheSourceAndReportsErrors()
        {
            var options = Set("themes", "getdisplaymodes");
            Assert.Equal("User Authentication Failed", manager.Set(new ActionRequest(), options).Message);
            // An unknown SourceName is rejected with "Source not found".
            options.SourceName = "nowhere";
            Assert.Equal("Source not found", manager.Set(Action(), options).Message);
            var withSource = Set("themes", "savedisplaymode", new { DisplayModeName = "From ERP" });
            withSource.SourceName = "erp";
            var request = Action();
            // A known source name is resolved and its id is written into the request's Identity,
            // which is then compared with the source row.
            Assert.Equal(ResponseStatus.Success, manager.Set(request, withSource).Status);
            Assert.Equal(TestDb.Scalar("select SourceId from EllanoIntegrations_Sources where SourceName = 'erp'"), request.Identity.SourceId);
            Assert.Equal("DataApi Not Found", manager.Set(Action(), Set("themes", "nosuchmethod")).Message);
            // Deleting a display mode that does not exist gives Error, and the failure is logged
            // with StatusCode 2.
            var failing = manager.Set(Action(), Set("themes", "deletedisplaymode", new { DisplayModeId = 987654 }));
            Assert.Equal(ResponseStatus.Error, failing.Status);
            Assert.True(TestDb.Scalar("select count(*) from EllanoDataSources_DataApiLog where StatusCode = 2 and ApiName = 'delete display mode'") > 0);
        }
    }
}
