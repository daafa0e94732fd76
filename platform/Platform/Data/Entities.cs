/*
 * Declares the shapes the repository works with: entity key and table metadata, the shared audit
 * and tenant columns, and option objects for generic get and delete calls.
 */
namespace Ellano.Platform.Data
{
    using System;
    using Ellano.Data.Sql;

    [AttributeUsage(AttributeTargets.Class)]
    public class AuditAttribute : Attribute
    {
        public AuditAttribute(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; private set; }
    }

    /// <summary>
    /// Repository reads __Id, __TableName and __PkColumn by reflection on the concrete type. It
    /// skips every property whose name starts with __ when writing columns.
    /// </summary>
    public interface IEntity<T>
    {
        T __Id { get; set; }
        string __TableName { get; }
        string __PkColumn { get; }
    }

    public abstract class BaseEntity
    {
        /// <summary>
        /// Decides whether Save inserts or updates. Repository sets it back to false after a
        /// successful insert.
        /// </summary>
        public bool __IsNewEntity { get; set; }
        public long tenantid { get; set; }
        public long createdby { get; set; }
        public DateTime? createddate { get; set; }
        public long lastupdatedby { get; set; }
        public DateTime? lastupdateddate { get; set; }
        public int statusid { get; set; }
        public string versionguid { get; set; }
    }

    public interface IInfo
    {
        Select GetQuery();
    }

    public abstract class NBaseInfo
    {
    }

    public interface ICommonBaseInfo
    {
    }

    public class EntityOptions
    {
        public object Id { get; set; }
        public string PkColumn { get; set; }
        public string TableName { get; set; }
    }

    public class GetOptions
    {
        public string TableName { get; set; }
        public System.Collections.Generic.List<string> Columns { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
