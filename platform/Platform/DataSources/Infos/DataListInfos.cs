/*
 * Row types for data lists and their parts (columns, tables, joins, condition groups and
 * conditions), data sources, their providers and settings, plus a query result holder. Each
 * GetQuery returns a Select whose columns or aliases match the property names, so rows map by
 * name. Several queries join the form document type and property tables, so each row carries
 * readable table and column names beside the ids. Condition codes are turned into words in SQL
 * through case expressions.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Ellano.Data.Sql;
using Ellano.Platform.Data;

namespace Ellano.Platform.DataSources.Infos
{
    /// <summary>
    /// One data list definition; GetQuery selects every property straight from the data lists
    /// table.
    /// </summary>
    public class DataList : IInfo
    {
        public enum Property { DataListId, UniqueId, DataListName }

        public long DataListId { get; set; }
        public string DataListName { get; set; }
        public int DataListTypeId { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceId { get; set; }
        public string QueryString { get; set; }
        /// <summary>
        /// Holds a QueryType code: 1 builder, 2 table, 3 table name.
        /// </summary>
        public int QueryTypeId { get; set; }
        public string SearchColumns { get; set; }
        public string ContactColumns { get; set; }
        public string Parameters { get; set; }
        public DateTime? StartingDate { get; set; }
        public string TenureType { get; set; }
        public long TenureTypeId { get; set; }
        public long TenureValue { get; set; }
        public DateTime? NextRunDate { get; set; }
        public string StoredProcedureName { get; set; }
        public string FlatTableName { get; set; }
        public bool IsFlatTable { get; set; }
        public bool Scheduler { get; set; }
        public bool OnEvent { get; set; }
        public string SortBy { get; set; }
        public bool IsStoredProcedure { get; set; }
        public string ProviderClass { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoDataSources_DataLists").Columns("DataListId", "DataListName", "DataListTypeId", "UniqueId", "DataSourceId", "QueryString",
                "QueryTypeId", "SearchColumns", "ContactColumns", "Parameters", "StartingDate", "TenureType", "TenureTypeId", "TenureValue", "NextRunDate",
                "StoredProcedureName", "FlatTableName", "IsFlatTable", "Scheduler", "OnEvent", "SortBy", "IsStoredProcedure", "ProviderClass");
        }
    }

    /// <summary>
    /// Inner joins mean a column whose document property or type row is missing is left out.
    /// </summary>
    public class DataListColumn : IInfo
    {
        public enum Property { DataListId }

        public long DataListColumnId { get; set; }
        public long DataListId { get; set; }
        public long DocPropertyId { get; set; }
        public long DocTypeId { get; set; }
        public string DocPropertyName { get; set; }
        public string DocTypeTableName { get; set; }

        public Select GetQuery()
        {
            // The property's own DocTypeId is selected, and d.TableName is aliased to
            // DocTypeTableName.
            return new Select("EllanoDataSources_DataListColumns c join EllanoForms_DocProperties p on p.DocPropertyId = c.DocPropertyId join EllanoForms_DocTypes d on d.DocTypeId = p.DocTypeId")
                .Columns("c.DataListColumnId", "c.DataListId", "c.DocPropertyId", "p.DocTypeId", "p.DocPropertyName", "d.TableName as DocTypeTableName");
        }
    }

    public class DataListTable : IInfo
    {
        public enum Property { DataListId }

        public long DataListTableId { get; set; }
        public long DataListId { get; set; }
        public long DocTypeId { get; set; }
        public string AliasName { get; set; }
        public string DocTypeTableName { get; set; }

        public Select GetQuery()
        {
            // Adds the physical table name of the document type next to the list's alias for it.
            return new Select("EllanoDataSources_DataListTables t join EllanoForms_DocTypes d on d.DocTypeId = t.DocTypeId")
                .Columns("t.DataListTableId", "t.DataListId", "t.DocTypeId", "t.AliasName", "d.TableName as DocTypeTableName");
        }
    }

    public class DataListJoin : IInfo
    {
        public enum Property { DataListId }

        public long DataListJoinId { get; set; }
        public long DataListId { get; set; }
        public long LeftDocPropertyId { get; set; }
        public long RightDocPropertyId { get; set; }
        public long JoinTypeId { get; set; }
        public string LeftDocTableName { get; set; }
        public string LeftDocPropertyName { get; set; }
        public string RightDocTableName { get; set; }
        public string RightDocPropertyName { get; set; }

        public Select GetQuery()
        {
            // The property and type tables are joined twice, lp/ld for the left side and rp/rd for
            // the right, so each join row carries both table and column names.
            return new Select("EllanoDataSources_DataListJoins j join EllanoForms_DocProperties lp on lp.DocPropertyId = j.LeftDocPropertyId"
                + " join EllanoForms_DocTypes ld on ld.DocTypeId = lp.DocTypeId join EllanoForms_DocProperties rp on rp.DocPropertyId = j.RightDocPropertyId"
                + " join EllanoForms_DocTypes rd on rd.DocTypeId = rp.DocTypeId")
                .Columns("j.DataListJoinId", "j.DataListId", "j.LeftDocPropertyId", "j.RightDocPropertyId", "j.JoinTypeId", "ld.TableName as LeftDocTableName",
                    "lp.DocPropertyName as LeftDocPropertyName", "rd.TableName as RightDocTableName", "rp.DocPropertyName as RightDocPropertyName");
        }
    }

    public class DataListConditionGroup : IInfo
    {
        public enum Property { DataListId }

        public long DataListConditionGroupId { get; set; }
        public long DataListId { get; set; }
        public long GroupId { get; set; }
        public string LogicalOperatorType { get; set; }
        /// <summary>
        /// Not filled by GetQuery; the conditions must be loaded separately.
        /// </summary>
        public List<DataListCondition> Conditions { get; set; }

        public Select GetQuery()
        {
            // The inner join with conditions plus Distinct returns one row per group and data
            // list, so a group with no conditions is not returned; DataListId comes from the
            // conditions. The case turns code 1 into 'and', 2 into 'or', and any other value into
            // NULL.
            return new Select("EllanoDataSources_DataListConditionGroups g join EllanoDataSources_DataListConditions c on c.DataListConditionGroupId = g.DataListConditionGroupId")
                .Columns("g.DataListConditionGroupId", "c.DataListId", "g.GroupId", "case g.LogicalOperatorType when 1 then 'and' when 2 then 'or' end as LogicalOperatorType")
                .Distinct();
        }
    }

    public class DataListCondition : IInfo
    {
        public enum Property { DataListConditionGroupId }

        public long DataListConditionId { get; set; }
        public long DataListId { get; set; }
        public long DataListConditionGroupId { get; set; }
        public long DocPropertyId { get; set; }
        public string ConditionType { get; set; }
        public string ConditionValue { get; set; }
        public string RelationalOperatorType { get; set; }

        public Select GetQuery()
        {
            // Codes become words: ConditionType 1 'and', 2 'or'; RelationalOperatorType only 1
            // 'equal'. Any other code yields NULL, which maps to a null string.
            return new Select("EllanoDataSources_DataListConditions").Columns("DataListConditionId", "DataListId", "DataListConditionGroupId", "DocPropertyId",
                "case ConditionType when 1 then 'and' when 2 then 'or' end as ConditionType", "ConditionValue",
                "case RelationalOperatorType when 1 then 'equal' end as RelationalOperatorType");
        }
    }

    public class DataSource : IInfo
    {
        public enum Property { DataSourceId, UniqueId, DataSourceProviderId }

        public long DataSourceId { get; set; }
        public string DataSourceName { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceProviderId { get; set; }
        public string ProviderClass { get; set; }
        public string UserId { get; set; }
        public string UserDeviceId { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoDataSources_DataSources").Columns("DataSourceId", "DataSourceName", "UniqueId", "DataSourceProviderId", "ProviderClass", "UserId", "UserDeviceId");
        }
    }

    public class DataSourceProvider : IInfo
    {
        public enum Property { DataSourceProviderId, UniqueId }

        public long DataSourceProviderId { get; set; }
        public string DataSourceProviderName { get; set; }
        public string UniqueId { get; set; }
        public string ProviderType { get; set; }
        public string ProviderClass { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoDataSources_DataSourceProviders").Columns("DataSourceProviderId", "DataSourceProviderName", "UniqueId", "ProviderType", "ProviderClass");
        }
    }

    public class DataSourceSetting : IInfo
    {
        public enum Property { SettingId, DataSourceProviderId }

        public long SettingId { get; set; }
        public string SettingName { get; set; }
        /// <summary>
        /// Stored as a number, not text.
        /// </summary>
        public long SettingValue { get; set; }
        public long DataSourceProviderId { get; set; }

        public Select GetQuery()
        {
            return new Select("ellanodatasources_settings").Columns("SettingId", "SettingName", "SettingValue", "DataSourceProviderId");
        }
    }

    public class SourceSettingOption : IInfo
    {
        public enum Property { SourceSettingOptionId, UniqueId, DataSourceProviderId, Value }

        public long SourceSettingOptionId { get; set; }
        public string SettingName { get; set; }
        /// <summary>
        /// Text value, unlike DataSourceSetting.SettingValue.
        /// </summary>
        public string Value { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceProviderId { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoNavigation_SourceSettingOptions").Columns("SourceSettingOptionId", "SettingName", "Value", "UniqueId", "DataSourceProviderId");
        }
    }

    /// <summary>
    /// Holds a built query string together with dynamic data whose members are set at run time.
    /// </summary>
    public class Query
    {
        public string QueryString { get; set; }
        public ExpandoObject QueryData { get; set; }
    }
}
