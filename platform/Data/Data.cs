/*
 * Declares the core data-access building blocks: a connection target (database id plus optional
 * transaction), named parameters, a JSON result holder, a process-wide registry from database id
 * to connection string, and a base context that keeps static configuration and admin tokens.
 * ISqlDialect renders SQL text for a given database, and IDbContext runs that text.
 * IDbContext.Count builds a Select, renders it through Dialect and sends it to ExecuteScalar. The
 * IDbCommand extensions bind a parameter list and then set the command text and run it, converting
 * scalar or first-column results to the requested type.
 */
namespace Ellano.Data
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Ellano.Data.Enums;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sorting;
    using Ellano.Data.Sql;
    using Microsoft.Extensions.Configuration;

    public class ConnectionInfo
    {
        public string DatabaseId { get; set; }
        /// <summary>
        /// Optional; when set it is expected to belong to the connection of DatabaseId.
        /// </summary>
        public IDbTransaction Transaction { get; set; }
    }

    public class Parameter
    {
        public Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class Json
    {
        public string Data { get; set; }
        public long Count { get; set; }
    }

    public static class DbRegistry
    {
        /// <summary>
        /// Static, so one map is shared by every thread and caller; keys use the default ordinal
        /// comparer, so "Main" and "main" are different ids.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> databases = new ConcurrentDictionary<string, string>();

        public static bool IsDatabaseRegistered(string databaseId)
        {
            return databases.ContainsKey(databaseId);
        }

        public static void RegisterDatabase(string databaseId, string connectionString)
        {
            // The indexer adds or overwrites, so registering an id again replaces its connection
            // string instead of failing.
            databases[databaseId] = connectionString;
        }

        public static string GetConnectionString(string databaseId)
        {
            string connectionString;
            // An unknown id yields null rather than an exception, so callers must check the
            // result.
            return databases.TryGetValue(databaseId, out connectionString) ? connectionString : null;
        }
    }

    public abstract class BaseDbContext
    {
        /// <summary>
        /// Static, so a single configuration is shared by every derived context.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        /// <summary>
        /// A bag allows duplicates, so the same token added twice is held twice; nothing here
        /// removes tokens.
        /// </summary>
        public static ConcurrentBag<string> AdminTokens { get; } = new ConcurrentBag<string>();

        protected void DatabaseRegistered(string admintoken)
        {
            // Null or empty tokens are ignored, so only real tokens are recorded.
            if (!string.IsNullOrEmpty(admintoken))
                AdminTokens.Add(admintoken);
        }
    }

    public interface ISqlDialect
    {
        string InsertOrReplace { get; }
        string GetIdentityQuery { get; }
        bool SupportNotNamedParameters { get; }
        char ParameterSymbol { get; }
        string ConcatColumns(string[] columns);
        string Bracket(string name);
        void SetPagging(System.Text.StringBuilder select, int max, int offset);
        string ToString(Exp expression);
        string ToString(SortList sortlist);
        string ToString(Sort sort);
    }

    public interface IDbContext
    {
        ISqlDialect Dialect { get; }
        void RegisterDatabase(string databaseId);
        IDbTransaction BeginTransaction(string databaseId);
        int Execute(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);
        T ExecuteScalar<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);
        T Get<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);
        List<T> GetList<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);
        Json GetJson(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);
        DataTable GetTable(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters);

        /// <summary>
        /// Default interface method, so implementers get counting for free on top of ExecuteScalar
        /// and Dialect.
        /// </summary>
        long Count(ConnectionInfo connection, string table, Exp filter)
        {
            // Builds a count(*) query over the table with the filter as its where clause; the
            // dialect decides the final SQL text.
            var select = new Select(table).Columns("count(*)").Where(filter);
            // Parameters come from the same Select, so values bound by the filter travel with the
            // rendered text.
            return ExecuteScalar<long>(connection, select.ToString(Dialect), InstructionType.Query, select.Parameters());
        }
    }

    public static class DbCommandExtensions
    {
        public static void AddParameters(this IDbCommand command, List<Parameter> parameters)
        {
            // A null list means no parameters; an empty list simply adds none.
            if (parameters == null)
                return;
            foreach (var parameter in parameters)
            {
                var p = command.CreateParameter();
                // Leading @ characters are trimmed and one is added back, so "id", "@id" and
                // "@@id" all become "@id".
                p.ParameterName = "@" + parameter.Name.TrimStart('@');
                // A null value is sent as DBNull.Value, which ADO.NET providers need to send SQL
                // NULL.
                p.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(p);
            }
        }

        public static int ExecuteNonQuery(this IDbCommand command, string sql)
        {
            // Only the text is replaced, so parameters already added to the command stay in place;
            // add them before this call.
            command.CommandText = sql;
            return command.ExecuteNonQuery();
        }

        public static T ExecuteScalar<T>(this IDbCommand command, string sql)
        {
            command.CommandText = sql;
            var value = command.ExecuteScalar();
            // No row or a SQL NULL returns default(T): 0 for long, null for string or long?.
            if (value == null || value == DBNull.Value)
                return default(T);
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used; for T
            // = long? a database int 5 becomes 5L and is then boxed as long?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type);
        }

        public static List<T> ExecuteQuery<T>(this IDbCommand command, string sql)
        {
            command.CommandText = sql;
            var result = new List<T>();
            using (var reader = command.ExecuteReader())
            {
                // Only the first column of each row is read; NULL cells become default(T) and
                // other values are converted as in ExecuteScalar.
                while (reader.Read())
                    result.Add(reader.IsDBNull(0) ? default(T) : (T)Convert.ChangeType(reader.GetValue(0), Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)));
            }
            return result;
        }
    }
}

namespace Ellano.Data.Enums
{
    public enum InstructionType
    {
        Query,
        Text,
        StoredProcedure
    }

    /// <summary>
    /// Aliases share values, so ASC equals Ascending and DESC equals Descending in comparisons and
    /// casts.
    /// </summary>
    public enum SortOrder
    {
        ASC = 0,
        Ascending = 0,
        DESC = 1,
        Descending = 1
    }
}
