/*
 * Builds and runs SQL Server commands against tenant databases that are addressed by id. Each call
 * gets a command either on the connection of the transaction it is given or on a new connection
 * made from the registry. The first use of an id registers three connection strings, read from a
 * tenants table in the common database. Results come back as a row count, a scalar, JSON text
 * deserialized into objects, or a DataTable. Connections the context opens itself are closed after
 * each call, while a live transaction's connection is left open for its owner.
 */
namespace Ellano.Data.DbProviders.MsSqlDbProvider {
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Text.Json;
    using Ellano.Data.Enums;
    using Ellano.Dependency;

    public class DbContext : BaseDbContext, IDbContext, IDisposable, IResolvable {

        /// <summary>
        /// Created once in the constructor and exposed through Dialect, so every caller shares the
        /// same SqlDialect instance.
        /// </summary>
        private ISqlDialect dialect = null;

        public DbContext() : base() {
            dialect = new SqlDialect();
        }

        public ISqlDialect Dialect {
            get { return dialect; }
        }

        #region Registration

        /// <summary>
        /// Any of the three ids for a tenant resolves to the same base id: "adb_42" or "nsdb_42"
        /// becomes "42". "42", "adb_42" and "nsdb_42" are then registered together.
        /// </summary>
        public void RegisterDatabase(string databaseId) {

            databaseId = (databaseId.IndexOf("adb_") == 0 ? databaseId.Replace("adb_", "") : databaseId);
            databaseId = (databaseId.IndexOf("nsdb_") == 0 ? databaseId.Replace("nsdb_", "") : databaseId);

            string rDbConStr = "", aDbConStr = "", nsDbConStr = "", admintoken = "";
            GetConnectionStrings(databaseId, ref rDbConStr, ref aDbConStr, ref nsDbConStr, ref admintoken);

            // Register the users database.
            DbRegistry.RegisterDatabase(databaseId, rDbConStr);

            // Register the assets database.
            DbRegistry.RegisterDatabase("adb_" + databaseId, aDbConStr);

            // Register the namespaces database.
            DbRegistry.RegisterDatabase("nsdb_" + databaseId, nsDbConStr);

            // Id "0" still gets its three registrations but does not pass the admin token on.
            if (databaseId != "0")
                DatabaseRegistered(admintoken);
        }

        #endregion

        #region Transaction Management.

        /// <summary>
        /// Registers the id on first use, then opens a new connection and starts a transaction on
        /// it. The connection stays open after return. Passing the transaction back in through
        /// ConnectionInfo makes GetCommand reuse that connection, so the work runs inside the
        /// transaction.
        /// </summary>
        public IDbTransaction BeginTransaction(string databaseId) {
            if (!DbRegistry.IsDatabaseRegistered(databaseId)) {
                RegisterDatabase(databaseId);
            }

            var connection = CreateDbConnection(databaseId);
            connection.Open();
            return connection.BeginTransaction();
        }

        #endregion

        #region Public Methods

        public int Execute(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters) {
            var transaction = connection.Transaction;
            var command = GetCommand(connection, transaction);

            if (instructionType == InstructionType.StoredProcedure)
                command.CommandType = CommandType.StoredProcedure;

            command.AddParameters(parameters);

            try {
                var t = command.ExecuteNonQuery(sql);

                return t;
            }
            finally {
                // A transaction with no Connection has already been committed or rolled back, so
                // GetCommand opened a fresh connection for this call, and it is closed here.
                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();
            }
        }

        public T ExecuteScalar<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters) {
            var transaction = connection.Transaction;
            var command = GetCommand(connection, transaction);

            if (instructionType == InstructionType.StoredProcedure)
                command.CommandType = CommandType.StoredProcedure;

            command.AddParameters(parameters);

            try {
                var t = command.ExecuteScalar<T>(sql);

                return t;
            }
            finally {
                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();
            }
        }

        /// <summary>
        /// Returns only the first deserialized item. Empty JSON text gives default(T); any
        /// non-empty text must be a JSON array with at least one element.
        /// </summary>
        public T Get<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters) {
            var json = GetJson(connection, sql, instructionType, parameters);

            if (!String.IsNullOrEmpty(json.Data))
                return JsonSerializer.Deserialize<List<T>>(json.Data)[0];

            return default(T);
        }

        public List<T> GetList<T>(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters) {
            var json = GetJson(connection, sql, instructionType, parameters);

            if (!String.IsNullOrEmpty(json.Data))
                return JsonSerializer.Deserialize<List<T>>(json.Data);

            return new List<T>();
        }

        /// <summary>
        /// The connection is closed on both the success path and the catch path, because this
        /// method has no finally block.
        /// </summary>
        public Json GetJson(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters) {
            var transaction = connection.Transaction;
            var command = GetCommand(connection, transaction);

            try {
                if (parameters != null)
                    command.AddParameters(parameters);

                if (instructionType == InstructionType.StoredProcedure)
                    command.CommandType = CommandType.StoredProcedure;

                // SQL Server returns FOR JSON output as one or more rows of text, and no rows when
                // the query matches nothing. The join below rebuilds the full array, and an empty
                // result becomes an empty string. Stored procedures are not changed here, so they
                // must emit JSON themselves.
                if (instructionType == InstructionType.Query)
                    sql += " for json path";

                var t = command.ExecuteQuery<string>(sql);

                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();

                return new Json {
                    Data = string.Join("", t)
                };

            }
            catch (Exception) {
                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();

                // Rethrows with the original stack once the owned connection is closed.
                throw;
            }
        }

        /// <summary>
        /// Unlike GetJson, this sets CommandText directly and leaves the SQL unchanged.
        /// </summary>
        public DataTable GetTable(ConnectionInfo connection, string sql, InstructionType instructionType, List<Parameter> parameters)
        {
            var transaction = connection.Transaction;
            var command = GetCommand(connection, transaction);

            try
            {
                if (parameters != null)
                    command.AddParameters(parameters);

                if (instructionType == InstructionType.StoredProcedure)
                    command.CommandType = CommandType.StoredProcedure;

                command.CommandText = sql;

                DataTable table = new DataTable();

                // Load reads the whole result set into the table, with OverwriteChanges, before
                // the connection can be closed.
                table.Load(command.ExecuteReader(), LoadOption.OverwriteChanges);

                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();

                return table;

            }
            catch (Exception)
            {
                // Any exception closes the owned connection, and the method then returns null
                // instead of throwing, so callers must check for null.
                if (transaction == null || transaction.Connection == null)
                    command.Connection.Close();

                return null;
            }
        }

        #endregion

        #region Private Methods

        private IDbCommand GetCommand(ConnectionInfo connection, IDbTransaction transaction) {
            CheckDispose();
            IDbCommand command = null;
            // Uses the same test as the closing code in the public methods, so the code that opens
            // a connection and the code that closes it always agree on who owns it.
            if (transaction == null || transaction.Connection == null) {
                command = OpenConnection(connection).CreateCommand();
                command.Connection.Open();
            }
            else {
                command = transaction.Connection.CreateCommand();
                command.Transaction = transaction;
            }
            return command;
        }

        /// <summary>
        /// Returns an unopened connection; GetCommand opens it.
        /// </summary>
        private IDbConnection OpenConnection(ConnectionInfo connectionInfo) {
            CheckDispose();

            string databaseId = connectionInfo.DatabaseId;

            if (!DbRegistry.IsDatabaseRegistered(databaseId)) {
                RegisterDatabase(connectionInfo.DatabaseId);
            }

            var connection = CreateDbConnection(databaseId);

            return connection;
        }

        /// <summary>
        /// Looks up the tenant by assignedtenantid first and falls back to tenantid. Only the first
        /// matching row is used. If no row matches, the ref values keep the empty strings passed
        /// in.
        /// </summary>
        private void GetConnectionStrings(string databaseId, ref string rDbConStr, ref string aDbConStr, ref string nsDbConStr, ref string admintoken) {

            // Get the databases from the common database

            SqlConnection connection = new SqlConnection(Configuration["ConnectionStrings:common"]);

            try {
                var sql = "select * from EllanoCommon_Tenants where assignedtenantid=@databaseId";

                var cmd = new SqlDataAdapter(sql, connection);
                cmd.SelectCommand.Parameters.AddWithValue("@databaseId", databaseId);
                var data = new DataTable();
                cmd.Fill(data);

                if (data.Rows.Count == 0) {
                    // perhaps it is the tenantid, linked in the client tables.
                    sql = "select * from EllanoCommon_Tenants where tenantid=@databaseId";
                    cmd = new SqlDataAdapter(sql, connection);
                    cmd.SelectCommand.Parameters.AddWithValue("@databaseId", databaseId);
                    // Fill adds rows to the same table, which is still empty after the first
                    // lookup found nothing.
                    cmd.Fill(data);
                }

                if (data.Rows.Count > 0) {
                    rDbConStr = data.Rows[0]["RDbConStr"].ToString();
                    aDbConStr = data.Rows[0]["ADbConStr"].ToString();
                    nsDbConStr = data.Rows[0]["NsDbConStr"].ToString();

                    admintoken = data.Rows[0]["AdminAuthToken"].ToString();
                }
            }
            catch (Exception) {
                // ignore, invalid databaseid.  Or during testing while there is no SQL connection to common.

                rDbConStr = ConfigurationManager.ConnectionStrings["common"].ConnectionString;
                // On any failure, only the users connection string falls back to the configured
                // common one; the assets and namespaces strings stay empty.
                return;

            }
        }

        /// <summary>
        /// Throws when the registry holds no connection string for the id. The returned connection
        /// is not opened.
        /// </summary>
        private IDbConnection CreateDbConnection(string databaseId) {
            SqlConnection connection = null;

            string connectionString = DbRegistry.GetConnectionString(databaseId);

            if (!string.IsNullOrEmpty(connectionString)) {
                connection = new SqlConnection(connectionString);
            }
            else
                throw new InvalidOperationException("No connection string is registered for database " + databaseId);

            return connection;
        }

        private void CheckDispose() {
            if (Disposed)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        #endregion

        #region IDisposable Members

        public bool Disposed { get; private set; }

        public void Dispose() {
            // The lock keeps Dispose idempotent. Disposing only sets the flag, which CheckDispose
            // then enforces on later calls.
            lock (this) {
                if (Disposed)
                    return;

                Disposed = true;
            }
        }

        #endregion IDisposable Members

    }

}
