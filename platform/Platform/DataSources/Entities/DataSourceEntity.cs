/*
 * Maps three tables: data sources, data source providers referenced through DataSourceProviderId,
 * and settings per provider whose values are whole numbers. All three classes take caller-supplied
 * keys (DatabaseGeneratedOption.None). Each repeats its table and key column in both the
 * attributes and the __TableName and __PkColumn properties.
 */
using Ellano.Platform.Data;
using System.ComponentModel.DataAnnotations.Schema;


namespace Ellano.Platform.DataSources.Entities
{
    [Table("EllanoDataSources_DataSources")]
    [Audit(false)]
    class DataSourceEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// With DatabaseGeneratedOption.None, the database does not generate DataSourceId, so
        /// inserts need a value set first.
        /// </summary>
        [Column("DataSourceId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }
        public string DataSourceName { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceProviderId { get; set; }
        /// <summary>
        /// ProviderClass appears as a string here, on DataSourceProviderEntity and on
        /// DataListEntity. Each copy is stored independently.
        /// </summary>
        public string ProviderClass { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string UserDeviceId { get; set; }

        public string __TableName => "EllanoDataSources_DataSources";
        public string __PkColumn => "DataSourceId";
    }

    [Table("EllanoDataSources_DataSourceProviders")]
    [Audit(false)]
    class DataSourceProviderEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// The provider key is also caller-supplied, so it must be set before the row is inserted.
        /// </summary>
        [Column("DataSourceProviderId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        public string DataSourceProviderName { get; set; }
        public string UniqueId { get; set; }
        public long PluginSourceProviderId { get; set; }
        public string ProviderType { get; set; }
        public string ProviderClass { get; set; }

        public string __TableName => "EllanoDataSources_DataSourceProviders";
        public string __PkColumn => "DataSourceProviderId";
    }

    /// <summary>
    /// This table name is lower case in both the attribute and __TableName, unlike the mixed-case
    /// names of the other tables. The two copies have to stay identical.
    /// </summary>
    [Table("ellanodatasources_settings")]
    [Audit(false)]
    class DataSourceSettingEntity : BaseEntity, IEntity<long>
    {
        [Column("SettingId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        public string SettingName { get; set; }
        /// <summary>
        /// SettingValue is a long, so a setting here can only hold a whole number within the long
        /// range.
        /// </summary>
        public long SettingValue { get; set; }
        public long DataSourceProviderId { get; set; }

        public string __TableName => "ellanodatasources_settings";
        public string __PkColumn => "SettingId";
    }
}
