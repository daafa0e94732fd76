/*
 * Row types for data APIs, method providers, API call logs, log items and queue items, plus an
 * options bag for one API call. Each IInfo type's GetQuery returns a Select over its table whose
 * columns, or aliases, match the type's property names, so rows can be mapped by name. Each nested
 * Property enum lists a subset of the type's properties. DataApi joins its table to method
 * providers so one query returns both the API settings and its provider method.
 */
using System;
using System.Collections.Generic;
using Ellano.Data.Sql;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Requests;

namespace Ellano.Platform.DataSources.Infos
{
    public class DataApi : IInfo
    {
        /// <summary>
        /// Names match properties of this class; only these members are listed.
        /// </summary>
        public enum Property { DataApiId, UniqueId, PackageName, AppName, ModuleName, MethodName, RequestTypeId, HasIdValue, InstalledAppId }

        public long DataApiId { get; set; }
        public string UniqueId { get; set; }
        public string ApiName { get; set; }
        public string PackageName { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        /// <summary>
        /// Held as a string, unlike the numeric ids.
        /// </summary>
        public string IdValue { get; set; }
        public long MethodProviderId { get; set; }
        public string FromUrl { get; set; }
        public string Description { get; set; }
        public long InstalledAppId { get; set; }
        public string ParamName1 { get; set; }
        public string ParamName2 { get; set; }
        public string ParamName3 { get; set; }
        public string ParamName4 { get; set; }
        public string ParamName5 { get; set; }
        public string ParamName6 { get; set; }
        public string ParamName7 { get; set; }
        public string ParamName8 { get; set; }
        public string MappingJson { get; set; }
        /// <summary>
        /// Holds an ExecutionType code; 1 covers both Method and Customize.
        /// </summary>
        public int ExecutionTypeId { get; set; }
        public string MethodFullName { get; set; }
        public string ParamTypes { get; set; }
        /// <summary>
        /// Holds a RequestType code (2 to 5).
        /// </summary>
        public int RequestTypeId { get; set; }
        public string RequestJson { get; set; }
        public string SystemName { get; set; }
        public string StaticFilter { get; set; }
        public bool IsDefault { get; set; }
        public bool HasIdValue { get; set; }
        public int ApiTypeId { get; set; }
        public string MethodProviderUniqueId { get; set; }
        public bool EnableLog { get; set; }
        public string FormName { get; set; }
        public string FormUniqueId { get; set; }
        public string ReportName { get; set; }
        public string ReportUniqueId { get; set; }

        public Select GetQuery()
        {
            // A left join keeps APIs that have no method provider, with the b.* columns then null;
            // b.methodname is aliased to methodfullname so it does not clash with a.methodname.
            // FormName, FormUniqueId, ReportName and ReportUniqueId are not selected, so rows from
            // this query leave them at their defaults.
            return new Select("ellanodatasources_dataapis a left join ellanodatasources_methodproviders b on a.methodproviderid = b.methodproviderid")
                .Columns("a.dataapiid", "a.uniqueid", "a.apiname", "a.packagename", "a.appname", "a.modulename", "a.methodname", "a.idvalue",
                    "a.methodproviderid", "a.fromurl", "a.description", "a.installedappid", "a.paramname1", "a.paramname2", "a.paramname3",
                    "a.paramname4", "a.paramname5", "a.paramname6", "a.paramname7", "a.paramname8", "a.mappingjson", "a.executiontypeid",
                    "b.methodname as methodfullname", "b.paramtypes", "a.requesttypeid", "b.requestjson", "b.systemname", "a.staticfilter",
                    "a.isdefault", "a.hasidvalue", "a.apitypeid", "b.uniqueid as methodprovideruniqueid", "a.enablelog");
        }
    }

    public class MethodProvider : IInfo
    {
        public enum Property { MethodProviderId, UniqueId, MethodName, SystemName, RequestTypeId }

        public long MethodProviderId { get; set; }
        public string UniqueId { get; set; }
        public string MethodName { get; set; }
        public string ParamTypes { get; set; }
        public int RequestTypeId { get; set; }
        public string SystemName { get; set; }
        public string RequestJson { get; set; }

        public Select GetQuery()
        {
            return new Select("ellanodatasources_methodproviders").Columns("MethodProviderId", "UniqueId", "MethodName", "ParamTypes", "RequestTypeId", "SystemName", "RequestJson");
        }
    }

    /// <summary>
    /// Groups the values for one API call: parameter types with their values, the get or set
    /// options, and the target method and tenant.
    /// </summary>
    public class DataApiOptions
    {
        /// <summary>
        /// Paired by position with RequestParameters.
        /// </summary>
        public List<Type> ParamTypes { get; set; }
        public List<object> RequestParameters { get; set; }
        public SetApiOptions SetOptions { get; set; }
        public GetApiOptions GetOptions { get; set; }
        public string MethodFullName { get; set; }
        public int RequestTypeId { get; set; }
        public long TenantId { get; set; }
        public string ApiName { get; set; }
        public bool EnableLog { get; set; }
        public int ApiTypeId { get; set; }
        public long DataApiId { get; set; }
        public Dictionary<string, object> AliasNames { get; set; }
        public object DataTypes { get; set; }
        public object Constructor { get; set; }
    }

    public class DataApiLog : IInfo
    {
        public enum Property { DataApiLogId, DataApiId, RefId, StatusCode }

        /// <summary>
        /// Reused by GetQuery so the table name is written in one place.
        /// </summary>
        public string __TableName => "EllanoDataSources_DataApiLog";

        /// <summary>
        /// A string key, unlike DataApiId, which is numeric.
        /// </summary>
        public string DataApiLogId { get; set; }
        public long DataApiId { get; set; }
        public string ApiName { get; set; }
        public string RequestUrl { get; set; }
        public string RequestObject { get; set; }
        public int StatusCode { get; set; }
        public string Status { get; set; }
        public string ResponseObject { get; set; }
        public string ExceptionMessage { get; set; }
        public string Identity { get; set; }
        public int ApiTypeId { get; set; }
        public int RequestTypeId { get; set; }
        public string Parameters { get; set; }
        public string IdValue { get; set; }
        public long RefId { get; set; }
        public long PkId { get; set; }
        public string RemotePkId { get; set; }
        public long UniqueId { get; set; }
        public DateTime? createddate { get; set; }

        public Select GetQuery()
        {
            // Identity is bracketed because IDENTITY is a reserved word in T-SQL; the property
            // keeps the plain name.
            return new Select(__TableName).Columns("DataApiLogId", "DataApiId", "ApiName", "RequestUrl", "RequestObject", "StatusCode", "Status", "ResponseObject",
                "ExceptionMessage", "[Identity]", "ApiTypeId", "RequestTypeId", "Parameters", "IdValue", "RefId", "PkId", "RemotePkId", "UniqueId", "createddate");
        }
    }

    public class ApiLogItem : IInfo
    {
        public enum Property { ApiLogItemId, DataApiLogId, RefId }

        public string __TableName => "EllanoDataSources_ApiLogItems";

        public string ApiLogItemId { get; set; }
        /// <summary>
        /// A string, so it matches DataApiLog.DataApiLogId.
        /// </summary>
        public string DataApiLogId { get; set; }
        public long DataApiId { get; set; }
        public string ApiName { get; set; }
        public string RequestObject { get; set; }
        public string ResponseObject { get; set; }
        public string ExceptionMessage { get; set; }
        public int StatusCode { get; set; }
        public string Status { get; set; }
        public long PkId { get; set; }
        public string RemotePkId { get; set; }
        public long RefId { get; set; }
        public DateTime? createddate { get; set; }

        public Select GetQuery()
        {
            return new Select(__TableName).Columns("ApiLogItemId", "DataApiLogId", "DataApiId", "ApiName", "RequestObject", "ResponseObject", "ExceptionMessage",
                "StatusCode", "Status", "PkId", "RemotePkId", "RefId", "createddate");
        }
    }

    public class ApiQueue : IInfo
    {
        public enum Property { ApiQueueId, ApiStatusId }

        /// <summary>
        /// Lives under the integrations table prefix rather than the data sources one.
        /// </summary>
        public string __TableName => "EllanoIntegrations_ApiQueueItems";

        public string ApiQueueId { get; set; }
        public string MethodName { get; set; }
        /// <summary>
        /// Holds an ApiStatus code: 1 in queue, 2 in progress, 3 completed, 4 failed.
        /// </summary>
        public int ApiStatusId { get; set; }
        public string ApiStatus { get; set; }
        public string ResponseStatus { get; set; }
        public string Identity { get; set; }
        public string RequestObject { get; set; }
        public DateTime? createddate { get; set; }

        public Select GetQuery()
        {
            // Identity is bracketed for the same reserved-word reason as in DataApiLog.
            return new Select(__TableName).Columns("ApiQueueId", "MethodName", "ApiStatusId", "ApiStatus", "ResponseStatus", "[Identity]", "RequestObject", "createddate");
        }
    }
}
