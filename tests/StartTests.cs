namespace Ellano.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.Testing;
    using Xunit;

    public class StartTests
    {
        [Fact]
        public async Task ServerServesTheGatewayWithTheIdentityFromTheAuthToken()
        {
            // Forces TestDb to build the databases and token first.
            var _ = TestDb.TenantDb;
            // These are set before the factory starts so the hosted app reads the same common
            // database and token key that TestDb used. A different key would fail to decrypt
            // AdminToken.
            Environment.SetEnvironmentVariable("ConnectionStrings__common", Ellano.Data.BaseDbContext.Configuration["ConnectionStrings:common"]);
            Environment.SetEnvironmentVariable("Security__TokenKey", "tests-token-key");
            using (var factory = new WebApplicationFactory<Program>())
            {
                var client = factory.CreateClient();
                client.DefaultRequestHeaders.Add("authtoken", TestDb.AdminToken);
                // The assembly-qualified name contains commas and spaces, so it is escaped for the
                // query string.
                var refreshed = await client.PostAsync("/api/dataapis/refresh?manager=" + Uri.EscapeDataString(typeof(Ellano.Platform.Themes.Managers.ThemeManager).AssemblyQualifiedName), null);
                Assert.Equal("Refreshed", Json(await refreshed.Content.ReadAsStringAsync()).GetProperty("Message").GetString());

                var saved = await client.PostAsync("/api/ellano/platform/themes/savedisplaymode", new StringContent("{\"DisplayModeName\":\"Served\"}", Encoding.UTF8, "application/json"));
                // The assertion matches the server's message text exactly as it is spelled.
                Assert.Equal("Display Mode Saved Successfuly", Json(await saved.Content.ReadAsStringAsync()).GetProperty("Message").GetString());
                // Result holds the modes as a JSON string, so it is searched as text.
                var modes = Json(await client.GetStringAsync("/api/ellano/platform/themes/getdisplaymodes")).GetProperty("Result").GetString();
                Assert.Contains("\"Served\"", modes);

                // This client has no authtoken header, so an invalid query token and a missing
                // token are both refused.
                var anonymous = factory.CreateClient();
                var refused = await anonymous.GetAsync("/api/ellano/platform/themes/getdisplaymodes?authtoken=not-a-token");
                Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync("/api/dataapis/refresh", null)).StatusCode);
            }
        }

        [Fact]
        public void ExamplePrintsWhatEachPluginProviderGives()
        {
            var output = new StringWriter();
            // Main writes to the console. The output is captured, and the writer is restored in
            // finally even if Main throws.
            var console = Console.Out;
            Console.SetOut(output);
            try { PluginProviders.Main(); }
            finally { Console.SetOut(console); }
            var text = output.ToString();
            Assert.Contains("App DataApi Builder [ellano_platform_apps_dataapi]", text);
            Assert.Contains("  setting Refresh Apis (JSFunction)", text);
            Assert.Contains("Report DataApiLog [ellano_platform_reports_dataapilog]", text);
            Assert.Contains("Form Create DataList [ellano_platform_forms_createdatalist] for Ellano.Platform.DataSources.Entities.DataListEntity", text);
            Assert.Contains("Widget DataList Details [ellano_platform_widgets_datalistdetails]", text);
            Assert.Contains("DataList ApiLogItems [ellano_platform_datalists_apilogitems] TableName from Sql", text);
        }

        private static JsonElement Json(string text)
        {
            return JsonDocument.Parse(text).RootElement;
        }
    }
}
