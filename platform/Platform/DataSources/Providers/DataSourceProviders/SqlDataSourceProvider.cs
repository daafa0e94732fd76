/*
 * Describes the SQL data source provider: its unique key, the assembly-qualified type that loads
 * it, its DataProvider kind, its display name and one setting for choosing a query type. Each
 * property builds a new object on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers
{
    public class SqlDataSourceProvider : IDataSourceProvider
    {
        public UniqueKey UniqueId
        {
            get { return new UniqueKey("ellano_platform_datasourceproviders_sql"); }
        }

        public Package ClassPackage
        {
            // "Type, Assembly" form: the full type name, then the assembly name.
            get { return new Package("Ellano.Platform.DataSources.Providers.SqlDataSourceProvider, Ellano.Platform"); }
        }

        public DataProvider ProviderType
        {
            get { return DataProvider.Sql; }
        }

        public string DataSourceProviderName
        {
            get { return "Sql"; }
        }

        public List<SettingOption> Options
        {
            get
            {
                return new List<SettingOption>
                {
                    new SettingOption
                    {
                        UniqueId = new UniqueKey("ellano_platform_datasourceproviders_sql_querytype"),
                        SettingName = "Query Type",
                        Values = Enum.GetNames(typeof(QueryType)).Select(name => new SettingValue(name)).ToList()
                    }
                };
            }
        }
    }
}
