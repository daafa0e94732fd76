/*
 * Maps entities to tenant databases through a shared IDbContext. Reads build a Select from the
 * entity's table and key metadata and turn the returned DataTable back into objects. Save and
 * Delete build insert, update and delete statements with one named parameter per column. Each
 * request picks its database by adding the caller's tenant id to the repository's prefix, and any
 * request transaction is passed along. Reflection supplies the table, key, column list and type
 * conversions, so an entity's public simple properties decide what gets written.
 */
namespace Ellano.Platform.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.Json;
    using Ellano.Data;
    using Ellano.Data.Enums;
    using Ellano.Data.Expressions;
    using Ellano.Data.Sql;
    using Ellano.Dependency;

    public class Repository
    {
        /// <summary>
        /// Resolved on first use through DependencyConfig, then shared by all repositories.
        /// </summary>
        private static readonly Lazy<IDbContext> dbContext = new Lazy<IDbContext>(() => DependencyConfig.Resolve<IDbContext>());
        /// <summary>
        /// Creation audit columns that are dropped from an update when they hold their default.
        /// This way an update does not overwrite the stored values with zero or null.
        /// </summary>
        private static readonly string[] auditColumns = { "tenantid", "createdby", "createddate" };
        private readonly string databasePrefix;

        public Repository(string databasePrefix)
        {
            this.databasePrefix = databasePrefix;
        }

        public static IDbContext DbContext
        {
            get { return dbContext.Value; }
        }

        public ConnectionInfo Connection(BaseRequest request)
        {
            // For example, prefix "tenant_" with tenant id 42 gives DatabaseId "tenant_42".
            return new ConnectionInfo { DatabaseId = databasePrefix + request.Identity.TenantId, Transaction = request.Transaction };
        }

        public T Get<T>(SelectRequest request, object id) where T : BaseEntity, new()
        {
            // A blank instance is created only to read its table and key names. If no row matches,
            // null is returned.
            var entity = new T();
            var select = new Select(Table(entity)).Where(Exp.Eq(Pk(entity), id));
            var table = DbContext.GetTable(Connection(request), select.ToString(DbContext.Dialect), InstructionType.Query, select.Parameters());
            return Fill<T>(table).FirstOrDefault();
        }

        public List<T> GetList<T>(SelectRequest request) where T : BaseEntity, new()
        {
            var select = new Select(Table(new T())).Where(request.Filter()).OrderBy(request.Sort)
                .SetFirstResult(request.Offset).SetMaxResults(request.MaxResults);
            var table = DbContext.GetTable(Connection(request), select.ToString(DbContext.Dialect), InstructionType.Query, select.Parameters());
            return Fill<T>(table);
        }

        public Json GetList(SelectRequest request, GetOptions options)
        {
            // Requested columns are put in brackets. If none are requested, * is selected.
            var columns = options.Columns == null || options.Columns.Count == 0 ? new[] { "*" } : options.Columns.Select(c => "[" + c + "]").ToArray();
            var select = new Select(options.TableName).Columns(columns).Where(request.Filter()).OrderBy(request.Sort);
            // PageIndex is one-based: page 3 with size 20 skips 40 rows, and page 0 or lower
            // counts as page 1. PageSize 0 returns all rows.
            if (options.PageSize > 0)
                select.SetFirstResult(Math.Max(options.PageIndex - 1, 0) * options.PageSize).SetMaxResults(options.PageSize);
            var json = DbContext.GetJson(Connection(request), select.ToString(DbContext.Dialect), InstructionType.Query, select.Parameters());
            // The count uses the same filter without paging, which gives the total row count. With
            // no filter, Exp.True counts every row.
            json.Count = DbContext.Count(Connection(request), options.TableName, request.Filter() ?? Exp.True);
            // An empty result is returned as an empty JSON array instead of an empty string.
            if (string.IsNullOrEmpty(json.Data))
                json.Data = "[]";
            return json;
        }

        public ActionResponse<T> Save<T>(ActionRequest request, T entity) where T : BaseEntity
        {
            try
            {
                var idProperty = entity.GetType().GetProperty("__Id");
                var pk = Pk(entity);
                // Every simple read-write property except the key becomes a column value, keyed by
                // property name.
                var values = Columns(entity).Where(p => !p.Name.Equals(pk, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(p => p.Name, p => p.GetValue(entity));
                var now = DateTime.UtcNow;
                // A new version guid is written on every insert and update.
                values["versionguid"] = Guid.NewGuid().ToString();
                if (entity.__IsNewEntity)
                {
                    // Audit values are filled in only when the caller left them at their default.
                    if (entity.tenantid == 0) values["tenantid"] = request.Identity.TenantId;
                    if (entity.createdby == 0) values["createdby"] = request.Identity.UserId;
                    if (entity.createddate == null) values["createddate"] = now;
                    object id = idProperty.GetValue(entity);
                    // There are three key cases. A string key gets a new guid when empty and is
                    // inserted as given. A non-zero numeric key is inserted as given. A zero
                    // numeric key is left out, so the database assigns it and Insert returns it.
                    if (idProperty.PropertyType == typeof(string))
                    {
                        if (string.IsNullOrEmpty((string)id)) id = Guid.NewGuid().ToString();
                        values[pk] = id;
                        Insert(request, Table(entity), null, values);
                    }
                    else if (Convert.ToInt64(id) != 0)
                    {
                        values[pk] = id;
                        Insert(request, Table(entity), null, values);
                    }
                    else
                        id = Insert(request, Table(entity), pk, values);
                    // The key is written back to __Id and to the property named by the key column.
                    SetKey(entity, id);
                    entity.__IsNewEntity = false;
                }
                else
                {
                    // For example, an entity loaded without tenantid keeps its stored tenant,
                    // because the zero is removed before the update.
                    foreach (var column in auditColumns.Where(c => IsDefault(values[c])))
                        values.Remove(column);
                    values["lastupdatedby"] = request.Identity.UserId;
                    values["lastupdateddate"] = now;
                    var id = idProperty.GetValue(entity);
                    // Zero affected rows means no row has that key, which is reported as 404.
                    if (Update(request, Table(entity), pk, id, values) == 0)
                        return ActionResponse<T>.CreateErrorResponse("404", "No " + Table(entity) + " row with " + pk + " " + id);
                    SetKey(entity, id);
                }
                return ActionResponse<T>.CreateSuccessResponse("Saved", entity);
            }
            catch (Exception ex) when (ex is DbException || ex is InvalidOperationException || ex is FormatException)
            {
                // Only database, invalid-operation and format errors become a 417 response. Other
                // exceptions propagate to the caller.
                return ActionResponse<T>.CreateErrorResponse("417", ex.Message);
            }
        }

        public ActionResponse Delete<T>(ActionRequest request, object id) where T : BaseEntity, new()
        {
            var entity = new T();
            return Delete(request, new EntityOptions { Id = id, PkColumn = Pk(entity), TableName = Table(entity) });
        }

        public ActionResponse Delete(ActionRequest request, EntityOptions options)
        {
            try
            {
                // The key value is bound as @id, while the table and key column names come from
                // the options.
                var count = DbContext.Execute(Connection(request), "delete from " + options.TableName + " where [" + options.PkColumn + "]=@id",
                    InstructionType.Text, new List<Parameter> { new Parameter("id", options.Id) });
                return ActionResponse.CreateSuccessResponse(count + " row(s) deleted");
            }
            catch (DbException ex)
            {
                return ActionResponse.CreateErrorResponse("417", ex.Message);
            }
        }

        public ActionResponse ExecuteProcedure(ActionRequest request, string name, List<Parameter> parameters)
        {
            DbContext.Execute(Connection(request), name, InstructionType.StoredProcedure, parameters);
            return ActionResponse.CreateSuccessResponse(name + " executed");
        }

        public long Insert(ActionRequest request, string table, string identityColumn, Dictionary<string, object> values)
        {
            // Column names are put in brackets and each value is bound as @ plus the column name.
            // For example, keys name and price give "insert into t ([name], [price]) values
            // (@name, @price)".
            var sql = "insert into " + table + " (" + string.Join(", ", values.Keys.Select(c => "[" + c + "]")) + ") values ("
                + string.Join(", ", values.Keys.Select(c => "@" + c)) + ")";
            // Without an identity column, the return value is the number of affected rows, not a
            // key.
            if (identityColumn == null)
                return DbContext.Execute(Connection(request), sql, InstructionType.Text, Parameters(values));
            // The dialect's identity query is appended with its placeholders filled in, and its
            // scalar result is the new key.
            sql += DbContext.Dialect.GetIdentityQuery.Replace("{{pkcolumn}}", identityColumn).Replace("{{tablename}}", table);
            return DbContext.ExecuteScalar<long>(Connection(request), sql, InstructionType.Text, Parameters(values));
        }

        public int Update(ActionRequest request, string table, string pk, object id, Dictionary<string, object> values)
        {
            var sql = "update " + table + " set " + string.Join(", ", values.Keys.Select(c => "[" + c + "]=@" + c)) + " where [" + pk + "]=@__id";
            var parameters = Parameters(values);
            // The key is bound as @__id, which cannot match a column parameter because properties
            // starting with __ are never columns.
            parameters.Add(new Parameter("__id", id));
            return DbContext.Execute(Connection(request), sql, InstructionType.Text, parameters);
        }

        private static List<Parameter> Parameters(Dictionary<string, object> values)
        {
            return values.Select(v => new Parameter(v.Key, v.Value)).ToList();
        }

        private static bool IsDefault(object value)
        {
            // Only null and a long zero count as default. An int zero or a DateTime value does
            // not.
            return value == null || (value is long l && l == 0);
        }

        private static void SetKey(object entity, object id)
        {
            var idProperty = entity.GetType().GetProperty("__Id");
            var value = ToType(id, idProperty.PropertyType);
            idProperty.SetValue(entity, value);
            // The key property is matched ignoring case and set only when it is writable. An
            // entity with no property for its key column still gets __Id.
            var pkProperty = entity.GetType().GetProperty(Pk(entity), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (pkProperty != null && pkProperty.CanWrite)
                pkProperty.SetValue(entity, ToType(id, pkProperty.PropertyType));
        }

        private static string Table(object entity)
        {
            return (string)entity.GetType().GetProperty("__TableName").GetValue(entity);
        }

        private static string Pk(object entity)
        {
            return (string)entity.GetType().GetProperty("__PkColumn").GetValue(entity);
        }

        private static IEnumerable<PropertyInfo> Columns(object entity)
        {
            // Only public readable and writable properties of simple types are counted, so nested
            // objects and __ metadata are never written.
            return entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && !p.Name.StartsWith("__") && IsSimple(p.PropertyType));
        }

        private static bool IsSimple(Type type)
        {
            // Nullable wrappers are unwrapped, so int? counts as simple just like int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        public static List<T> Fill<T>(DataTable table) where T : new()
        {
            var result = new List<T>();
            if (table == null)
                return result;
            // Columns are matched to properties by name, ignoring case. Columns with no matching
            // property, and DBNull cells, are skipped, so the property keeps its default.
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToList();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (DataColumn column in table.Columns)
                {
                    var property = properties.FirstOrDefault(p => p.Name.Equals(column.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (property != null && row[column] != DBNull.Value)
                        property.SetValue(item, ToType(row[column], property.PropertyType));
                }
                // For entities, the key column is also copied into __Id.
                var entity = item as BaseEntity;
                if (entity != null)
                {
                    var pk = Pk(entity);
                    var key = table.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.Equals(pk, StringComparison.OrdinalIgnoreCase));
                    if (key != null)
                        SetKey(entity, row[key]);
                }
                result.Add(item);
            }
            return result;
        }

        private static object ToType(object value, Type type)
        {
            // Null becomes the type's default, for example 0 for int and null for int? or string.
            if (value == null || value == DBNull.Value)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // A value that is already of the target type is returned unchanged.
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(bool))
                return value is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(value) != 0;
            if (target == typeof(DateTime))
                return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            // Enums are built from the numeric value, so a stored 2 becomes the member whose value
            // is 2.
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (target.IsPrimitive || target == typeof(decimal))
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            // Any other type is read as JSON when the value is a string; otherwise the result is
            // null.
            return value is string json ? JsonSerializer.Deserialize(json, type) : null;
        }
    }
}
