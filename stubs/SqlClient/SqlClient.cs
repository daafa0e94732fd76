// Stand-in for SQL Server (Microsoft.Data.SqlClient): not the real client. It offers only the members the back end
// calls and runs them on SQLite (Microsoft.Data.Sqlite); the connection string's Data Source is the SQLite file.
// It translates the T-SQL that the back end emits: identity columns in DDL, SCOPE_IDENTITY(), isnull(),
// OFFSET ... ROWS FETCH NEXT ... ROWS ONLY, FOR JSON PATH and the stored procedure sp_Create_Refresh_FlatTable.
namespace Microsoft.Data.SqlClient
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using System.Text.Json;
    using System.Text.RegularExpressions;
    using Microsoft.Data.Sqlite;

    public class SqlConnection : IDbConnection
    {
        internal SqliteConnection Inner;

        public SqlConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only Data Source is kept; unlike the real SqlConnection, keys such as Initial
            // Catalog or User ID are dropped.
            Inner = new SqliteConnection("Data Source=" + builder["Data Source"] + ";Default Timeout=60");
        }

        public string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        /// <summary>
        /// Fixed at 60, whereas the real property reports the connection string's Connect Timeout,
        /// 15 by default.
        /// </summary>
        public int ConnectionTimeout { get { return 60; } }
        public string Database { get { return Inner.Database; } }
        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
            Inner.CreateFunction("isnull", (object value, object replacement) => value ?? replacement);
            using (var pragma = Inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA journal_mode=WAL;";
                pragma.ExecuteNonQuery();
            }
        }

        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
        /// <summary>
        /// Throws here; the real ChangeDatabase switches the open connection to the named database.
        /// </summary>
        public void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
        public IDbTransaction BeginTransaction() { return new SqlTransaction(this, Inner.BeginTransaction()); }
        /// <summary>
        /// The level is ignored here; the real overload starts the transaction at that isolation
        /// level.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il) { return BeginTransaction(); }
        public IDbCommand CreateCommand() { return new SqlCommand(null, this); }
    }

    public class SqlTransaction : IDbTransaction
    {
        private SqlConnection connection;
        internal SqliteTransaction Inner;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public IDbConnection Connection { get { return connection; } }
        public IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public void Commit() { Inner.Commit(); connection = null; }
        public void Rollback() { Inner.Rollback(); connection = null; }
        public void Dispose() { Inner.Dispose(); connection = null; }
    }

    public class SqlCommand : IDbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        /// <summary>
        /// Defaults to 0 and is never applied here; the real CommandTimeout defaults to 30 seconds
        /// and limits execution.
        /// </summary>
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqliteParameterCollection Parameters { get { return inner.Parameters; } }
        public UpdateRowSource UpdatedRowSource { get; set; }

        IDbConnection IDbCommand.Connection { get { return Connection; } set { Connection = (SqlConnection)value; } }
        IDbTransaction IDbCommand.Transaction { get { return Transaction; } set { Transaction = (SqlTransaction)value; } }
        IDataParameterCollection IDbCommand.Parameters { get { return inner.Parameters; } }

        /// <summary>
        /// Both do nothing here; the real Cancel tries to stop a running command and Prepare
        /// prepares it on the server.
        /// </summary>
        public void Cancel() { }
        public void Prepare() { }
        public IDbDataParameter CreateParameter() { return inner.CreateParameter(); }
        public void Dispose() { inner.Dispose(); }

        public int ExecuteNonQuery()
        {
            if (CommandType == CommandType.StoredProcedure)
                return RunProcedure();
            return Prepared(Translate(CommandText)).ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            var table = Fill();
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public IDataReader ExecuteReader() { return Fill().CreateDataReader(); }
        public IDataReader ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }

        internal DataTable Fill()
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                RunProcedure();
                return new DataTable();
            }
            var sql = CommandText.TrimEnd();
            var json = Regex.IsMatch(sql, @"\s+for\s+json\s+path$", RegexOptions.IgnoreCase);
            if (json)
                sql = Regex.Replace(sql, @"\s+for\s+json\s+path$", "", RegexOptions.IgnoreCase);

            var table = new DataTable();
            var bits = new HashSet<int>();
            using (var reader = Prepared(Translate(sql)).ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var name = reader.GetName(i);
                    while (table.Columns.Contains(name)) name += "1";
                    table.Columns.Add(name, typeof(object));
                    if (string.Equals(reader.GetDataTypeName(i), "bit", StringComparison.OrdinalIgnoreCase)) bits.Add(i);
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            if (!json)
                return table;

            var result = new DataTable();
            result.Columns.Add("json", typeof(string));
            if (table.Rows.Count == 0)
                return result;
            var rows = new List<Dictionary<string, object>>();
            foreach (DataRow row in table.Rows)
            {
                var item = new Dictionary<string, object>();
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (row[i] == DBNull.Value) continue;
                    item[table.Columns[i].ColumnName] = bits.Contains(i) ? Convert.ToInt64(row[i]) != 0 : row[i];
                }
                rows.Add(item);
            }
            result.Rows.Add(JsonSerializer.Serialize(rows));
            return result;
        }

        private SqliteCommand Prepared(string sql)
        {
            Connection.Inner.DefaultTimeout = 60;
            inner.Connection = Connection.Inner;
            inner.Transaction = Transaction == null ? null : Transaction.Inner;
            inner.CommandText = sql;
            foreach (SqliteParameter parameter in inner.Parameters)
            {
                if (parameter.Value is DateTime date)
                    parameter.Value = date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
                else if (parameter.Value == null)
                    parameter.Value = DBNull.Value;
            }
            return inner;
        }

        private int RunProcedure()
        {
            // Only this procedure name runs here; the real client sends any procedure name to the
            // server.
            if (!string.Equals(CommandText, "sp_Create_Refresh_FlatTable", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Could not find stored procedure '" + CommandText + "'.");
            var table = ParameterValue("p_TableName").Replace("\"", "");
            var query = ParameterValue("p_QueryString");
            var sql = "drop table if exists \"" + table + "\"; create table \"" + table + "\" as " + query;
            inner.Parameters.Clear();
            return Prepared(Translate(sql)).ExecuteNonQuery();
        }

        private string ParameterValue(string name)
        {
            foreach (SqliteParameter parameter in inner.Parameters)
                if (parameter.ParameterName.TrimStart('@') == name)
                    return Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
            return "";
        }

        internal static string Translate(string sql)
        {
            var batches = new StringBuilder();
            // Lines reading GO split batches here; the real SqlCommand sends the text as is, and
            // SQL Server rejects GO, which only client tools treat as a separator.
            foreach (var batch in Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (Regex.IsMatch(batch, @"^\s*create\s+(proc|procedure)\s", RegexOptions.IgnoreCase | RegexOptions.Multiline))
                    continue;
                batches.Append(batch).Append('\n');
            }
            sql = batches.ToString();
            sql = Regex.Replace(sql, @"\bbigint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+not\s+null)?\s+primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\boffset\s+(\S+)\s+rows\s+fetch\s+next\s+(\S+)\s+rows\s+only", "limit $2 offset $1", RegexOptions.IgnoreCase);
            return sql;
        }
    }

    public class SqlDataAdapter
    {
        public SqlDataAdapter(string selectCommandText, SqlConnection connection)
        {
            SelectCommand = new SqlCommand(selectCommandText, connection);
        }

        public SqlCommand SelectCommand { get; private set; }

        public int Fill(DataTable dataTable)
        {
            var connection = SelectCommand.Connection;
            var wasClosed = connection.State != ConnectionState.Open;
            if (wasClosed) connection.Open();
            try
            {
                var table = SelectCommand.Fill();
                dataTable.Merge(table, false, MissingSchemaAction.Add);
                return table.Rows.Count;
            }
            finally
            {
                if (wasClosed) connection.Close();
            }
        }
    }
}
