/*
 * Declares the contracts and plain data shapes that describe data lists, data sources and data
 * APIs. IDataListProvider and IDataSourceProvider are read-only contracts that an implementer
 * fills in. DataList, DataApi, SettingOption and SettingValue are mutable records carrying the
 * same kind of data through public setters. BaseDataListProvider only supplies a default
 * DataSource value for subclasses. Nothing here reads a database. DataList and DataApi also exist
 * under the Requests namespace, so the namespace decides which one is meant.
 */
using System;
using System.Collections.Generic;
using Ellano.Platform.DataSources.Enums;
using Ellano.Platform.Forms.Providers;
using Ellano.Platform.Keys;

namespace Ellano.Platform.DataSources.Providers
{
    /// <summary>
    /// DataSource is a DataProvider value, the same enum that BaseDataListProvider returns, not a
    /// connection. DataListColumns uses the Requests column type, not the Infos one.
    /// </summary>
    public interface IDataListProvider
    {
        Package ClassPackage { get; }
        string DataListName { get; }
        string QueryString { get; }
        QueryType QueryType { get; }
        UniqueKey UniqueKey { get; }
        DataListType DataListType { get; }
        DataProvider DataSource { get; }
        string SearchColumns { get; }
        string ContactColumns { get; }
        string SortBy { get; }
        string Parameters { get; }
        bool IsStoredProcedure { get; }
        List<Requests.DataListColumn> DataListColumns { get; }
    }

    /// <summary>
    /// This class does not implement IDataListProvider. A subclass that also implements that
    /// interface inherits this public virtual DataSource as the interface member, and can override
    /// it to pick another provider.
    /// </summary>
    public abstract class BaseDataListProvider
    {
        public virtual DataProvider DataSource
        {
            // Every subclass gets Sql unless it overrides this property.
            get { return DataProvider.Sql; }
        }
    }

    public interface IDataSourceProvider
    {
        UniqueKey UniqueId { get; }
        Package ClassPackage { get; }
        DataProvider ProviderType { get; }
        string DataSourceProviderName { get; }
        List<SettingOption> Options { get; }
    }

    /// <summary>
    /// Values starts as an empty list, so values can be added straight away unless a caller has
    /// replaced the list with null.
    /// </summary>
    public class SettingOption
    {
        public UniqueKey UniqueId { get; set; }
        public string SettingName { get; set; }
        public List<SettingValue> Values { get; set; } = new List<SettingValue>();
    }

    public class SettingValue
    {
        public SettingValue(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        /// <summary>
        /// Returns the raw Value, so a SettingValue prints or joins as its text, and a null Value
        /// prints as null.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// DataListType and QueryType are plain ints here, while IDataListProvider exposes them as
    /// enums, so callers must map between the two forms.
    /// </summary>
    public class DataList
    {
        public string DataListName { get; set; }
        public int DataListType { get; set; }
        public UniqueKey UniqueId { get; set; }
        public long DataSourceId { get; set; }
        public string QueryString { get; set; }
        public int QueryType { get; set; }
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
    }

    /// <summary>
    /// ParamName1 to ParamName8 give a fixed set of eight named parameter slots. Report and Form
    /// hold whole exported objects, next to id fields such as FormUniqueId.
    /// </summary>
    public class DataApi
    {
        public UniqueKey DataApiUniqueId { get; set; }
        public string ApiName { get; set; }
        public string PackageName { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        public string InstalledAppUniqueId { get; set; }
        public ExecutionType ExecutionType { get; set; }
        public RequestType RequestType { get; set; }
        public UniqueKey MethodProviderUniqueId { get; set; }
        public string SystemName { get; set; }
        public string Description { get; set; }
        public string MappingJson { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public string ParamName3 { get; set; }
        public string ParamName4 { get; set; }
        public string ParamName5 { get; set; }
        public string ParamName6 { get; set; }
        public string ParamName7 { get; set; }
        public string ParamName8 { get; set; }
        public string StaticFilter { get; set; }
        public ApiType ApiType { get; set; }
        public bool HasIdValue { get; set; }
        public Analytics.Providers.Report Report { get; set; }
        public UniqueKey FormUniqueId { get; set; }
        public FormExport Form { get; set; }
    }
}
