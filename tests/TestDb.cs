/*
 * Builds throwaway databases once per run in a fresh temp folder, from the static constructor that
 * the first read of any member triggers. It points BaseDbContext.Configuration at the common
 * connection, runs the schema scripts copied beside the test assembly, and inserts two tenant rows
 * whose connection columns all name the single tenant database. Run and Scalar open a new
 * connection for each call.
 */
namespace Ellano.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Ellano.Data;
    using Ellano.Security.Principal;
    using Microsoft.Data.SqlClient;
    using Microsoft.Extensions.Configuration;

    // One common database with two tenants (found by assignedtenantid, and by tenantid) sharing one tenant database.
    public static class TestDb
    {
        public static readonly string Folder;
        public static readonly string TenantDb;
        public static readonly string AdminToken;

        static TestDb()
        {
            // The random folder name keeps each run's database files apart from earlier runs.
            Folder = Path.Combine(Path.GetTempPath(), "ellano-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var common = "Data Source=" + Path.Combine(Folder, "common.db");
            TenantDb = "Data Source=" + Path.Combine(Folder, "tenant.db");
            BaseDbContext.Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:common"] = common,
                ["Security:TokenKey"] = "tests-token-key"
            }).Build();
            // Scripts are read from the db folder in the build output; tenant.sql runs before
            // platform.sql on the same database.
            Run(common, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "common.sql")));
            var tenantSql = Path.Combine(AppContext.BaseDirectory, "db", "tenant.sql");
            Run(TenantDb, File.ReadAllText(tenantSql));
            Run(TenantDb, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "platform.sql")));
            // Tenant one stores this encrypted identity as its admin token; tenant two has a null
            // assigned id and a literal token.
            AdminToken = new AppIdentity("admin", 1) { UserId = 1 }.Encrypt();
            Run(common, "insert into EllanoCommon_Tenants (AssignedTenantId, TenantName, RDbConStr, ADbConStr, NsDbConStr, AdminAuthToken) values "
                + "('1', 'one', '" + TenantDb + "', '" + TenantDb + "', '" + TenantDb + "', '" + AdminToken + "'), "
                + "(null, 'two', '" + TenantDb + "', '" + TenantDb + "', '" + TenantDb + "', 'token-two')");
        }

        public static AppIdentity Identity(long tenantId = 1)
        {
            // The user id is fixed at 7 whatever tenant is asked for.
            return new AppIdentity("user" + tenantId, tenantId) { UserId = 7 };
        }

        public static long Scalar(string sql)
        {
            using (var connection = new SqlConnection(TenantDb))
            {
                connection.Open();
                return System.Convert.ToInt64(new SqlCommand(sql, connection).ExecuteScalar());
            }
        }

        public static void Run(string connectionString, string sql)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
