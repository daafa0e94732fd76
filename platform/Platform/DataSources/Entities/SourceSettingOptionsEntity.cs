/*
 * Maps one setting option row, stored in an EllanoNavigation_ table although the class sits in the
 * DataSources namespace. The key is supplied by the caller (DatabaseGeneratedOption.None).
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Ellano.Platform.Data;

namespace Ellano.Platform.DataSources.Entities
{
    [Table("EllanoNavigation_SourceSettingOptions")]
    [Audit(false)]
    class SourceSettingOptionsEntity : BaseEntity, IEntity<long>
    {
        [Column("SourceSettingOptionId")]
        [System.ComponentModel.DataAnnotations.Key]
        [DatabaseGenerated(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        public string SettingName { get; set; }
        /// <summary>
        /// Value is a string, unlike the long DataSourceSettingEntity.SettingValue, so non-numeric
        /// options fit. ServiceProviderId is a string while DataSourceProviderId is a long.
        /// </summary>
        public string Value { get; set; }
        public string UniqueId { get; set; }
        public long DataSourceProviderId { get; set; }
        public string ServiceProviderId { get; set; }

        public string __TableName => "EllanoNavigation_SourceSettingOptions";
        public string __PkColumn => "SourceSettingOptionId";
    }
}
