/*
 * Maps the tables that define a data list. These are the list itself, the rows tied to it by
 * DataListId (columns, tables with aliases, joins, conditions and child-list mappings), and
 * condition groups, which conditions reference through DataListConditionGroupId. Each class names
 * its table twice, in a [Table] attribute and in __TableName, and its key column twice, in
 * [Column] on __Id and in __PkColumn. The two copies match in every class here. Keys for
 * DataListEntity and DataListMappingEntity are supplied by the caller, and the other keys are
 * generated by the database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Ellano.Platform.Data;

namespace Ellano.Platform.DataSources.Entities
{
    [Table("EllanoDataSources_DataListColumns")]
    [Audit(false)]
    class DataListColumnEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// DatabaseGeneratedOption.Identity means the database assigns this key on insert, so a new
        /// row does not need one set beforehand.
        /// </summary>
        [Column("DataListColumnId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long DataListId { get; set; }
        /// <summary>
        /// A column refers to its document property and document type by long ids, not by names.
        /// </summary>
        public long DocPropertyId { get; set; }
        public long DocTypeId { get; set; }

        public string __TableName => "EllanoDataSources_DataListColumns";
        public string __PkColumn => "DataListColumnId";
    }

    [Table("EllanoDataSources_DataListConditionGroups")]
    [Audit(false)]
    class DataListConditionGroupEntity : BaseEntity, IEntity<long>
    {
        [Column("DataListConditionGroupId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long GroupId { get; set; }
        /// <summary>
        /// LogicalOperatorType is stored as a plain int, and no enum type limits its values here.
        /// </summary>
        public int LogicalOperatorType { get; set; }

        public string __TableName => "EllanoDataSources_DataListConditionGroups";
        public string __PkColumn => "DataListConditionGroupId";
    }

    [Table("EllanoDataSources_DataListConditions")]
    [Audit(false)]
    class DataListConditionsEntity : BaseEntity, IEntity<long>
    {
        [Column("DataListConditionId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long DataListId { get; set; }
        public long DocPropertyId { get; set; }
        /// <summary>
        /// ConditionType and RelationalOperatorType are ints, while ConditionValue is a string, so
        /// a typed value has to be held as text to be stored.
        /// </summary>
        public int ConditionType { get; set; }
        public string ConditionValue { get; set; }
        public long DataListConditionGroupId { get; set; }
        public int RelationalOperatorType { get; set; }

        public string __TableName => "EllanoDataSources_DataListConditions";
        public string __PkColumn => "DataListConditionId";
    }

    [Table("EllanoDataSources_DataLists")]
    [Audit(false)]
    class DataListEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means the caller must set DataListId before insert, unlike
        /// the identity keys of most child tables in this file.
        /// </summary>
        [Column("DataListId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }
        public string DataListName { get; set; }
        public int DataListTypeId { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceId { get; set; }
        public string QueryString { get; set; }
        public int QueryTypeId { get; set; }
        public string SearchColumns { get; set; }
        public string ContactColumns { get; set; }
        public string Parameters { get; set; }
        /// <summary>
        /// This date is nullable, so a list may have no starting date or next run date.
        /// TenureTypeId and TenureValue are non-nullable longs and default to 0.
        /// </summary>
        public DateTime? StartingDate { get; set; }
        public string TenureType { get; set; }
        public long TenureTypeId { get; set; }
        public long TenureValue { get; set; }
        public DateTime? NextRunDate { get; set; }
        /// <summary>
        /// The stored procedure name and flat table name each have a separate bool flag,
        /// IsStoredProcedure and IsFlatTable. Nothing in this class ties a flag to its name.
        /// </summary>
        public string StoredProcedureName { get; set; }
        public string FlatTableName { get; set; }
        public bool IsFlatTable { get; set; }
        public bool Scheduler { get; set; }
        public bool OnEvent { get; set; }
        public string SortBy { get; set; }
        public bool IsStoredProcedure { get; set; }
        public string ProviderClass { get; set; }

        public string __TableName => "EllanoDataSources_DataLists";
        public string __PkColumn => "DataListId";
    }

    [Table("EllanoDataSources_DataListJoins")]
    [Audit(false)]
    class DataListJoinEntity : BaseEntity, IEntity<long>
    {
        [Column("DataListJoinId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long DataListId { get; set; }
        /// <summary>
        /// Join sides are given by document property ids plus table alias names. JoinTypeId here is
        /// a long, whereas DataListMappingEntity.JoinType is a string.
        /// </summary>
        public long LeftDocPropertyId { get; set; }
        public long RightDocPropertyId { get; set; }
        public string LeftDocTableAliasName { get; set; }
        public string RightDocTableAliasName { get; set; }
        public long JoinTypeId { get; set; }

        public string __TableName => "EllanoDataSources_DataListJoins";
        public string __PkColumn => "DataListJoinId";
    }

    [Table("EllanoDataSources_DataListMapper")]
    [Audit(false)]
    class DataListMappingEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// This key is also caller-supplied (DatabaseGeneratedOption.None), like the DataListEntity
        /// key.
        /// </summary>
        [Column("DataListMappingId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }
        public long DataListId { get; set; }
        public long ChildDataListId { get; set; }
        /// <summary>
        /// The mapping links a list to a child list by column names held as strings, not by the
        /// DocPropertyId values used in DataListColumnEntity.
        /// </summary>
        public string DataListColumnName { get; set; }
        public string ChildDataListColumnName { get; set; }
        public string JoinType { get; set; }
        public string ChildDataListTextColumnName { get; set; }

        public string __PkColumn => "DataListMappingId";

        public string __TableName => "EllanoDataSources_DataListMapper";
    }


    [Table("EllanoDataSources_DataListTables")]
    [Audit(false)]
    class DataListTableEntity : BaseEntity, IEntity<long>
    {
        [Column("DataListTableId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity)]
        public long __Id { get; set; }
        public long DataListId { get; set; }
        public long DocTypeId { get; set; }
        /// <summary>
        /// AliasName is a free string, the same type as the LeftDocTableAliasName and
        /// RightDocTableAliasName fields of DataListJoinEntity.
        /// </summary>
        public string AliasName { get; set; }

        public string __TableName => "EllanoDataSources_DataListTables";
        public string __PkColumn => "DataListTableId";
    }
}
