/*
 * Tests the data API manager's queue, logging, export and import, and row deletion against the
 * tenant database. Each fact uses IDataApiManager from the dependency container and builds
 * requests with the GatewayTests helpers Action, Select and Set. It checks outcomes both through
 * the manager and with raw SQL through TestDb. The facts share that database, so the queue test
 * empties the queue tables before counting, while the others depend on distinct unique names.
 */
namespace Ellano.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using Ellano.Dependency;
    using Ellano.Platform.Data;
    using Ellano.Platform.DataSources.Enums;
    using Ellano.Platform.DataSources.Managers;
    using Ellano.Platform.DataSources.Requests;
    using Xunit;
    using static GatewayTests;

    public class DataApiOperationsTests
    {
        private readonly IDataApiManager manager;

        /// <summary>
        /// The GatewayTests instance is discarded at once, so only its constructor's work counts,
        /// and that runs before the manager is resolved.
        /// </summary>
        public DataApiOperationsTests()
        {
            new GatewayTests();
            manager = DependencyConfig.Resolve<IDataApiManager>();
        }

        /// <summary>
        /// Builds a queue row waiting to run, with the options serialized to JSON as its request;
        /// every row gets RemotePkId r1 unless the caller changes it, as the stuck row does below.
        /// </summary>
        private ApiQueue Queued(object options)
        {
            return new ApiQueue { RequestObject = JsonSerializer.Serialize(options), ApiStatusId = (int)ApiStatus.InQueue, MethodName = "queued", RemotePkId = "r1" };
        }

        [Fact]
        public void QueueRunsItemsThroughSetAndMarksThem()
        {
            // DeleteApiQueue alone leaves the failed item behind, as the counts after it show, so
            // the raw delete empties the table and the counts of 2 below start from zero.
            manager.DeleteApiQueue(Action());
            TestDb.Run(TestDb.TenantDb, "delete from EllanoIntegrations_ApiQueueItems");
            // Queued as user 9 so the createdby check can show that an item runs as the user who
            // queued it, not as the one running the queue.
            var otherUser = Action();
            otherUser.Identity.UserId = 9;
            Assert.Equal(ResponseStatus.Success, manager.SaveApiQueue(otherUser, Queued(Set("themes", "savedisplaymode", new { DisplayModeName = "Queued Mode" }))).Status);
            // The method does not exist, so this item should fail.
            manager.SaveApiQueue(Action(), Queued(Set("themes", "nosuchmethod")));
            Assert.Equal(2, manager.GetApiQueueItems(Select()).Result.Count);
            Assert.Equal(2, manager.GetApiQueueCountByStatus(Select(), (int)ApiStatus.InQueue).TotalRecords);

            Assert.Equal(ResponseStatus.Success, manager.ExecuteApiQueue(Action()).Status);
            // The listing is empty while the total count is still 2, so GetApiQueueItems is
            // expected to return only waiting items while finished rows stay in the table.
            Assert.Empty(manager.GetApiQueueItems(Select()).Result);
            Assert.Equal(1, manager.GetApiQueueCountByStatus(Select(), (int)ApiStatus.Completed).TotalRecords);
            Assert.Equal(1, manager.GetApiQueueCountByStatus(Select(), (int)ApiStatus.Failed).TotalRecords);
            Assert.Equal(2, manager.GetApiQueueCount(Select()).TotalRecords);
            Assert.Equal(9L, TestDb.Scalar("select createdby from EllanoThemes_Displaymodes where DisplayModeName = 'Queued Mode'"));

            // failedId is null unless exactly one row has ApiStatusId 4; rerunning that item still
            // finds no such method, so it reports Failed again.
            var failedId = TestDb.Scalar("select count(*) from EllanoIntegrations_ApiQueueItems where ApiStatusId = 4") == 1
                ? new SqlValue("select ApiQueueId from EllanoIntegrations_ApiQueueItems where ApiStatusId = 4").Text : null;
            Assert.Equal("Failed", manager.ExecuteFailedApiQueue(Action(), failedId).Message);
            Assert.Equal("Api Queue Not Found", manager.ExecuteFailedApiQueue(Action(), "no-such-queue").Message);

            // Only the completed item goes: the completed count falls to 0 and the failed item is
            // the one left.
            Assert.Equal(ResponseStatus.Success, manager.DeleteApiQueue(Action()).Status);
            Assert.Equal(0, manager.GetApiQueueCountByStatus(Select(), (int)ApiStatus.Completed).TotalRecords);
            Assert.Equal(1, manager.GetApiQueueCount(Select()).TotalRecords);

            manager.SaveApiQueue(Action(), Queued(Set("themes", "savedisplaymode", new { DisplayModeName = "Async Mode" })));
            // The run that Set starts may end after Set returns, so the test polls up to 100 times
            // at 50 ms, about 5 seconds, for the row to appear.
            Assert.Equal(ResponseStatus.Success, manager.Set(Action(), Set("dataapis", "reintiateapiqueue")).Status);
            for (int i = 0; i < 100 && TestDb.Scalar("select count(*) from EllanoThemes_Displaymodes where DisplayModeName = 'Async Mode'") == 0; i++)
                System.Threading.Thread.Sleep(50);
            Assert.Equal(1L, TestDb.Scalar("select count(*) from EllanoThemes_Displaymodes where DisplayModeName = 'Async Mode'"));

            var stuck = Queued(Set("themes", "savedisplaymode", new { DisplayModeName = "Stuck Mode" }));
            stuck.RemotePkId = "stuck";
            manager.SaveApiQueue(Action(), stuck);
            // The trigger aborts every update of the stuck row, so its new status cannot be
            // written; ExecuteApiQueue is still expected to report Success.
            TestDb.Run(TestDb.TenantDb, "create trigger LockedQueue before update on EllanoIntegrations_ApiQueueItems when NEW.RemotePkId = 'stuck' begin select raise(abort, 'locked'); end");
            Assert.Equal(ResponseStatus.Success, manager.ExecuteApiQueue(Action()).Status);
            // Removing the trigger and the row keeps the lock out of later runs.
            TestDb.Run(TestDb.TenantDb, "drop trigger LockedQueue; delete from EllanoIntegrations_ApiQueueItems where RemotePkId = 'stuck'");
        }

        [Fact]
        public void LogsAreSavedFoundAgainUpdatedReadAndRerun()
        {
            var api = manager.GetDataApi(Select(), "ellano_platform_forms_savedisplaymode").Result;
            var log = new DataApiLog { DataApiId = api.DataApiId, ApiName = "logged", RequestTypeId = 3, ApiTypeId = 2, RemotePkId = "remote-9", RefId = 9191,
                RequestObject = "{\"DisplayModeName\":\"Rerun Mode\"}", StatusCode = 2, ExceptionMessage = "first failure" };
            var saved = manager.SaveDataApiLog(Action(), log);
            Assert.Equal(ResponseStatus.Success, saved.Status);
            var logId = (string)saved.Result;

            // Same RemotePkId, ApiTypeId 2 and RefId: the save is expected to return the existing
            // log's id instead of making a new log.
            var again = manager.SaveDataApiLog(Action(), new DataApiLog { RemotePkId = "remote-9", ApiTypeId = 2, RefId = 9191, StatusCode = 0, ResponseObject = "ok" });
            Assert.Equal(logId, again.Result);
            // With ApiTypeId 1 the match is by PkId, so a second save with PkId 55 returns the
            // first save's id.
            var byPk = manager.SaveDataApiLog(Action(), new DataApiLog { PkId = 55, ApiTypeId = 1, RequestTypeId = 3, DataApiId = api.DataApiId, RefId = 9191 });
            Assert.Equal(byPk.Result, manager.SaveDataApiLog(Action(), new DataApiLog { PkId = 55, ApiTypeId = 1, StatusCode = 2, RefId = 9191 }).Result);

            Assert.Equal(ResponseStatus.Success, manager.UpdateDataApiLog(Action(), new DataApiLog { DataApiLogId = logId, RequestObject = log.RequestObject, StatusCode = 2, ExceptionMessage = "updated" }).Status);
            Assert.Equal(ResponseStatus.Error, manager.UpdateDataApiLog(Action(), new DataApiLog()).Status);
            var read = manager.GetDataApiLog(Select(), logId).Result;
            Assert.Equal("updated", read.ExceptionMessage);
            // The Replace calls let a stored status of Failed, Failure or Error pass.
            Assert.Equal("Error", read.Status.Replace("Failed", "Error").Replace("Failure", "Error"));

            Assert.Equal(ResponseStatus.Success, manager.SaveApiLogItem(Action(), new DataApiLog { DataApiLogId = logId, RefId = 9191, RemotePkId = "item" }).Status);
            // Two items come back out of a total of 5, which equals the four SaveDataApiLog calls
            // and the one SaveApiLogItem call above with RefId 9191, so a save that reuses a log
            // is expected to add an item too.
            var items = JsonDocument.Parse(manager.GetApiLogItems(Select(), 9191, 1, 2).Result).RootElement;
            Assert.Equal(2, items.GetArrayLength());
            Assert.Equal(5, manager.GetApiLogItems(Select(), 9191, 1, 2).TotalRecords);
            var itemId = items[0].GetProperty("ApiLogItemId").GetString();
            Assert.Equal(9191, manager.GetApiLogItem(Select(), itemId).Result.RefId);
            // At least two, as other facts may also have saved logs.
            Assert.True(manager.GetDataApiLogCount(Select()).TotalRecords >= 2);
            // Saves with neither RemotePkId nor PkId match nothing, so each makes its own log with
            // its own UniqueId; no two log items may share one either.
            manager.SaveDataApiLog(Action(), new DataApiLog { ApiName = "twin", ApiTypeId = 1 });
            manager.SaveDataApiLog(Action(), new DataApiLog { ApiName = "twin", ApiTypeId = 1 });
            Assert.Equal(2L, TestDb.Scalar("select count(distinct UniqueId) from EllanoDataSources_DataApiLog where ApiName = 'twin'"));
            Assert.Equal(0L, TestDb.Scalar("select count(*) from (select UniqueId from EllanoDataSources_ApiLogItems group by UniqueId having count(*) > 1)"));

            // The rerun replays the stored RequestObject, left unchanged by the update, through
            // the savedisplaymode API; its JSON result names the new Rerun Mode row by
            // DisplayModeId.
            var rerun = manager.ExecuteFailedApi(Action(), logId);
            Assert.True(rerun.Status == ResponseStatus.Success, rerun.Message);
            var rerunId = JsonDocument.Parse((string)rerun.Result).RootElement.GetProperty("DisplayModeId").GetInt64();
            Assert.Equal(1L, TestDb.Scalar("select count(*) from EllanoThemes_Displaymodes where DisplayModeName = 'Rerun Mode' and DisplayModeId = " + rerunId));
            // A logged deletedisplaymode request for that row, whose rerun should delete it.
            var delete = manager.SaveDataApiLog(Action(), new DataApiLog { DataApiId = manager.GetDataApi(Select(), "ellano_platform_forms_deletedisplaymode").Result.DataApiId,
                ApiName = "logged delete", RequestTypeId = 3, ApiTypeId = 2, RemotePkId = "remote-10", RequestObject = "{\"DisplayModeId\":" + rerunId + "}", StatusCode = 2 });
            Assert.Equal(ResponseStatus.Success, manager.ExecuteFailedApi(Action(), (string)delete.Result).Status);
            Assert.Equal(0L, TestDb.Scalar("select count(*) from EllanoThemes_Displaymodes where DisplayModeId = " + rerunId));
            Assert.Equal("Api Not Found", manager.ExecuteFailedApi(Action(), "no-such-log").Message);
            // RequestTypeId 2, where the reruns above used 3, makes the rerun fail.
            var selectLog = manager.SaveDataApiLog(Action(), new DataApiLog { DataApiId = api.DataApiId, ApiName = "logged select", RequestTypeId = 2, ApiTypeId = 2, RemotePkId = "remote-11", RequestObject = "{}", StatusCode = 2 });
            Assert.Equal(ResponseStatus.Error, manager.ExecuteFailedApi(Action(), (string)selectLog.Result).Status);
        }

        [Fact]
        public void DataApisExportAndImportAsXml()
        {
            TestDb.Run(TestDb.TenantDb, "insert into EllanoApps_InstalledApps (UniqueId, AppName) values ('export_app', 'Export App');"
                + "insert into EllanoAnalytics_Reports (ReportName, UniqueId, ReportQuery) values ('Export Report', 'export_report', 'select 1 as one');"
                + "insert into EllanoForms_Forms (FormName, FormUniqueId, TableName, PrimaryKeyColumn) values ('Export Form', 'export_form', 'ExportRows', 'Id')");
            var appId = TestDb.Scalar("select InstalledAppId from EllanoApps_InstalledApps where UniqueId = 'export_app'");
            var reportId = TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'export_report'");
            var formId = TestDb.Scalar("select FormId from EllanoForms_Forms where FormUniqueId = 'export_form'");
            // A method-backed data API, so its XML carries the method provider's unique key.
            var method = manager.GetDataApi(Select(), "ellano_platform_dataapis_getmanagers").Result;

            var xml = manager.Export(Select(), method.DataApiId).Result;
            Assert.Contains("<MethodProviderUniqueId><Key>ellano_platform_dataapis_getmanagers</Key>", xml);
            var exported = manager.ExportDataApi(Select(), method.DataApiId);
            exported.DataApiUniqueId = new Ellano.Platform.Keys.UniqueKey("imported_method");
            exported.InstalledAppUniqueId = "export_app";
            // The import maps InstalledAppUniqueId back to the export_app row's id and keeps the
            // method provider. With false the renamed UniqueId stands as given; with true, below,
            // it gains the suffix _duplicate.
            var imported = manager.Import(Action(), false, exported).Result;
            Assert.Equal(method.MethodProviderId, imported.MethodProviderId);
            Assert.Equal(appId, imported.InstalledAppId);

            var report = manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi { UniqueId = "export_report_api", ApiName = "r", ExecutionTypeId = 2, IdValue = reportId.ToString(), RequestTypeId = 2, ApiTypeId = 1 }).Result;
            var reportExport = manager.ExportDataApi(Select(), report.DataApiId);
            Assert.Equal("export_report", reportExport.Report.UniqueId);
            // With the report deleted, the import must recreate it from the export and point
            // IdValue at the new report's id.
            TestDb.Run(TestDb.TenantDb, "delete from EllanoAnalytics_Reports where UniqueId = 'export_report'");
            var reportImported = manager.Import(Action(), true, reportExport).Result;
            Assert.Equal("export_report_api_duplicate", reportImported.UniqueId);
            Assert.Equal(report.DataApiId, manager.GetDataApi(Select(), "export_report_api").Result.DataApiId);
            Assert.NotEqual(report.DataApiId, reportImported.DataApiId);
            Assert.Equal(TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'export_report'").ToString(), reportImported.IdValue);

            // ExecutionTypeId 3 ties the data API to a form through IdValue, as 2 ties the one
            // above to a report.
            var form = manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi { UniqueId = "export_form_api", ApiName = "f", ExecutionTypeId = 3, IdValue = formId.ToString(), RequestTypeId = 3, ApiTypeId = 1 }).Result;
            var formExport = manager.ExportDataApi(Select(), form.DataApiId);
            // The key and the exported form both get the new unique id, so the import makes a form
            // row export_form_copy and IdValue is its id.
            formExport.FormUniqueId = new Ellano.Platform.Keys.UniqueKey("export_form_copy");
            formExport.Form.FormUniqueId = "export_form_copy";
            var formImported = manager.Import(Action(), false, formExport).Result;
            Assert.Equal(TestDb.Scalar("select FormId from EllanoForms_Forms where FormUniqueId = 'export_form_copy'").ToString(), formImported.IdValue);

            var plain = manager.ExportDataApi(Select(), manager.SaveDataApi(Action(), new Ellano.Platform.DataSources.Requests.DataApi { UniqueId = "export_plain", ApiName = "p", RequestTypeId = 2, ApiTypeId = 1 }).Result.DataApiId);
            plain.DataApiUniqueId = new Ellano.Platform.Keys.UniqueKey("imported_plain");
            Assert.Equal("imported_plain", manager.Import(Action(), false, plain).Result.UniqueId);

            var file = Path.Combine(TestDb.Folder, "export.xml");
            File.WriteAllText(file, manager.Export(Select(), reportImported.DataApiId).Result);
            // Importing the written export is expected to resolve to the data API already
            // imported, not to make another.
            Assert.Equal(reportImported.DataApiId, ((Ellano.Platform.DataSources.Infos.DataApi)manager.Import(Action(), new FileInfo(file)).Result).DataApiId);
        }

        /// <summary>
        /// Deletes rows by a key column named with a data type name; the names differ in case and
        /// the ids come as numbers or text.
        /// </summary>
        [Fact]
        public void DeletesRowsOfAnyTable()
        {
            TestDb.Run(TestDb.TenantDb, "create table MaintenanceRows (Id bigint identity(1,1) primary key, Code nvarchar(20), Small int);"
                + "insert into MaintenanceRows (Code, Small) values ('x', 1), ('y', 2), ('z', 3)");
            Assert.Equal(ResponseStatus.Success, manager.Delete(Action(), new DeleteApiOptions { TableName = "MaintenanceRows", PkColumn = "Id", DataType = "Int64", Id = 1 }).Status);
            // Small is typed int32 but given the text 2, so the id is expected to be converted.
            Assert.Equal(ResponseStatus.Success, manager.Delete(Action(), new DeleteApiOptions { TableName = "MaintenanceRows", PkColumn = "Small", DataType = "int32", Id = "2" }).Status);
            Assert.Equal(ResponseStatus.Success, manager.Delete(Action(), new DeleteApiOptions { TableName = "MaintenanceRows", PkColumn = "Code", DataType = "string", Id = "z" }).Status);
            Assert.Equal(0L, TestDb.Scalar("select count(*) from MaintenanceRows"));
            // An unknown table, and an id that cannot become Int64, each give an Error status.
            Assert.Equal(ResponseStatus.Error, manager.Delete(Action(), new DeleteApiOptions { TableName = "NoSuchTable", PkColumn = "Id", DataType = "Int64", Id = 1 }).Status);
            Assert.Equal(ResponseStatus.Error, manager.Delete(Action(), new DeleteApiOptions { TableName = "MaintenanceRows", PkColumn = "Id", DataType = "Int64", Id = "x" }).Status);
        }

        /// <summary>
        /// Reads one text value from the tenant database on its own connection.
        /// </summary>
        internal class SqlValue
        {
            public SqlValue(string sql)
            {
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(TestDb.TenantDb))
                {
                    connection.Open();
                    // ExecuteScalar gives the first column of the first row, or null when there
                    // are no rows; the cast needs a text value.
                    Text = (string)new Microsoft.Data.SqlClient.SqlCommand(sql, connection).ExecuteScalar();
                }
            }

            public string Text { get; private set; }
        }
    }
}
