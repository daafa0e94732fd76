/*
 * Describes the data list over the data list definitions table, whose column names mirror the
 * properties each provider in this folder returns: searchcolumns, contactcolumns, sortby,
 * parameters, isstoredprocedure, querytypeid, datasourceid. QueryString selects every column of
 * ellanodatasources_datalists, and the list is searched and sorted by DataListName. DataSource is
 * not overridden, so the BaseDataListProvider value applies. DataListColumns names 23 columns with
 * empty aliases and builds a new list on each read.
 */
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;
using System.Collections.Generic;

namespace Ellano.Platform.DataSources.Providers.DataListProviders
{
    public class DataListBuilderDataListProvider : BaseDataListProvider, IDataListProvider
    {
        public Package ClassPackage
        {
            get
            {
                // The string spells this class's full name and an assembly name in
                // assembly-qualified form, so it must follow any rename or namespace move of the
                // class; a new Package is built on each read.
                return new Package("Ellano.Platform.DataSources.Providers.DataListProviders.DataListBuilderDataListProvider, Ellano.Platform.DataSources");
            }
        }

        public string DataListName
        {
            get
            {
                return "DataListBuilder";
            }
        }

        public string QueryString
        {
            get
            {
                // select * returns whatever columns the table holds when the query runs; the SQL
                // does not refer to DataListColumns, so a column added to the table comes back in
                // results while the list below stays fixed.
                return "select * from ellanodatasources_datalists";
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
                // The key is DataLists.DataList, not a key spelled after DataListName's
                // "DataListBuilder".
                return DataLists.DataList;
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
        /// SearchColumns and SortBy both name DataListName, which the column list spells
        /// datalistname.
        /// </summary>
        public string SearchColumns
        {
            get
            {
                return "DataListName";
            }
        }

        public string ContactColumns
        {
            get
            {
                return "CreatedBy";
            }
        }

        public string SortBy
        {
            get
            {
                return "DataListName";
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
        /// Builds a fresh list of 23 entries on each read, each with AliasName set to an empty
        /// string, unlike the other providers here, where the alias repeats the column name. Codes:
        /// 4 for datalistid, querytypeid and datasourceid; 3 for datalisttypeid; 2 for eight
        /// columns; 9 for four columns; 1 for the other seven. Codes 2 and 9 occur in no other list
        /// in this folder, and code 7 does not occur here.
        /// </summary>
        public List<DataListColumn> DataListColumns
        {
            get
            {
                List<DataListColumn> list = new List<DataListColumn>();
                list.Add(new DataListColumn
                {
                    ColumnName = "datalistid",
                    AliasName = "",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "datalistname",
                    AliasName = "",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "datalisttypeid",
                    AliasName = "",
                    DataTypeId = 3
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "uniqueid",
                    AliasName = "",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "listhtml",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "jsfilepath",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "searchcolumns",
                    AliasName = "",
                    DataTypeId = 1
                });
                // contactcolumns is code 2, while searchcolumns and sortby, added around it, are
                // code 1.
                list.Add(new DataListColumn
                {
                    ColumnName = "contactcolumns",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "sortby",
                    AliasName = "",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "js",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "parameters",
                    AliasName = "",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "providerclass",
                    AliasName = "",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "objectname",
                    AliasName = "",
                    DataTypeId = 1
                });
                // One of the four code-9 entries, with isflattable, scheduler and onevent.
                list.Add(new DataListColumn
                {
                    ColumnName = "isstoredprocedure",
                    AliasName = "",
                    DataTypeId = 9
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "storedprocedurename",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "flattablename",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "isflattable",
                    AliasName = "",
                    DataTypeId = 9
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "scheduler",
                    AliasName = "",
                    DataTypeId = 9
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "onevent",
                    AliasName = "",
                    DataTypeId = 9
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "groupby",
                    AliasName = "",
                    DataTypeId = 2
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "orderby",
                    AliasName = "",
                    DataTypeId = 2
                });
                // querytypeid and datasourceid close the list with code 4 and correspond by name
                // to the QueryType and DataSource properties.
                list.Add(new DataListColumn
                {
                    ColumnName = "querytypeid",
                    AliasName = "",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "datasourceid",
                    AliasName = "",
                    DataTypeId = 4
                });
                return list;
            }
        }
    }
}
