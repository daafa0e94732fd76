/*
 * Describes the API log item list to the data-source layer. It names the SQL table to read, the
 * column that is searched, the column that ties a row to a contact and the column that orders
 * results. It also declares the columns each row exposes, with their type ids. Every property
 * returns a fixed value or a freshly built object, so the provider holds no state and members can
 * be read in any order with the same result.
 */
using System.Collections.Generic;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Providers;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers.DataListProviders
{
    public class ApiLogItemsDataListProvider : BaseDataListProvider, IDataListProvider
    {
        /// <summary>
        /// A new Package is built on each read from one comma-separated string that holds the full
        /// type name and the assembly name.
        /// </summary>
        public Package ClassPackage => new Package("Ellano.Platform.DataSources.Providers.DataListProviders.ApiLogItemsDataListProvider, Ellano.Platform.DataSources");
        public string DataListName => "ApiLogItems";
        /// <summary>
        /// QueryType is TableName and IsStoredProcedure is false, so this string is read as a table
        /// name, not as SQL text; renaming the table means changing it here.
        /// </summary>
        public string QueryString => "EllanoDataSources_ApiLogItems";
        public QueryType QueryType => QueryType.TableName;
        public UniqueKey UniqueKey => DataLists.ApiLogItems;
        public DataListType DataListType => DataListType.List;
        /// <summary>
        /// Search matches only ApiName, contact filtering uses CreatedBy, and default ordering uses
        /// CreatedDate; each is a single column, not a list.
        /// </summary>
        public string SearchColumns => "ApiName";
        public string ContactColumns => "CreatedBy";
        public string SortBy => "CreatedDate";
        /// <summary>
        /// Null because a plain table read takes no parameters.
        /// </summary>
        public string Parameters => null;
        public bool IsStoredProcedure => false;
        /// <summary>
        /// This is the only member overridden from BaseDataListProvider, and it selects the SQL
        /// provider for this list.
        /// </summary>
        public override DataProvider DataSource => DataProvider.Sql;
        public List<DataListColumn> DataListColumns
        {
            get
            {
                // A new list is built on every read, so a caller that adds or removes entries does
                // not change what the next read returns.
                var dataListColumns = new List<DataListColumn>();

                // Each ColumnName equals its AliasName, so result columns keep the table's own
                // names; DataTypeId is a numeric type code, and createddate is the only column
                // given 7.
                dataListColumns.Add(new DataListColumn() { ColumnName = "ApiName", AliasName = "ApiName", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RemotePkId", AliasName = "RemotePkId", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "Status", AliasName = "Status", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RequestType", AliasName = "RequestType", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RequestUrl", AliasName = "RequestUrl", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "createddate", AliasName = "createddate", DataTypeId = 7 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ResponseObject", AliasName = "ResponseObject", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ExceptionMessage", AliasName = "ExceptionMessage", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "StackTrace", AliasName = "StackTrace", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RequestObject", AliasName = "RequestObject", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "InnerException", AliasName = "InnerException", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "PkId", AliasName = "PkId", DataTypeId = 4 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ErrorCode", AliasName = "ErrorCode", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ApiType", AliasName = "ApiType", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "versionguid", AliasName = "versionguid", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "DataApiLogId", AliasName = "DataApiLogId", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ApiLogItemId", AliasName = "ApiLogItemId", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RefGuid", AliasName = "RefGuid", DataTypeId = 1 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RefId", AliasName = "RefId", DataTypeId = 4 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "RequestTypeId", AliasName = "RequestTypeId", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "ApiTypeId", AliasName = "ApiTypeId", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "StatusCode", AliasName = "StatusCode", DataTypeId = 3 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "DataApiId", AliasName = "DataApiId", DataTypeId = 4 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "DataApiLogUniqueId", AliasName = "DataApiLogUniqueId", DataTypeId = 4 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "UniqueId", AliasName = "UniqueId", DataTypeId = 4 });
                dataListColumns.Add(new DataListColumn() { ColumnName = "Identity", AliasName = "Identity", DataTypeId = 1 });

                return dataListColumns;
            }
        }
    }
}
