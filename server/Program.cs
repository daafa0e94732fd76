/*
 * Web host for the data APIs. At startup it hands configuration to BaseDbContext, prepares the
 * databases on first run and prints the stored admin token. GET requests go to IDataApiManager.Get
 * and POST, PUT and DELETE to Set, with options built from the route, query string and body; a
 * third endpoint calls RefreshDataApis. Each request resolves an identity from its authtoken, and
 * Write returns the manager's response as JSON.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Ellano.Data;
using Ellano.Dependency;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Managers;
using Ellano.Platform.DataSources.Requests;
using Ellano.Security.Principal;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

var builder = WebApplication.CreateBuilder(args);
BaseDbContext.Configuration = builder.Configuration;
// This runs before the app is built, so database setup finishes before any request is served.
Console.WriteLine("Admin token: " + PrepareDatabases(builder.Configuration["ConnectionStrings:common"]));

var app = builder.Build();
var json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

app.MapGet("/api/{package}/{app}/{module}/{method}/{id?}", (HttpContext context, string package, string app, string module, string method, string id) =>
{
    var options = new GetApiOptions
    {
        PackageName = package, AppName = app, ModuleName = module, MethodName = method, IdValue = id, HasIdValue = id != null,
        Parameters = Parameters(context.Request), RequestTypeId = 2, RequestUrl = context.Request.Path + context.Request.QueryString
    };
    var request = new SelectRequest { Identity = Identity(context.Request) };
    // The manager is called whatever the token; an unknown or absent token only turns the HTTP
    // status to 401 in Write.
    return Write(context, request.Identity, DependencyConfig.Resolve<IDataApiManager>().Get(request, options));
});

app.MapMethods("/api/{package}/{app}/{module}/{method}/{id?}", new[] { "POST", "PUT", "DELETE" }, async (HttpContext context, string package, string app, string module, string method, string id) =>
{
    // RequestTypeId is 2 for GET above, and here 3 for POST, 4 for PUT and 5 for DELETE.
    var options = new SetApiOptions
    {
        PackageName = package, AppName = app, ModuleName = module, MethodName = method, IdValue = id, HasIdValue = id != null,
        Parameters = Parameters(context.Request), RequestUrl = context.Request.Path + context.Request.QueryString,
        RequestTypeId = context.Request.Method == "POST" ? 3 : context.Request.Method == "PUT" ? 4 : 5
    };
    // Form fields become single strings, with repeated fields joined by commas, and uploads go to
    // FormCollection. Other bodies are read as JSON only when a length or transfer encoding shows
    // one exists.
    if (context.Request.HasFormContentType)
    {
        var form = await context.Request.ReadFormAsync();
        options.FormCollection = form.Files;
        options.Data = new ApiData(form.ToDictionary(f => f.Key, f => (object)f.Value.ToString()));
    }
    else if (context.Request.ContentLength > 0 || context.Request.Headers.TransferEncoding.Count > 0)
    {
        var body = await JsonDocument.ParseAsync(context.Request.Body);
        // A JSON array fills ListData and an object fills Data; any other root kind sets neither,
        // and malformed JSON makes ParseAsync throw.
        if (body.RootElement.ValueKind == JsonValueKind.Array)
            options.ListData = body.RootElement.Deserialize<List<ExpandoObject>>();
        else if (body.RootElement.ValueKind == JsonValueKind.Object)
            options.Data = body.RootElement.Deserialize<ApiData>();
    }
    var request = new ActionRequest { Identity = Identity(context.Request) };
    return Write(context, request.Identity, DependencyConfig.Resolve<IDataApiManager>().Set(request, options));
});

// Only two segments follow /api, so this cannot match the four-part pattern. manager comes from
// the query string; when it is empty, the one-argument overload runs. A missing identity stops
// here before the manager is called.
app.MapPost("/api/dataapis/refresh", (HttpContext context, string manager) =>
{
    var request = new ActionRequest { Identity = Identity(context.Request) };
    if (request.Identity == null)
        return Write(context, null, ActionResponse.CreateErrorResponse("417", "User Authentication Failed"));
    var dataApiManager = DependencyConfig.Resolve<IDataApiManager>();
    return Write(context, request.Identity, string.IsNullOrEmpty(manager) ? dataApiManager.RefreshDataApis(request) : dataApiManager.RefreshDataApis(request, manager));
});

app.Run();

IResult Write(HttpContext context, AppIdentity identity, object response)
{
    // The status depends only on identity: 401 when it is null, otherwise 200, even when the
    // response reports an error.
    return Results.Json(response, json, statusCode: identity == null ? StatusCodes.Status401Unauthorized : StatusCodes.Status200OK);
}

AppIdentity Identity(HttpRequest request)
{
    // The header wins; the authtoken query value is used only when the header is missing or empty.
    string token = request.Headers["authtoken"];
    return IdentityRegistry.GetIdentityByAuthToken(string.IsNullOrEmpty(token) ? request.Query["authtoken"].ToString() : token);
}

IDictionary<string, object> Parameters(HttpRequest request)
{
    // No query string gives null rather than an empty dictionary. Every key is copied, authtoken
    // included, and repeated keys are joined with commas: ?a=1&a=2 gives a = "1,2".
    if (request.Query.Count == 0)
        return null;
    var parameters = new Dictionary<string, object>();
    foreach (var item in request.Query)
        parameters[item.Key] = item.Value.ToString();
    return parameters;
}

// The stand-in databases: the common database with one tenant row (tenant 1) and its admin token, and the tenant's database.
string PrepareDatabases(string common)
{
    var commonFile = (string)new System.Data.Common.DbConnectionStringBuilder { ConnectionString = common }["Data Source"];
    // Setup runs only when the common file is missing; later starts just read the stored token. A
    // relative Data Source is resolved against the current directory, and tenant.db goes in the
    // same folder.
    if (!File.Exists(commonFile))
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(commonFile)));
        var tenant = "Data Source=" + Path.Combine(Path.GetDirectoryName(Path.GetFullPath(commonFile)), "tenant.db");
        var token = new AppIdentity("admin", 1) { UserId = 1 }.Encrypt();
        // common.sql runs on the common database, then tenant.sql and platform.sql on the tenant
        // one, and only then is the row inserted, with the tenant connection string in all three
        // connection columns.
        Run(common, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "common.sql")));
        Run(tenant, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "tenant.sql")));
        Run(tenant, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "platform.sql")));
        Run(common, "insert into EllanoCommon_Tenants (AssignedTenantId, TenantName, RDbConStr, ADbConStr, NsDbConStr, AdminAuthToken) values ('1', 'tenant one', '"
            + tenant + "', '" + tenant + "', '" + tenant + "', '" + token + "')");
    }
    using (var connection = new SqlConnection(common))
    {
        connection.Open();
        var command = (SqlCommand)connection.CreateCommand();
        command.CommandText = "select AdminAuthToken from EllanoCommon_Tenants where AssignedTenantId = '1'";
        return (string)command.ExecuteScalar();
    }
}

void Run(string connectionString, string sql)
{
    using (var connection = new SqlConnection(connectionString))
    {
        connection.Open();
        // Each call opens its own connection with no transaction around it, so a failing script
        // leaves earlier ones applied.
        new SqlCommand(sql, connection).ExecuteNonQuery();
    }
}

public partial class Program
{
}
