/*
 * Tests for IDataApiManager, resolved from DependencyConfig and run against the database that
 * TestDb prepares. The tests refresh the registry of data APIs and check the stored rows by unique
 * id: request type, method, system name, parameter types and mapping aliases. They also check
 * saving, reading, listing and deleting DataApi records, finding system-generated APIs by name
 * parts, and refusing to delete those APIs. Method providers and the manager autocomplete lookups
 * are covered too. Every call gets a new SelectRequest or ActionRequest that carries
 * TestDb.Identity(), so no request object is shared between calls.
 */
namespace Ellano.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json;
    using Ellano.Dependency;
    using Ellano.Platform.Data;
    using Ellano.Platform.DataSources.Managers;
    using Xunit;
    using Requests = Ellano.Platform.DataSources.Requests;

    public class DataApiRegistryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test resolves its own manager from
        /// the container.
        /// </summary>
        private readonly IDataApiManager manager = DependencyConfig.Resolve<IDataApiManager>();

        private static SelectRequest Select()
        {
            return new SelectRequest { Identity = TestDb.Identity() };
        }

        private static ActionRequest Action()
        {
            return new ActionRequest { Identity = TestDb.Identity() };
        }

        [Fact]
        public void RefreshRegistersEveryAttributedManagerMethodOnce()
        {
            // The refresh errors are joined into the failure message, so a failing run shows every
            // registration error, not just a false status.
            var refreshed = manager.RefreshDataApis(Action());
            Assert.True(refreshed.Status == ResponseStatus.Success, string.Join("\n", refreshed.Errors ?? new string[0]));
            // The count from the first refresh is the baseline. A second refresh must leave it
            // unchanged, so refreshing updates existing rows and does not add duplicates.
            var count = manager.GetDataApis(Select()).Result.Count;
            Assert.Equal(ResponseStatus.Success, manager.RefreshDataApis(Action()).Status);
            Assert.Equal(count, manager.GetDataApis(Select()).Result.Count);

            // Request type 3 is the one the Set helpers in GatewayTests use for writes, and 2 is
            // the one the Get helpers use for reads.
            var saveDisplayMode = manager.GetDataApi(Select(), "ellano_platform_forms_savedisplaymode").Result;
            Assert.Equal(3, saveDisplayMode.RequestTypeId);
            Assert.Equal("SaveDisplayMode", saveDisplayMode.MethodFullName);
            Assert.Contains("Ellano.Platform.Themes.Managers.ThemeManager", saveDisplayMode.SystemName);
            // ParamTypes is a JSON object that maps each parameter name to its type name. Here the
            // "obj" parameter must name the DisplayMode request type.
            Assert.Contains("Ellano.Platform.Themes.Requests.DisplayMode", JsonSerializer.Deserialize<Dictionary<string, string>>(saveDisplayMode.ParamTypes)["obj"]);
            // RequestJson holds the request body's properties as keys, so the body's
            // DisplayModeName property must appear among them.
            Assert.Contains("DisplayModeName", JsonSerializer.Deserialize<Dictionary<string, string>>(saveDisplayMode.RequestJson).Keys);

            var autoComplete = manager.GetDataApi(Select(), "ellano_platform_dataapis_getmanagerautocomplete").Result;
            Assert.Equal(2, autoComplete.RequestTypeId);
            // A method with no aliased parameters stores an empty mapping object.
            Assert.Equal("{}", autoComplete.MappingJson);
            var byProvider = manager.GetDataApi(Select(), "ellano_datasources_datasources_getbyproviderid").Result;
            // The mapping stores the parameter's real name with its lowercase alias. GatewayTests
            // relies on this when it calls datasources/get with "providerid".
            Assert.Equal("{\"dataSourceProviderId\":\"providerid\"}", byProvider.MappingJson);
            Assert.NotNull(manager.GetDataApi(Select(), "ellano_datasources_datalists_refresh").Result);
        }

        [Fact]
        public void RefreshReportsAnUnknownManager()
        {
            // An assembly-qualified name that cannot be resolved gives Error with exactly one
            // message, "<name> - Not Found".
            var response = manager.RefreshDataApis(Action(), "Ellano.NoSuchManager, Ellano.Platform");
            Assert.Equal(ResponseStatus.Error, response.Status);
            Assert.Equal(new[] { "Ellano.NoSuchManager, Ellano.Platform - Not Found" }, response.Errors);

            // BrokenManager is found, but its body parameter type cannot be built, so the single
            // error names the type and the API "Broken" and mentions the missing parameterless
            // constructor.
            var broken = manager.RefreshDataApis(Action(), typeof(BrokenManager).AssemblyQualifiedName);
            Assert.Contains("BrokenManager - Broken - ", broken.Errors.Single());
            Assert.Contains("parameterless constructor", broken.Errors.Single());
        }

        /// <summary>
        /// Its only public constructor takes an int, so the refresh cannot create an instance of it
        /// without arguments.
        /// </summary>
        public class NoDefaultRequest : Ellano.Platform.Data.BaseRequest
        {
            public NoDefaultRequest(int value) { }
        }

        /// <summary>
        /// This type is passed to the refresh only through its assembly-qualified name. Its one
        /// attributed method takes NoDefaultRequest as the body.
        /// </summary>
        public class BrokenManager
        {
            [Ellano.Platform.DataSources.Attributes.SelectMethod(ApiName = "Broken", PackageName = "tests", AppName = "registry", ModuleName = "broken", MethodName = "broken", UniqueName = "tests_registry_broken")]
            public SelectResponse Broken(SelectRequest request, NoDefaultRequest body) { return null; }
        }

        /// <summary>
        /// The unique id doubles as the API and method name. Request type 2 and API type 1 are
        /// fixed, and installedAppId defaults to 0 when not given.
        /// </summary>
        private static Requests.DataApi Api(string uniqueId, int executionTypeId, string idValue, long installedAppId = 0)
        {
            return new Requests.DataApi
            {
                UniqueId = uniqueId, ApiName = uniqueId, PackageName = "tests", AppName = "registry", ModuleName = "apis", MethodName = uniqueId,
                RequestTypeId = 2, ExecutionTypeId = executionTypeId, IdValue = idValue, InstalledAppId = installedAppId, ApiTypeId = 1
            };
        }

        [Fact]
        public void DataApiRecordsAreSavedReadListedAndDeleted()
        {
            // A form and a report are seeded so that IdValue can point at real rows. Execution
            // type 3 resolves to a form and 2 to a report, as the execution-data checks below
            // show.
            TestDb.Run(TestDb.TenantDb, "insert into EllanoForms_Forms (FormName, FormUniqueId, TableName, PrimaryKeyColumn) values ('Registry Form', 'registry_form', 'RegistryRows', 'Id');"
                + "insert into EllanoAnalytics_Reports (ReportName, UniqueId, ReportQuery) values ('Registry Report', 'registry_report', 'select 1 as one')");
            var formId = TestDb.Scalar("select FormId from EllanoForms_Forms where FormUniqueId = 'registry_form'");
            var reportId = TestDb.Scalar("select ReportId from EllanoAnalytics_Reports where UniqueId = 'registry_report'");
            var formApi = manager.SaveDataApi(Action(), Api("registry_form_api", 3, formId.ToString(), 77)).Result;
            var reportApi = manager.SaveDataApi(Action(), Api("registry_report_api", 2, reportId.ToString(), 77)).Result;
            // A DataApi with no fields set fails validation rather than being saved.
            Assert.Equal(ResponseStatus.ValidationError, manager.SaveDataApi(Action(), new Requests.DataApi()).Status);

            Assert.Equal("registry_form_api", manager.GetDataApi(Select(), formApi.DataApiId).Result.UniqueId);
            Assert.Equal(reportApi.DataApiId, manager.GetDataApi(Select(), "registry_report_api").Result.DataApiId);
            // Listing by installed app id 77 returns exactly the two APIs saved with that id, in
            // this order.
            Assert.Equal(new[] { "registry_form_api", "registry_report_api" }, manager.GetDataApis(Select(), 77).Result.Select(a => a.UniqueId));
            Assert.Contains(manager.GetDataApis(Select()).Result, a => a.UniqueId == "registry_form_api");
            Assert.Equal("Registry Form", manager.GetDataApiExecutionData(Select(), formApi.DataApiId).Result.FormName);
            Assert.Equal("registry_report", manager.GetDataApiExecutionData(Select(), reportApi.DataApiId).Result.ReportUniqueId);
            // An id with no row gives Error instead of an empty result.
            Assert.Equal(ResponseStatus.Error, manager.GetDataApiExecutionData(Select(), 999999).Status);

            Assert.Equal(ResponseStatus.Success, manager.Delete(Action(), formApi.DataApiId).Status);
            Assert.Null(manager.GetDataApi(Select(), formApi.DataApiId).Result);
            // After a successful delete, a second delete of the same id reports "No Data Found".
            Assert.Equal("No Data Found", manager.Delete(Action(), formApi.DataApiId).Message);
        }

        [Fact]
        public void SystemGeneratedDataApisAreFoundByNamesAndNotDeleted()
        {
            // Only DataApiManager is refreshed here. Its type is found through the assembly that
            // holds IDataApiManager, so the autocomplete API exists whatever order the tests run
            // in.
            manager.RefreshDataApis(Action(), typeof(IDataApiManager).Assembly.GetType("Ellano.Platform.DataSources.Managers.DataApiManager").AssemblyQualifiedName);
            var parameters = new Dictionary<string, object> { ["term"] = "x", ["authtoken"] = "t" };
            // The method part is given without the "get" seen in the unique id. The lookup also
            // uses the parameter names "term" and "authtoken" and request type 2.
            var api = manager.GetDataApi(Select(), "ellano", "platform", "dataapis", "managerautocomplete", parameters, 2, false).Result;
            Assert.Equal("ellano_platform_dataapis_getmanagerautocomplete", api.UniqueId);
            // With no parameters the same name parts match nothing, so parameter names are part of
            // the match.
            Assert.Null(manager.GetDataApi(Select(), "ellano", "platform", "dataapis", "managerautocomplete", null, 2, false).Result);

            // System-generated APIs are refused with a message, and the row stays in place.
            var refused = manager.Delete(Action(), api.DataApiId);
            Assert.Equal("Error: It is System generated DataApi", refused.Message);
            Assert.NotNull(manager.GetDataApi(Select(), api.DataApiId).Result);
        }

        [Fact]
        public void MethodProvidersAreSavedReadAndOffered()
        {
            // Every provider below uses this one system name, so filtering by it sees only the two
            // providers saved in this test.
            const string system = "Tests.Registry.SampleManager, Tests";
            var saved = manager.SaveMethodProvider(Action(), new Requests.MethodProvider
            {
                UniqueId = "tests_sample_find", MethodName = "FindSample", SystemName = system, RequestTypeId = 2,
                ParamTypes = "{\"name\":\"System.String\",\"count\":\"System.Int32\"}"
            }).Result;
            manager.SaveMethodProvider(Action(), new Requests.MethodProvider { UniqueId = "tests_sample_save", MethodName = "SaveSample", SystemName = system, RequestTypeId = 3, ParamTypes = "{}" });
            // Saving again with an existing UniqueId returns the same MethodProviderId, so saving
            // is an upsert keyed on UniqueId.
            var again = manager.SaveMethodProvider(Action(), new Requests.MethodProvider { UniqueId = "tests_sample_find", MethodName = "FindSample", SystemName = system, RequestTypeId = 2, ParamTypes = "{}" });
            Assert.Equal(saved.MethodProviderId, again.Result.MethodProviderId);

            Assert.Equal("FindSample", manager.GetMethodProvider(Select(), saved.MethodProviderId).Result.MethodName);
            Assert.Equal(saved.MethodProviderId, manager.GetMethodProvider(Select(), "tests_sample_find").Result.MethodProviderId);
            // Filtering by system name alone returns both providers. Adding request type 3 leaves
            // only SaveSample.
            Assert.Equal(2, manager.GetMethodProviders(Select(), system).Result.Count);
            Assert.Equal("SaveSample", manager.GetMethodProviders(Select(), system, 3).Result.Single().MethodName);

            // The option text is the method name followed by "()". An empty term returns both
            // providers, and "Save" narrows to one.
            Assert.Equal(new[] { "FindSample()", "SaveSample()" }, manager.MethodProviderAutoComplete(Select(), system, "", "").Result.Select(o => o.SelectText));
            Assert.Equal(new[] { "SaveSample()" }, manager.MethodProviderAutoComplete(Select(), system, "Save", "").Result.Select(o => o.SelectText));
            // When nothing matches, a single placeholder option with value "0" comes back instead
            // of an empty list.
            Assert.Equal("0", manager.MethodProviderAutoComplete(Select(), system, "Nothing", "").Result.Single().SelectValue);
            // The term "undefined" does not filter here. Request type 2 alone leaves FindSample.
            Assert.Equal(new[] { "FindSample()" }, manager.MethodProviderAutoCompleteByRequestType(Select(), 2, system, "undefined", "").Result.Select(o => o.SelectText));

            Assert.Contains(system, manager.GetManagers(Select()).Result);
            // The option text is the bare class name, and the value is the full system name given
            // above.
            Assert.Contains(manager.ManagerAutoComplete(Select(), "Tests.Registry", "").Result, o => o.SelectText == "SampleManager" && o.SelectValue == system);
            Assert.Equal("No Data found", manager.ManagerAutoComplete(Select(), "NoSuchManager", "").Result.Single().SelectText);
            // The lowercase term "thememanager" still finds ThemeManager, whose value is the full
            // type name.
            Assert.Contains(manager.IManagerAutoComplete(Select(), "thememanager", "").Result, o => o.SelectValue == "Ellano.Platform.Themes.Managers.ThemeManager");
            Assert.Equal("No Data found", manager.IManagerAutoComplete(Select(), "NoSuchManager", "").Result.Single().SelectText);

            // GetProperties returns a JSON object that maps property names to assembly-qualified
            // type names, which is why only the "System.Int32," prefix is compared.
            var properties = JsonSerializer.Deserialize<Dictionary<string, string>>(manager.GetProperties(Select(), typeof(Requests.MethodProvider).AssemblyQualifiedName).Result);
            Assert.StartsWith("System.Int32,", properties["RequestTypeId"]);
        }
    }
}
