/*
 * Defines the data list over the data API definitions, joining each API row to its method provider
 * row through one hand-built SQL string. All properties return constants. DataSource is not
 * overridden, so the BaseDataListProvider value applies. The query yields 40 result columns, and
 * DataListColumns describes 13 of them, each under a name that appears in that select list.
 */
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.DataSources.Requests;
using Ellano.Platform.DataSources.Resources;
using Ellano.Platform.Keys;
using System.Collections.Generic;

namespace Ellano.Platform.DataSources.Providers.DataListProviders
{
    public class DataApiDataListProvider : BaseDataListProvider, IDataListProvider
    {
        public Package ClassPackage
        {
            get
            {
                // The string spells this class's full name and an assembly name in
                // assembly-qualified form, so it must follow any rename or namespace move of the
                // class; a new Package is built on each read.
                return new Package("Ellano.Platform.DataSources.Providers.DataListProviders.DataApiDataListProvider, Ellano.Platform.DataSources");
            }
        }

        public string DataListName
        {
            get
            {
                return "Data Api";
            }
        }

        /// <summary>
        /// The LEFT JOIN keeps every row of ellanodatasources_dataapis: an API with no matching
        /// methodproviderid still appears, with the b columns null. These are methodfullname,
        /// paramtypes, requestjson, systemname and methodprovideruniqueid. b.methodname and
        /// b.uniqueid are aliased because a.methodname and a.uniqueid are already selected; without
        /// the aliases the result would hold two columns of the same name. a.dataapiid is selected
        /// twice, the second time as pk_id.
        /// </summary>
        public string QueryString
        {
            get
            {
                // Each column after the first starts with a comma, and each clause starts with a
                // space, so tokens don't run together. For example, "a.statusid" + ",a.dataapiid
                // as pk_id" + " FROM" yields "a.statusid,a.dataapiid as pk_id FROM".
                return "SELECT " + 
                "a.dataapiid" + 
                ",a.uniqueid" + 
                ",a.apiname" + 
                ",a.packagename" + 
                ",a.appname" + 
                ",a.modulename" + 
                ",a.methodname" + 
                ",a.idvalue" + 
                ",a.methodproviderid" + 
                ",a.fromurl" + 
                ",a.description" + 
                ",a.installedappid" + 
                ",a.paramname1" + 
                ",a.paramname2" + 
                ",a.paramname3" + 
                ",a.paramname4" + 
                ",a.paramname5" + 
                ",a.paramname6" + 
                ",a.paramname7" + 
                ",a.paramname8" + 
                ",a.mappingjson" + 
                ",a.executiontypeid" + 
                ",b.methodname AS methodfullname" + 
                ",b.paramtypes" + 
                ",a.requesttypeid" + 
                ",b.requestjson" + 
                ",b.systemname" + 
                ",a.versionguid" + 
                ",a.staticfilter" + 
                ",a.isdefault" + 
                ",a.createddate" + 
                ",a.createdby" + 
                ",a.hasidvalue" + 
                ",a.apitypeid" + 
                ",b.uniqueid AS methodprovideruniqueid" + 
                ",a.enablelog" + 
                ",a.lastupdateddate" + 
                ",a.lastupdatedby" + 
                ",a.statusid" + 
                ",a.dataapiid as pk_id" + 
                " FROM" + 
                " ellanodatasources_dataapis a" + 
                " LEFT JOIN ellanodatasources_methodproviders b" + 
                " ON a.methodproviderid = b.methodproviderid";
            }
        }

        public QueryType QueryType
        {
            get
            {
                // Reported as Table even though QueryString here is a complete SELECT; in
                // ApiQueueDataListProvider the same value accompanies a bare table name.
                return QueryType.Table;
            }
        }

        public UniqueKey UniqueKey
        {
            get
            {
                return DataLists.DataApi;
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
        /// Searches by the API name, selected as a.apiname in the query.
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
        /// With Parameters null and IsStoredProcedure false below, the SELECT runs as written, with
        /// no values bound to it.
        /// </summary>
        public string SortBy
        {
            get
            {
                return "DataApiId";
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
        /// Builds a fresh list of 13 entries on each read, in the order added, with ColumnName
        /// equal to AliasName throughout. DataTypeId is 4 for the id and user columns, 7 for the
        /// two dates, 3 for statusid and 1 for the rest.
        /// </summary>
        public List<DataListColumn> DataListColumns
        {
            get
            {
                List<DataListColumn> list = new List<DataListColumn>();
                list.Add(new DataListColumn
                {
                    ColumnName = "dataapiid",
                    AliasName = "dataapiid",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "apiname",
                    AliasName = "apiname",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "packagename",
                    AliasName = "packagename",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "appname",
                    AliasName = "appname",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "modulename",
                    AliasName = "modulename",
                    DataTypeId = 1
                });
                // This is a.methodname; the method provider's name reaches the result only as
                // methodfullname, which this list does not include.
                list.Add(new DataListColumn
                {
                    ColumnName = "methodname",
                    AliasName = "methodname",
                    DataTypeId = 1
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "versionguid",
                    AliasName = "versionguid",
                    DataTypeId = 1
                });
                // pk_id holds the same value as dataapiid, since both come from a.dataapiid, and
                // it carries the same code 4.
                list.Add(new DataListColumn
                {
                    ColumnName = "pk_id",
                    AliasName = "pk_id",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "createddate",
                    AliasName = "createddate",
                    DataTypeId = 7
                });
                // createdby and lastupdatedby both use code 4, like the id columns, rather than
                // the text code 1.
                list.Add(new DataListColumn
                {
                    ColumnName = "createdby",
                    AliasName = "createdby",
                    DataTypeId = 4
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "lastupdateddate",
                    AliasName = "lastupdateddate",
                    DataTypeId = 7
                });
                list.Add(new DataListColumn
                {
                    ColumnName = "lastupdatedby",
                    AliasName = "lastupdatedby",
                    DataTypeId = 4
                });
                // statusid is the only entry here with code 3.
                list.Add(new DataListColumn
                {
                    ColumnName = "statusid",
                    AliasName = "statusid",
                    DataTypeId = 3
                });
                return list;
            }
        }
    }
}
