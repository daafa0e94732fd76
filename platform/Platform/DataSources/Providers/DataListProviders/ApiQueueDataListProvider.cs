/*
 * Describes one fixed data list over the API queue records, and every property returns a constant,
 * so instances hold no state and all answer alike. A consumer reads QueryString with QueryType to
 * know what to fetch, SortBy, SearchColumns and ContactColumns to shape the listing, and
 * DataListColumns for the column names and their DataTypeId codes. DataSource is overridden to the
 * integrations provider rather than left to BaseDataListProvider. Both ClassPackage and
 * DataListColumns build new objects on every read.
 */
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;
using System.Collections.Generic;

namespace Ellano.Platform.DataSources.Providers.DataListProviders
{
    /// <summary>
    /// Only DataSource overrides a base member; the other properties are declared here and satisfy
    /// IDataListProvider.
    /// </summary>
    public class ApiQueueDataListProvider : BaseDataListProvider, IDataListProvider
    {
        /// <summary>
        /// The string spells this class's full name and an assembly name in assembly-qualified
        /// form, so it has to change with any rename or namespace move of the class; a new Package
        /// is built on each read.
        /// </summary>
        public Package ClassPackage
        {
            get
            {
                return new Package("Ellano.Platform.DataSources.Providers.DataListProviders.ApiQueueDataListProvider, Ellano.Platform.DataSources");
            }
        }

        public string DataListName
        {
            get
            {
                return "ApiQueue";
            }
        }

        /// <summary>
        /// QueryString is a bare table name rather than a SELECT statement, and it is paired with
        /// QueryType.Table below.
        /// </summary>
        public string QueryString
        {
            get
            {
                return "EllanoIntegrations_ApiQueueItems";
            }
        }

        public QueryType QueryType
        {
            get
            {
                return QueryType.Table;
            }
        }

        public UniqueKey UniqueKey
        {
            get
            {
                return DataLists.ApiQueue;
            }
        }

        public DataListType DataListType
        {
            get
            {
                return DataListType.Builder;
            }
        }

        /// <summary>
        /// Routes this list to the integrations data provider; without this override the value
        /// inherited from BaseDataListProvider would apply.
        /// </summary>
        public override DataProvider DataSource
        {
            get
            {
                return DataProvider.Integrations;
            }
        }

        public string SearchColumns
        {
            get
            {
                return "";
            }
        }

        public string ContactColumns
        {
            get
            {
                return "CreatedBy";
            }
        }

        /// <summary>
        /// The sort column is written CreatedDate here and createddate in the column list below.
        /// </summary>
        public string SortBy
        {
            get
            {
                return "CreatedDate";
            }
        }

        /// <summary>
        /// With Parameters null and IsStoredProcedure false, the query is a plain table read with
        /// nothing bound to it.
        /// </summary>
        public string Parameters
        {
            get
            {
                return null;
            }
        }

        public bool IsStoredProcedure
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a fresh list of 21 entries on each read, kept in the order added, so a caller can
        /// alter its copy without affecting later reads. ColumnName equals AliasName in every
        /// entry; DataTypeId is 4 for RemotePkId and RefId, 7 for createddate, 3 for ApiStatusId
        /// and 1 for the other 17.
        /// </summary>
        public List<DataListColumn> DataListColumns
        {
            get
            {
                List<DataListColumn> list = new List<DataListColumn>();
                list.Add(new DataListColumn
                {
                    ColumnName = "RemotePkId",
                    AliasName = "RemotePkId",
                    DataTypeId = 4
                });
                // ApiStatus carries code 1, while ApiStatusId, added further down, carries 3, so
                // the list holds the status under both names.
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiStatus",
                    AliasName = "ApiStatus",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ResponseStatus",
                    AliasName = "ResponseStatus",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "createddate",
                    AliasName = "createddate",
                    DataTypeId = 7
                });
                // The first reference name/value pair is added here; pairs 2 to 4 come only after
                // ApiStatusId, so the four pairs are not contiguous in list order.
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnName1",
                    AliasName = "RefColumnName1",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnValue1",
                    AliasName = "RefColumnValue1",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RequestObject",
                    AliasName = "RequestObject",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "MethodName",
                    AliasName = "MethodName",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RequestUrl",
                    AliasName = "RequestUrl",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "Identity",
                    AliasName = "Identity",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "TenantName",
                    AliasName = "TenantName",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiQueueId",
                    AliasName = "ApiQueueId",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "versionguid",
                    AliasName = "versionguid",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiStatusId",
                    AliasName = "ApiStatusId",
                    DataTypeId = 3
                });
                // Pairs 2, 3 and 4 follow the same pattern as pair 1: a name entry, then its value
                // entry, both code 1.
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnName2",
                    AliasName = "RefColumnName2",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnValue2",
                    AliasName = "RefColumnValue2",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnName3",
                    AliasName = "RefColumnName3",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnValue3",
                    AliasName = "RefColumnValue3",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnName4",
                    AliasName = "RefColumnName4",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefColumnValue4",
                    AliasName = "RefColumnValue4",
                    DataTypeId = 1
                });
                // RefId shares code 4 with RemotePkId, the only other entry with that code in this
                // list.
                list.Add(new DataListColumn
                {
                    ColumnName = "RefId",
                    AliasName = "RefId",
                    DataTypeId = 4
                });
                return list;
            }
        }
    }
}
