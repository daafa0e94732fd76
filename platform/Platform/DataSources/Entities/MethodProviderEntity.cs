/*
 * Maps one row of EllanoDataSources_MethodProviders with a long key. It has no mapping attributes,
 * so the table and key column are named only by __TableName and __PkColumn.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Ellano.Platform.Data;


namespace Ellano.Platform.DataSources.Entities
{
    [Audit(false)]
  class  MethodProviderEntity : BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public string UniqueId { get; set; }
        public string MethodName { get; set; }
        /// <summary>
        /// ParamTypes and RequestJson are free-form strings, and this class does no parsing of
        /// them.
        /// </summary>
        public string ParamTypes { get; set; }
        public int RequestTypeId { get; set; }
        public string SystemName { get; set; }
        public string RequestJson { get; set; }

        public string __TableName => "EllanoDataSources_MethodProviders";
        public string __PkColumn => "MethodProviderId";
    }
}
