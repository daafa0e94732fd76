/*
 * Tests for IDataListManager. They cover refreshing the built-in data lists and the SQL data
 * source provider, saving data sources and settings, building SQL from a doc-type query model, and
 * saving builder, flat-table and report lists. They also cover exporting, importing and
 * autocomplete of lists. The request helpers and the Get/Set/Json gateway helpers come from
 * GatewayTests through a static using. Several checks go through the IDataApiManager gateway and
 * rely on rows that GatewayTests seeds once per process. DocTypes creates and refills the
 * Customers and Orders tables and registers their doc types, which the builder and flat-table
 * tests read.
 */
namespace Ellano.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using Ellano.Dependency;
    using Ellano.Platform.Data;
    using Ellano.Platform.DataSources.Infos;
    using Ellano.Platform.DataSources.Managers;
    using Xunit;
    using static GatewayTests;
    using Requests = Ellano.Platform.DataSources.Requests;

    public class DataListManagerTests
    {
        private readonly IDataListManager manager = DependencyConfig.Resolve<IDataListManager>();
        /// <summary>
        /// This field is the data API manager, used to reach list and provider methods through the
        /// generic Get/Set gateway.
        /// </summary>
        private readonly IDataApiManager gateway;

        public DataListManagerTests()
        {
            // Creating a GatewayTests instance forces its one-time static setup, which refreshes
            // the APIs and seeds rows, before the gateway is resolved and used. The instance
            // itself is discarded.
            new GatewayTests();
            gateway = DependencyConfig.Resolve<IDataApiManager>();
        }

        [Fact]
        public void RefreshRecordsTheDataListProvidersAndUpdatesThemOnASecondRun()
        {
            // The five keys are the unique ids of the built-in lists that the refresh must create.
            Assert.Equal(ResponseStatus.Success, manager.RefreshDataLists(Action()).Status);
            var keys = new[] { "ellano_platform_datalists_dataapi", "ellano_platform_datalists_dataapilog", "ellano_platform_datalists_apiqueue",
                "ellano_platform_datalists_apilogitems", "ellano_platform_datalists_datalist" };
            var first = keys.Select(k => manager.GetDataList(Select(), k).Result).ToList();
            Assert.All(first, l => Assert.NotNull(l));
            Assert.Equal("Data Api", first[0].DataListName);
            // Index 1 is the data API log list and index 3 is the API log items list. Their data
            // source and query type must match these values.
            Assert.Equal(2, first[1].DataSourceId);
            Assert.Equal(3, first[3].QueryTypeId);
            // The name is corrupted directly in the table so the next refresh can be seen
            // restoring it.
            TestDb.Run(TestDb.TenantDb, "update EllanoDataSources_DataLists set DataListName = 'stale' where UniqueId = 'ellano_platform_datalists_dataapi'");
            manager.RefreshDataLists(Action());
            var second = keys.Select(k => manager.GetDataList(Select(), k).Result).ToList();
            // The second refresh keeps the same DataListIds and restores the name, so it updates
            // the lists in place.
            Assert.Equal(first.Select(l => l.DataListId), second.Select(l => l.DataListId));
            Assert.Equal("Data Api", second[0].DataListName);
            // Exactly five rows carry these keys, so two refreshes never duplicate a list.
            Assert.Equal(5, manager.GetDataLists(Select()).Result.Count(l => keys.Contains(l.UniqueId)));
        }

        [Fact]
        public void SqlDataSourceProviderIsRefreshedWithItsSettingOptions()
        {
            // The provider refresh is reached only through the gateway by module and method name.
            // Calling it twice still leaves exactly three query-type options.
            var refreshed = gateway.Set(Action(), Set("datasourceproviders", "refreshdatasourceprovider"));
            Assert.True(refreshed.Status == ResponseStatus.Success, refreshed.Message);
            gateway.Set(Action(), Set("datasourceproviders", "refreshdatasourceprovider"));
            Assert.Equal(3L, TestDb.Scalar("select count(*) from EllanoNavigation_SourceSettingOptions where UniqueId = 'ellano_platform_datasourceproviders_sql_querytype'"));
            var provider = manager.GetDataSourceProvider(Select(), "ellano_platform_datasourceproviders_sql").Result;
            Assert.Equal("Sql", provider.DataSourceProviderName);
            // The Set result is the saved provider serialized as a JSON string, and it must carry
            // the same id that the direct read returns.
            Assert.Equal(provider.DataSourceProviderId, Json((string)refreshed.Result).GetProperty("DataSourceProviderId").GetInt64());
            Assert.Equal("Sql", Json(gateway.Get(Select(), Get("datasources", "providers", id: provider.DataSourceProviderId.ToString())).Result).GetProperty("ProviderType").GetString());
            Assert.Contains(Json(gateway.Get(Select(), Get("datasources", "providers")).Result).EnumerateArray(), p => p.GetProperty("DataSourceProviderId").GetInt64() == provider.DataSourceProviderId);
            // The providers method also accepts a uniqueId parameter in place of an id.
            var byUniqueId = gateway.Get(Select(), Get("datasources", "providers", new Dictionary<string, object> { ["uniqueId"] = "ellano_platform_datasourceproviders_sql" }));
            Assert.Equal(provider.DataSourceProviderId, Json(byUniqueId.Result).GetProperty("DataSourceProviderId").GetInt64());
            var option = manager.GetSourceSettingOptions(Select(), "ellano_platform_datasourceproviders_sql_querytype", provider.DataSourceProviderId).Result;
            Assert.Equal("Query Type", option.SettingName);
            // Setting options are scoped to a provider, so the same option key under another
            // provider id returns null.
            Assert.Null(manager.GetSourceSettingOptions(Select(), "ellano_platform_datasourceproviders_sql_querytype", provider.DataSourceProviderId + 1000).Result);
        }

        [Fact]
        public void DataSourcesAndSettingsAreSavedAndRead()
        {
            Assert.Equal(ResponseStatus.Success, manager.SaveDataSource(Action(), new Requests.DataSource { DataSourceName = "Warehouse", DataSourceProviderId = 31, UserId = "u" }).Status);
            // The saved source is read back under the key "EllanoDataSources_" followed by its
            // name.
            var source = manager.GetDataSource(Select(), "EllanoDataSources_Warehouse").Result;
            Assert.Equal(31, source.DataSourceProviderId);
            // Passing the existing DataSourceId updates that source, which the gateway's
            // datasources/get by id then shows.
            manager.SaveDataSource(Action(), new Requests.DataSource { DataSourceId = source.DataSourceId, DataSourceName = "Warehouse 2", DataSourceProviderId = 31 });
            Assert.Equal("Warehouse 2", Json(gateway.Get(Select(), Get("datasources", "get", id: source.DataSourceId.ToString())).Result).GetProperty("DataSourceName").GetString());
            // Provider 31 now has exactly this one source.
            Assert.Equal(new[] { source.DataSourceId }, manager.GetDataSourcesByProviderId(Select(), 31).Result.Select(s => s.DataSourceId));

            Assert.Equal(ResponseStatus.Success, manager.SaveDataSourceSetting(Action(), new Requests.DataSourceSetting { SettingName = "Page Size", SettingValue = 25, DataSourceProviderId = 31 }).Status);
            // The numeric setting value comes back from the database as a long, 25.
            Assert.Equal(25L, TestDb.Scalar("select SettingValue from ellanodatasources_settings where DataSourceProviderId = 31 and SettingName = 'Page Size'"));
        }

        /// <summary>
        /// Creates the two tables if they are missing, empties them, inserts customers 1 (Ann) and
        /// 2 (Bob) and orders (1,10), (2,20) and (1,30), then registers a Customer and an Order doc
        /// type with their properties. Each call adds another pair of doc-type rows for the same
        /// tables, so max(DocTypeId) picks the pair just inserted. The returned tuple holds the two
        /// doc-type ids and the four property ids that the queries join and filter on.
        /// </summary>
        private static (long customers, long orders, long customerId, long customerName, long orderCustomer, long orderTotal) DocTypes()
        {
            TestDb.Run(TestDb.TenantDb, "create table if not exists Customers (Id bigint identity(1,1) primary key, Name nvarchar(50));"
                + "create table if not exists Orders (Id bigint identity(1,1) primary key, CustomerId bigint, Total int);"
                + "delete from Customers; delete from Orders;"
                + "insert into Customers (Id, Name) values (1, 'Ann'), (2, 'Bob'); insert into Orders (CustomerId, Total) values (1, 10), (2, 20), (1, 30);"
                + "insert into EllanoForms_DocTypes (DocTypeName, TableName) values ('Customer', 'Customers'), ('Order', 'Orders')");
            var customers = TestDb.Scalar("select max(DocTypeId) from EllanoForms_DocTypes where TableName = 'Customers'");
            var orders = TestDb.Scalar("select max(DocTypeId) from EllanoForms_DocTypes where TableName = 'Orders'");
            TestDb.Run(TestDb.TenantDb, "insert into EllanoForms_DocProperties (DocTypeId, DocPropertyName) values (" + customers + ", 'Id'), (" + customers + ", 'Name'), ("
                + orders + ", 'CustomerId'), (" + orders + ", 'Total')");
            System.Func<long, string, long> property = (type, name) => TestDb.Scalar("select DocPropertyId from EllanoForms_DocProperties where DocTypeId = " + type + " and DocPropertyName = '" + name + "'");
            return (customers, orders, property(customers, "Id"), property(customers, "Name"), property(orders, "CustomerId"), property(orders, "Total"));
        }

        [Fact]
        public void BuilderListIsSavedRebuiltAndRun()
        {
            var d = DocTypes();
            // A factory is used so that each call returns a new Query, and changing one copy (as
            // the Ann case does) cannot affect the others.
            System.Func<Requests.Query> query = () => new Requests.Query
            {
                DocTables = { new DataListTable { DocTypeId = d.customers, DocTypeTableName = "Customers" }, new DataListTable { DocTypeId = d.orders, DocTypeTableName = "Orders" } },
                DocProperties = { new DataListColumn { DocPropertyId = d.customerName, DocTypeTableName = "Customers", DocPropertyName = "Name" },
                    new DataListColumn { DocPropertyId = d.orderTotal, DocTypeTableName = "Orders", DocPropertyName = "Total" } },
                DataListJoins = { new DataListJoin { LeftDocPropertyId = d.customerId, RightDocPropertyId = d.orderCustomer, JoinTypeId = 1,
                    LeftDocTableName = "Customers", LeftDocPropertyName = "Id", RightDocTableName = "Orders", RightDocPropertyName = "CustomerId" } },
                ConditionGroups = { new DataListConditionGroup { GroupId = 1, LogicalOperatorType = "and", Conditions = new List<DataListCondition>
                    { new DataListCondition { DocPropertyId = d.customerId, ConditionType = "and", RelationalOperatorType = "equal", ConditionValue = "1" } } } }
            };
            var built = manager.BuildQuery(Action(), query()).Result;
            // Columns are joined with commas, the join is written after two spaces, and even the
            // numeric condition value is quoted.
            Assert.Equal("select Customers.Name,Orders.Total from Customers  Inner join Orders on Customers.Id = Orders.CustomerId where Customers.Id = '1'", built.QueryString);
            var byName = query();
            // Swapping the condition to Name = 'Ann' also runs the query. QueryData holds rows as
            // string arrays, and Ann has the totals 10 and 30.
            byName.ConditionGroups[0].Conditions[0] = new DataListCondition { DocPropertyId = d.customerName, ConditionType = "and", RelationalOperatorType = "equal", ConditionValue = "Ann" };
            dynamic named = manager.BuildQuery(Action(), byName).Result.QueryData;
            // Rows are sorted before comparing because the query has no order by clause.
            Assert.Equal(new[] { "Ann|10", "Ann|30" }, ((List<string[]>)named.rows).Select(r => string.Join("|", r)).OrderBy(r => r));

            // The unique id becomes "ellano_" plus the name with its space kept, and the contact
            // columns "a,b" are stored as "a|b".
            var saved = manager.SaveDataList(Action(), new Requests.DataList { DataListName = "Customer Orders", DataListTypeId = 2, QueryTypeId = 1, QueryString = built.QueryString, QueryRequest = query(), ContactColumns = "a,b" });
            Assert.Equal("ellano_Customer Orders", saved.Result.UniqueId);
            Assert.Equal("a|b", saved.Result.ContactColumns);
            var rebuilt = gateway.Get(Select(), Get("datasources", "getdatalist", new Dictionary<string, object> { ["datalistid"] = saved.Result.DataListId }));
            // Reading the list back through the gateway gives the same query string that
            // BuildQuery produced.
            Assert.Equal(built.QueryString, Json(rebuilt.Result).GetProperty("QueryString").GetString());

            // GetData runs the raw SQL and returns the column names and the rows as string arrays.
            dynamic data = manager.GetData(Select(), built.QueryString).Result;
            Assert.Equal(new List<string> { "Name", "Total" }, data.columns);
            Assert.Equal(new[] { "Ann|10", "Ann|30" }, ((List<string[]>)data.rows).Select(r => string.Join("|", r)).OrderBy(r => r));
            // Invalid SQL and an empty query model both give Error rather than throwing.
            Assert.Equal(ResponseStatus.Error, manager.GetData(Select(), "select nothing from nowhere").Status);
            Assert.Equal(ResponseStatus.Error, manager.BuildQuery(Action(), new Requests.Query()).Status);

            // This trigger makes every insert into the list-tables table abort, so the save fails
            // partway. The assertion below that no list row remains shows the list and its tables
            // are saved all or nothing.
            TestDb.Run(TestDb.TenantDb, "create trigger FailingTables before insert on EllanoDataSources_DataListTables begin select raise(abort, 'disk full'); end");
            var failed = manager.SaveDataList(Action(), new Requests.DataList { DataListName = "Without Tables", DataListTypeId = 2, QueryTypeId = 1, QueryString = built.QueryString, QueryRequest = query() });
            TestDb.Run(TestDb.TenantDb, "drop trigger FailingTables");
            Assert.Equal(ResponseStatus.Error, failed.Status);
            Assert.Equal(0L, TestDb.Scalar("select count(*) from EllanoDataSources_DataLists where DataListName = 'Without Tables'"));
        }

        [Fact]
        public void FlatTableAndReportListsAreMade()
        {
            DocTypes();
            // A flat-table list creates the table FlatOrders and fills it from the query, so it
            // gets one row for each of the three orders.
            var flat = manager.SaveDataList(Action(), new Requests.DataList { DataListName = "FlatOrders", IsFlatTable = true, FlatTableName = "FlatOrders", QueryTypeId = 2, QueryString = "select CustomerId, Total from Orders" });
            Assert.True(flat.Result.IsFlatTable);
            Assert.Equal(3L, TestDb.Scalar("select count(*) from FlatOrders"));

            // List type 4 also creates a report row that holds the list's DataListId.
            var report = manager.SaveDataList(Action(), new Requests.DataList { DataListName = "Order Report", DataListTypeId = 4, QueryTypeId = 2, QueryString = "select Total from Orders" });
            Assert.Equal(report.Result.DataListId, TestDb.Scalar("select DataListId from EllanoAnalytics_Reports where ReportName = 'Order Report'"));
            // Saving again with the same DataListId updates that report's query, and the count
            // below confirms no second report row is added.
            manager.SaveDataList(Action(), new Requests.DataList { DataListId = report.Result.DataListId, DataListName = "Order Report", DataListTypeId = 4, QueryTypeId = 2, QueryString = "select Total, CustomerId from Orders" });
            // SqlText is used here because ReportQuery is text, while TestDb.Scalar is compared
            // against longs everywhere.
            Assert.Equal("select Total, CustomerId from Orders", new SqlText("select ReportQuery from EllanoAnalytics_Reports where ReportName = 'Order Report'").Value);
            Assert.Equal(1L, TestDb.Scalar("select count(*) from EllanoAnalytics_Reports where ReportName = 'Order Report'"));
        }

        [Fact]
        public void ListsAreReadExportedImportedAndOffered()
        {
            var saved = manager.SaveDataList(Action(), new Requests.DataList { DataListName = "Exported List", DataListTypeId = 1, QueryTypeId = 2, QueryString = "select 1 as one", TenureValue = 3 }).Result;
            Assert.Equal("Exported List", manager.GetDataList(Select(), saved.DataListId).Result.DataListName);
            // ExportDataList returns the list itself, not a response. Its UniqueId is a UniqueKey
            // whose text is shown by ToString.
            var exported = manager.ExportDataList(Select(), saved.DataListId);
            Assert.Equal("ellano_Exported List", exported.UniqueId.ToString());
            // An unknown id exports as null.
            Assert.Null(manager.ExportDataList(Select(), -1));
            exported.QueryString = "select 2 as two";
            // Importing with an existing unique id updates that list in place: same id, the edited
            // query and the original TenureValue of 3.
            var imported = manager.ImportDataList(Action(), exported).Result;
            Assert.Equal(saved.DataListId, imported.DataListId);
            Assert.Equal("select 2 as two", imported.QueryString);
            Assert.Equal(3, imported.TenureValue);
            // Importing null gives a response whose Code is "1".
            Assert.Equal("1", manager.ImportDataList(Action(), null).Code);
            exported.UniqueId = new Ellano.Platform.Keys.UniqueKey("imported_list");
            // A new unique key creates a new list. Importing it again returns that same list
            // instead of making another copy.
            var first = manager.ImportDataList(Action(), exported).Result;
            Assert.Equal("imported_list", first.UniqueId);
            Assert.Equal(first.DataListId, manager.ImportDataList(Action(), exported).Result.DataListId);

            // Each option shows the list name and carries the DataListId as a string. A term with
            // no match returns a single "No Data found" option.
            Assert.Contains(manager.DataListAutoComplete(Select(), "Exported", "").Result, o => o.SelectText == "Exported List" && o.SelectValue == saved.DataListId.ToString());
            Assert.Equal("No Data found", manager.DataListAutoComplete(Select(), "no such list", "").Result.Single().SelectText);
        }

        /// <summary>
        /// Runs one scalar query on the tenant database and keeps the result cast to string. The
        /// connection is opened and disposed within the constructor.
        /// </summary>
        private class SqlText
        {
            public SqlText(string sql)
            {
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(TestDb.TenantDb))
                {
                    connection.Open();
                    Value = (string)new Microsoft.Data.SqlClient.SqlCommand(sql, connection).ExecuteScalar();
                }
            }

            public string Value { get; private set; }
        }
    }
}
