/*
 * Runs the MsSql provider through DbContext against the tenant database that TestDb prepares,
 * covering tenant registration, each read shape (scalar, JSON, typed rows, DataTable),
 * transactions, and how the dialect renders expressions, sorting, paging and concatenation.
 * NumbersTable gives each test its own seeded six-row table. Ids builds a Select, renders it with
 * the context's dialect and runs it with the select's own parameters, so most dialect checks prove
 * both the SQL text and the rows it picks. Reading TestDb.TenantDb first makes TestDb's static
 * setup run before any context is used.
 */
namespace Ellano.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Ellano.Data;
    using Ellano.Data.DbProviders.MsSqlDbProvider;
    using Ellano.Data.Enums;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sorting;
    using Ellano.Data.Sql;
    using Xunit;

    public class MsSqlDbProviderTests
    {
        /// <summary>
        /// Mapping target for GetList and Get; its property names match the selected columns Id,
        /// Name and Active.
        /// </summary>
        public class Row
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
        }

        /// <summary>
        /// Every call addresses database id "1"; a non-null transaction makes the statement run
        /// inside that transaction.
        /// </summary>
        private static ConnectionInfo Tenant(System.Data.IDbTransaction transaction = null)
        {
            return new ConnectionInfo { DatabaseId = "1", Transaction = transaction };
        }

        private static DbContext NumbersTable(string table)
        {
            // Reading the field forces TestDb's static constructor to build and seed the databases
            // before the DbContext touches them.
            var _ = TestDb.TenantDb;
            var context = new DbContext();
            // The table name is concatenated in, so each test passes a distinct name to keep its
            // rows apart in the shared tenant database.
            context.Execute(Tenant(), "create table " + table + " (Id bigint identity(1,1) primary key, Name nvarchar(50), Active bit, Grp int)", InstructionType.Text, null);
            // Identity starts at 1 in the fresh table, so Id equals i; for example i = 4 gives
            // Name "even 4", Active true (4 > 3) and Grp 1, while Grp is 0 only for Ids 3 and 6.
            for (int i = 1; i <= 6; i++)
                context.Execute(Tenant(), "insert into " + table + " (Name, Active, Grp) values (@n, @a, @g)", InstructionType.Text,
                    new List<Parameter> { new Parameter("n", i % 2 == 0 ? "even " + i : "odd " + i), new Parameter("a", i > 3), new Parameter("g", i % 3) });
            return context;
        }

        [Fact]
        public void RegistersTenantByAssignedTenantIdThenByTenantId()
        {
            // Both tenant rows in TestDb hold TenantDb in every connection column, so each key
            // checked below resolves to the same string; admin tokens from both rows are
            // collected, and an unregistered id fails with a message naming the database.
            var _ = TestDb.TenantDb;
            var context = new DbContext();
            context.RegisterDatabase("1");
            context.RegisterDatabase("adb_2");
            context.RegisterDatabase("nsdb_1");
            Assert.Equal(TestDb.TenantDb, DbRegistry.GetConnectionString("1"));
            Assert.Equal(TestDb.TenantDb, DbRegistry.GetConnectionString("adb_1"));
            Assert.Equal(TestDb.TenantDb, DbRegistry.GetConnectionString("nsdb_1"));
            Assert.Equal(TestDb.TenantDb, DbRegistry.GetConnectionString("nsdb_2"));
            Assert.Contains(TestDb.AdminToken, BaseDbContext.AdminTokens);
            Assert.Contains("token-two", BaseDbContext.AdminTokens);
            Assert.Contains("database 777", Assert.Throws<System.InvalidOperationException>(() => context.BeginTransaction("777")).Message);
        }

        [Fact]
        public void RunsStatementsScalarsJsonAndTables()
        {
            var context = NumbersTable("ProviderRows");
            // Six seeded rows, read back through the generic scalar conversion to long.
            Assert.Equal(6L, context.ExecuteScalar<long>(Tenant(), "select count(*) from ProviderRows", InstructionType.Query, null));
            var json = context.GetJson(Tenant(), "select Id, Name, Active from ProviderRows where Id = 4", InstructionType.Query, null);
            // JSON comes back as an array of objects keyed by column name, with the bit column
            // rendered as true.
            Assert.Equal("[{\"Id\":4,\"Name\":\"even 4\",\"Active\":true}]", json.Data);
            var rows = context.GetList<Row>(Tenant(), "select Id, Name, Active from ProviderRows where Active = 1", InstructionType.Query, null);
            Assert.Equal(new long[] { 4, 5, 6 }, rows.Select(r => r.Id));
            Assert.Equal("odd 1", context.Get<Row>(Tenant(), "select Id, Name, Active from ProviderRows where Id = 1", InstructionType.Query, null).Name);
            Assert.Empty(context.GetList<Row>(Tenant(), "select Id from ProviderRows where Id = 99", InstructionType.Query, null));
            // A missing table makes GetList throw, whereas GetTable on the same kind of failure
            // returns null.
            Assert.ThrowsAny<System.Exception>(() => context.GetList<Row>(Tenant(), "select Id from NoSuchTable", InstructionType.Query, null));
            var table = context.GetTable(Tenant(), "select Name from ProviderRows order by Id", InstructionType.Query, null);
            // Ordered by Id, row index 5 is Id 6, whose name is "even 6".
            Assert.Equal("even 6", table.Rows[5]["Name"].ToString());
            Assert.Null(context.GetTable(Tenant(), "select nothing from NoSuchTable", InstructionType.Query, null));
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            var context = NumbersTable("TransactionRows");
            var transaction = context.BeginTransaction("1");
            // The delete is visible inside the transaction (count 0), and after rollback a plain
            // connection still sees all six rows.
            context.Execute(Tenant(transaction), "delete from TransactionRows", InstructionType.Text, null);
            Assert.Equal(0L, context.ExecuteScalar<long>(Tenant(transaction), "select count(*) from TransactionRows", InstructionType.Query, null));
            transaction.Rollback();
            Assert.Equal(6L, context.ExecuteScalar<long>(Tenant(), "select count(*) from TransactionRows", InstructionType.Query, null));

            transaction = context.BeginTransaction("1");
            // Only Ids 1 and 2 survive; commit makes that the state seen outside the transaction.
            context.Execute(Tenant(transaction), "delete from TransactionRows where Id > 2", InstructionType.Text, null);
            Assert.Equal("[{\"Id\":1},{\"Id\":2}]", context.GetJson(Tenant(transaction), "select Id from TransactionRows", InstructionType.Query, null).Data);
            transaction.Commit();
            Assert.Equal(2L, context.ExecuteScalar<long>(Tenant(), "select count(*) from TransactionRows", InstructionType.Query, null));
        }

        /// <summary>
        /// An offset and max of 0 leave the result unpaged, as the unpaged checks expect every
        /// matching row; Convert.ToInt64 reads the Id column whatever boxed numeric type the
        /// provider returns.
        /// </summary>
        private static long[] Ids(DbContext context, string table, Exp filter, SortList sort = null, int offset = 0, int max = 0)
        {
            var select = new Select(table).Columns("Id").Where(filter).OrderBy(sort).SetFirstResult(offset).SetMaxResults(max);
            var rows = context.GetTable(Tenant(), select.ToString(context.Dialect), InstructionType.Query, select.Parameters());
            return rows.Rows.Cast<System.Data.DataRow>().Select(r => System.Convert.ToInt64(r["Id"])).ToArray();
        }

        [Fact]
        public void DialectRendersEachExpressionKindAsSqlThatSelectsTheRightRows()
        {
            var context = NumbersTable("DialectRows");
            var dialect = context.Dialect;
            Assert.Equal(new long[] { 2, 3, 4 }, Ids(context, "DialectRows", new BetweenExp("Id", 2, 4)));
            // Negation yields the exact complement: Between 2..4 gives 2, 3, 4, so the negated
            // form gives 1, 5, 6.
            Assert.Equal(new long[] { 1, 5, 6 }, Ids(context, "DialectRows", !new BetweenExp("Id", 2, 4)));
            Assert.Equal(new long[] { 3 }, Ids(context, "DialectRows", Exp.Eq("Id", 3)));
            Assert.Equal(new long[] { 1, 2, 4, 5, 6 }, Ids(context, "DialectRows", !Exp.Eq("Id", 3)));
            Assert.Equal(new long[] { 1, 5 }, Ids(context, "DialectRows", new InExp("Id", new object[] { 1, 5 })));
            // An empty value list selects no rows rather than failing.
            Assert.Empty(Ids(context, "DialectRows", new InExp("Id", new object[0])));
            Assert.Equal(new long[] { 3, 6 }, Ids(context, "DialectRows", new InExp("Id", new Select("DialectRows").Columns("Id").Where(Exp.Eq("Grp", 0)))));
            Assert.Equal(new long[] { 2 }, Ids(context, "DialectRows", new InListExp("Id", 2)));
            // No Name is null, so this matches nothing and its negation matches all six.
            Assert.Empty(Ids(context, "DialectRows", new InListExp("Name", null)));
            Assert.Equal(6, Ids(context, "DialectRows", !new InListExp("Name", null)).Length);
            Assert.Equal(new long[] { 2, 4, 6 }, Ids(context, "DialectRows", Exp.Like("Name", "even")));
            Assert.Equal(new long[] { 1, 3, 5 }, Ids(context, "DialectRows", !Exp.Like("Name", "even")));
            // With Withoutspaces the pattern "%ev en%" still matches the "even" names, giving 2,
            // 4, 6.
            Assert.Equal(new long[] { 2, 4, 6 }, Ids(context, "DialectRows", new LikeExp("Name", "%ev en%") { Withoutspaces = true }));
            Assert.Equal(new long[] { 1, 2 }, Ids(context, "DialectRows", new LGExp("Id", 3, false)));
            Assert.Equal(new long[] { 3, 4, 5, 6 }, Ids(context, "DialectRows", !new LGExp("Id", 3, true)));
            Assert.Equal(new long[] { 1, 2, 3 }, Ids(context, "DialectRows", new LGColumnExp("Id", 3, true)));
            // Comparing Grp with itself holds for every row, so only the Grp = 0 filter narrows
            // the result to 3 and 6.
            Assert.Equal(new long[] { 3, 6 }, Ids(context, "DialectRows", new EqualColumnExp("Grp", "Grp") & Exp.Eq("Grp", 0)));
            Assert.Equal("Id = Grp", dialect.ToString(new InQueryExp("Id", "Grp")));
            // Active gives 4, 5, 6, the "even" names give 2, 4, 6, plus Id 3, so the union is 2
            // through 6; negating it leaves 1 and 3.
            Assert.Equal(new long[] { 2, 3, 4, 5, 6 }, Ids(context, "DialectRows", Exp.Eq("Active", true) | Exp.Like("Name", "even") | Exp.Eq("Id", 3)));
            Assert.Equal(new long[] { 1, 3 }, Ids(context, "DialectRows", !(Exp.Eq("Active", true) | Exp.Like("Name", "even"))));
            // Active and even gives 4 and 6; intersecting with Id 4 or Id 1 leaves only 4.
            Assert.Equal(new long[] { 4 }, Ids(context, "DialectRows", Exp.And(Exp.Eq("Active", true), Exp.Like("Name", "even")) & (Exp.Eq("Id", 4) | Exp.Eq("Id", 1))));
            // Parameter names are rewritten to @a, @b, @c so the check fixes only the shape,
            // including the parentheses around the or group inside the and.
            Assert.Equal("(x=@a or y=@b) and z=@c", Normalize(dialect.ToString(Exp.And(Exp.Eq("x", 1) | Exp.Eq("y", 2), Exp.Eq("z", 3)))));
            Assert.Equal("(select Id from DialectRows) as s", dialect.ToString(new SubExp(new Select("DialectRows").Columns("Id"), "s")));
            Assert.Equal(6, Ids(context, "DialectRows", Exp.True).Length);
        }

        private static string Normalize(string sql)
        {
            var names = "abc".GetEnumerator();
            return System.Text.RegularExpressions.Regex.Replace(sql, @"@\w+", m => { names.MoveNext(); return "@" + names.Current; });
        }

        [Fact]
        public void DialectSortsPagesAndConcatenates()
        {
            var context = NumbersTable("PagedRows");
            var dialect = context.Dialect;
            // Grp per Id is 1:1, 2:2, 3:0, 4:1, 5:2, 6:0, so Grp ascending then Id descending
            // gives 6, 3, 4, 1, 5, 2; skipping 2 and taking 2 gives 4, 1.
            var sort = new SortList { new Sort("Grp", SortOrder.Ascending), new Sort("Id", SortOrder.DESC) };
            Assert.Equal("Grp asc, Id desc", dialect.ToString(sort));
            Assert.Equal(new long[] { 6, 3, 4, 1, 5, 2 }, Ids(context, "PagedRows", null, sort));
            Assert.Equal(new long[] { 4, 1 }, Ids(context, "PagedRows", null, sort, 2, 2));
            // Without a sort the paged rows come back in Id order, so offset 2 and max 2 give 3,
            // 4.
            Assert.Equal(new long[] { 3, 4 }, Ids(context, "PagedRows", null, null, 2, 2));
            var select = new StringBuilder("select 1");
            // The rendered text shows that the second argument is the row count and the third the
            // offset.
            dialect.SetPagging(select, 10, 20);
            Assert.Equal("select 1 offset 20 rows fetch next 10 rows only", select.ToString());
            Assert.Equal("isnull(a, '') +isnull(b, '') ", dialect.ConcatColumns(new[] { "a", "b" }));
            // The identity query is a template whose placeholders are replaced with the key column
            // and table name.
            Assert.Equal(";select Id from T where Id=SCOPE_IDENTITY()", dialect.GetIdentityQuery.Replace("{{pkcolumn}}", "Id").Replace("{{tablename}}", "T"));
        }
    }
}
