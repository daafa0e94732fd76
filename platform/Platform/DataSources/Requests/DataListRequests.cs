/*
 * Request records for building and saving data lists. DataList carries the list's settings plus a
 * Query that gathers its columns, tables, joins and condition groups. The other classes are single
 * rows for tables, columns, joins, conditions, data sources and source settings. All derive from
 * BaseRequest and hold no logic. The collections in Query start empty, while
 * DataListsConditionGroup.Conditions starts null.
 */
using System;
using System.Collections.Generic;
using Ellano.Platform.Data;

namespace Ellano.Platform.DataSources.Requests
{
    /// <summary>
    /// QueryRequest starts as an empty Query, so its lists can be appended to at once. Compared
    /// with Providers.DataList, the type ids are named ...TypeId here, and SearchColumns, SortBy,
    /// Parameters, OnEvent, IsStoredProcedure and ProviderClass are absent.
    /// </summary>
    public class DataList : BaseRequest
    {
        public long DataListId { get; set; }
        public string DataListName { get; set; }
        public int DataListTypeId { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceId { get; set; }
        public string QueryString { get; set; }
        public int QueryTypeId { get; set; }
        public string ContactColumns { get; set; }
        public DateTime? StartingDate { get; set; }
        public string TenureType { get; set; }
        public long TenureTypeId { get; set; }
        public long TenureValue { get; set; }
        public DateTime? NextRunDate { get; set; }
        public string StoredProcedureName { get; set; }
        public string FlatTableName { get; set; }
        public bool IsFlatTable { get; set; }
        public bool Scheduler { get; set; }
        public Query QueryRequest { get; set; } = new Query();
    }

    /// <summary>
    /// These lists hold the Infos types, not the same-named row classes in this namespace, so rows
    /// of one kind must be converted before they can go into the other.
    /// </summary>
    public class Query : BaseRequest
    {
        public List<Infos.DataListColumn> DocProperties { get; set; } = new List<Infos.DataListColumn>();
        public List<Infos.DataListTable> DocTables { get; set; } = new List<Infos.DataListTable>();
        public List<Infos.DataListJoin> DataListJoins { get; set; } = new List<Infos.DataListJoin>();
        public List<Infos.DataListConditionGroup> ConditionGroups { get; set; } = new List<Infos.DataListConditionGroup>();
        public List<long> DocTypeIds { get; set; } = new List<long>();
    }

    public class DataListTable : BaseRequest
    {
        public long DataListTableId { get; set; }
        public long DataListId { get; set; }
        public long DocTypeId { get; set; }
        public string AliasName { get; set; }
    }

    public class DataListColumn : BaseRequest
    {
        public long DataListColumnId { get; set; }
        public long DataListId { get; set; }
        public long DocPropertyId { get; set; }
        public long DocTypeId { get; set; }
        public string ColumnName { get; set; }
        public string AliasName { get; set; }
        public int DataTypeId { get; set; }
    }

    /// <summary>
    /// A join links two doc properties by id, and names each side's table by alias string rather
    /// than by DataListTableId.
    /// </summary>
    public class DataListJoin : BaseRequest
    {
        public long DataListJoinId { get; set; }
        public long DataListId { get; set; }
        public long LeftDocPropertyId { get; set; }
        public long RightDocPropertyId { get; set; }
        public string LeftDocTableAliasName { get; set; }
        public string RightDocTableAliasName { get; set; }
        public long JoinTypeId { get; set; }
    }

    /// <summary>
    /// Conditions has no initializer, so it is null until set, unlike the lists in Query. Its
    /// element type is Infos.DataListCondition, not DataListsCondition.
    /// </summary>
    public class DataListsConditionGroup : BaseRequest
    {
        public long DataListConditionGroupId { get; set; }
        public long GroupId { get; set; }
        public string LogicalOperatorType { get; set; }
        public List<Infos.DataListCondition> Conditions { get; set; }
    }

    public class DataListsCondition : BaseRequest
    {
        public long DataListConditionId { get; set; }
        public long DataListId { get; set; }
        public long DocPropertyId { get; set; }
        public long DataListConditionGroupId { get; set; }
        public int ConditionType { get; set; }
        public string ConditionValue { get; set; }
        public int RelationalOperatorType { get; set; }
    }

    /// <summary>
    /// Points at its provider through DataSourceProviderId. The login values are ordinary string
    /// properties.
    /// </summary>
    public class DataSource : BaseRequest
    {
        public long DataSourceId { get; set; }
        public string DataSourceName { get; set; }
        public long DataSourceProviderId { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string UserDeviceId { get; set; }
    }

    /// <summary>
    /// SettingValue is a long here, while in the Providers namespace SettingValue is a class that
    /// wraps a string.
    /// </summary>
    public class DataSourceSetting : BaseRequest
    {
        public long SettingId { get; set; }
        public string SettingName { get; set; }
        public long SettingValue { get; set; }
        public long DataSourceProviderId { get; set; }
    }
}
