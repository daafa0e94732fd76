/*
 * Describes the data list over the data API log table as one fixed set of constant properties.
 * QueryString is the bare table name under QueryType.Table. DataSource is overridden to the
 * integrations provider, as in ApiQueueDataListProvider. Searching goes by ApiName and sorting by
 * CreatedDate. DataListColumns lists 36 columns by name: request, response and exception fields,
 * status and type codes, three counts, identifiers and four reference name/value pairs. It builds
 * a new list on each read.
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
    public class DataApiLogDataListProvider : BaseDataListProvider, IDataListProvider
    {
        public Package ClassPackage
        {
            get
            {
                // The string spells this class's full name and an assembly name in
                // assembly-qualified form, so it must change with any rename or namespace move of
                // the class; a new Package is built on each read.
                return new Package("Ellano.Platform.DataSources.Providers.DataListProviders.DataApiLogDataListProvider, Ellano.Platform.DataSources");
            }
        }

        public string DataListName
        {
            get
            {
                return "DataApiLog";
            }
        }

        /// <summary>
        /// A table name rather than a SELECT, read as such together with QueryType.Table.
        /// </summary>
        public string QueryString
        {
            get
            {
                return "EllanoDataSources_DataApiLog";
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
                return DataLists.DataApiLog;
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
        /// Without this override the DataSource value inherited from BaseDataListProvider would
        /// apply, as it does for DataApiDataListProvider.
        /// </summary>
        public override DataProvider DataSource
        {
            get
            {
                return DataProvider.Integrations;
            }
        }

        /// <summary>
        /// Matches the ColumnName of the first entry in DataListColumns exactly, case included.
        /// </summary>
        public string SearchColumns
        {
            get
            {
                return "ApiName";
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
        /// Parameters null and IsStoredProcedure false below mean the table is read with nothing
        /// bound to it.
        /// </summary>
        public string SortBy
        {
            get
            {
                return "CreatedDate";
            }
        }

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
        /// Builds a fresh list of 36 entries on each read, in the order added, with ColumnName
        /// equal to AliasName throughout. DataTypeId is 4 for RefId, DataApiId and PkId. It is 7
        /// for createddate. It is 3 for Status, RequestTypeId, ApiTypeId, StatusCode and the three
        /// counts, and 1 for the remaining 25.
        /// </summary>
        public List<DataListColumn> DataListColumns
        {
            get
            {
                List<DataListColumn> list = new List<DataListColumn>();
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiName",
                    AliasName = "ApiName",
                    DataTypeId = 1
                });
                // Code 1 here, whereas ApiQueueDataListProvider gives a column of the same name
                // code 4; the two lists are independent, so a change to one does not carry over to
                // the other.
                list.Add(new DataListColumn
                {
                    ColumnName = "RemotePkId",
                    AliasName = "RemotePkId",
                    DataTypeId = 1
                });
                // RequestType and ApiType are code 1, while their RequestTypeId and ApiTypeId
                // counterparts further down are code 3, so each appears in both forms.
                list.Add(new DataListColumn
                {
                    ColumnName = "RequestType",
                    AliasName = "RequestType",
                    DataTypeId = 1
                });
                // Status and StatusCode are separate entries that both carry code 3.
                list.Add(new DataListColumn
                {
                    ColumnName = "Status",
                    AliasName = "Status",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "createddate",
                    AliasName = "createddate",
                    DataTypeId = 7
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ResponseObject",
                    AliasName = "ResponseObject",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ExceptionMessage",
                    AliasName = "ExceptionMessage",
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
                    ColumnName = "StackTrace",
                    AliasName = "StackTrace",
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
                    ColumnName = "InnerException",
                    AliasName = "InnerException",
                    DataTypeId = 1
                });
                // Only the first reference name/value pair sits here; pairs 2 to 4 are the last
                // six entries of the list.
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
                    ColumnName = "Identity",
                    AliasName = "Identity",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiType",
                    AliasName = "ApiType",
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
                    ColumnName = "TenantName",
                    AliasName = "TenantName",
                    DataTypeId = 1
                });
                // RefGuid uses code 1 while RefId, added next, uses 4.
                list.Add(new DataListColumn
                {
                    ColumnName = "RefGuid",
                    AliasName = "RefGuid",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RefId",
                    AliasName = "RefId",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "RequestTypeId",
                    AliasName = "RequestTypeId",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ApiTypeId",
                    AliasName = "ApiTypeId",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "StatusCode",
                    AliasName = "StatusCode",
                    DataTypeId = 3
                });
                // Code 4, the same code DataApiDataListProvider gives its dataapiid column.
                list.Add(new DataListColumn
                {
                    ColumnName = "DataApiId",
                    AliasName = "DataApiId",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ErrorCode",
                    AliasName = "ErrorCode",
                    DataTypeId = 1
                });
                // TotalCount, SuccessCount and ErrorCount are added together, all with code 3.
                list.Add(new DataListColumn
                {
                    ColumnName = "TotalCount",
                    AliasName = "TotalCount",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "SuccessCount",
                    AliasName = "SuccessCount",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "ErrorCount",
                    AliasName = "ErrorCount",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "UniqueId",
                    AliasName = "UniqueId",
                    DataTypeId = 1
                });
                // PkId uses code 4, while DataApiLogId, added next, uses 1, as ApiQueueId does in
                // ApiQueueDataListProvider.
                list.Add(new DataListColumn
                {
                    ColumnName = "PkId",
                    AliasName = "PkId",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "DataApiLogId",
                    AliasName = "DataApiLogId",
                    DataTypeId = 1
                });
                // Pairs 2, 3 and 4 follow the pattern of pair 1, a name entry then its value
                // entry, each code 1.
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
                return list;
            }
        }
    }
}
