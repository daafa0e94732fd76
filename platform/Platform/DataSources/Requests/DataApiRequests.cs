/*
 * Request shapes for the data API feature. DataApi and MethodProvider are the records that are
 * saved. GetApiOptions, SetApiOptions and DeleteApiOptions are the option bags passed when
 * reading, writing or deleting rows. DataApiLog and ApiQueue are the log and queue records for
 * calls. ApiData is a string-keyed map of field values that converts implicitly to and from
 * ExpandoObject, so dynamic objects can be passed where ApiData is expected. Validate on DataApi
 * is the only check here, and it tests just two fields.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json.Serialization;
using Ellano.Platform.Data;
using Microsoft.AspNetCore.Http;

namespace Ellano.Platform.DataSources.Requests
{
    /// <summary>
    /// Unlike Providers.DataApi, this holds numeric ids (DataApiId, MethodProviderId,
    /// InstalledAppId) and int type ids instead of enums and UniqueKey values.
    /// </summary>
    public class DataApi : BaseRequest
    {
        public long DataApiId { get; set; }
        public string UniqueId { get; set; }
        public string ApiName { get; set; }
        public string PackageName { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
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
        public int ExecutionTypeId { get; set; }
        public int RequestTypeId { get; set; }
        public string StaticFilter { get; set; }
        public bool IsDefault { get; set; }
        public bool HasIdValue { get; set; }
        public int ApiTypeId { get; set; }
        public bool EnableLog { get; set; }

        /// <summary>
        /// The request argument is not read. If ApiName or UniqueId is null, empty or whitespace,
        /// the result is a ValidationError with code "1". For example, ApiName " " fails whatever
        /// UniqueId holds. The method name, the parameter names and MappingJson are not checked.
        /// </summary>
        public ActionResponse Validate(ActionRequest request)
        {
            if (string.IsNullOrWhiteSpace(ApiName) || string.IsNullOrWhiteSpace(UniqueId))
                return new ActionResponse { Code = "1", Message = "ApiName and UniqueId are required", Status = ResponseStatus.ValidationError };
            return ActionResponse.CreateSuccessResponse("Valid");
        }
    }

    public class MethodProvider : BaseRequest
    {
        public string UniqueId { get; set; }
        public string MethodName { get; set; }
        public string ParamTypes { get; set; }
        public int RequestTypeId { get; set; }
        public string SystemName { get; set; }
        public string RequestJson { get; set; }
    }

    /// <summary>
    /// Keys use Dictionary's default comparer, so they are case-sensitive: "Name" and "name" are
    /// two separate entries.
    /// </summary>
    public class ApiData : Dictionary<string, object>
    {
        public ApiData()
        {
        }

        /// <summary>
        /// Copies every pair from values into this dictionary. A null values throws
        /// ArgumentNullException from the base constructor.
        /// </summary>
        public ApiData(IDictionary<string, object> values) : base(values)
        {
        }

        /// <summary>
        /// Builds a new ExpandoObject and copies each pair through its IDictionary view. The values
        /// themselves are not cloned, so nested objects are shared between the two. A null ApiData
        /// gives null, not an empty object.
        /// </summary>
        public static implicit operator ExpandoObject(ApiData data)
        {
            if (data == null) return null;
            var expando = new ExpandoObject();
            foreach (var item in data)
                ((IDictionary<string, object>)expando)[item.Key] = item.Value;
            return expando;
        }

        /// <summary>
        /// ExpandoObject implements IDictionary&lt;string, object&gt;, so it feeds the copying
        /// constructor directly. The null check returns null instead of letting that constructor
        /// throw.
        /// </summary>
        public static implicit operator ApiData(ExpandoObject data)
        {
            return data == null ? null : new ApiData(data);
        }
    }

    /// <summary>
    /// No member has an initializer, so Parameters is null until a caller sets it.
    /// </summary>
    public class GetApiOptions
    {
        public long DataApiId { get; set; }
        public string PackageName { get; set; }
        public string AppName { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
        public string IdValue { get; set; }
        public bool HasIdValue { get; set; }
        public int RequestTypeId { get; set; }
        public string RequestUrl { get; set; }
        public long RefId { get; set; }
        public string DataApiLogId { get; set; }
        public bool IsIntegration { get; set; }
        public string StaticFilter { get; set; }
        public string ReturnType { get; set; }
    }

    /// <summary>
    /// Adds the payload to the read options: a single row in Data, or many rows in ListData.
    /// </summary>
    public class SetApiOptions : GetApiOptions
    {
        public ApiData Data { get; set; }
        public List<ExpandoObject> ListData { get; set; }
        /// <summary>
        /// Keeps the uploaded files out of the data when these options are written or read through
        /// System.Text.Json.
        /// </summary>
        [JsonIgnore]
        public IFormFileCollection FormCollection { get; set; }
        public string SourceName { get; set; }
        public string RemotePkId { get; set; }
        public bool IsQueue { get; set; }
    }

    /// <summary>
    /// Names the table and the primary-key column directly. Id is typed object, so a key of any
    /// type fits.
    /// </summary>
    public class DeleteApiOptions : BaseRequest
    {
        public string TableName { get; set; }
        public string PkColumn { get; set; }
        public string DataType { get; set; }
        public object Id { get; set; }
    }

    /// <summary>
    /// Every member starts null.
    /// </summary>
    public class DataApiOptions
    {
        public Dictionary<string, object> AliasNames { get; set; }
        public object DataTypes { get; set; }
        public List<object> RequestParameters { get; set; }
        public List<Type> ParamTypes { get; set; }
        public SetApiOptions SetOptions { get; set; }
        public GetApiOptions GetOptions { get; set; }
    }

    /// <summary>
    /// DataApiLogId is a string, while DataApiLogUniqueId is a long. Request and response bodies
    /// are kept as strings.
    /// </summary>
    public class DataApiLog : BaseRequest
    {
        public string DataApiLogId { get; set; }
        public long DataApiLogUniqueId { get; set; }
        public string ApiLogItemId { get; set; }
        public long DataApiId { get; set; }
        public string ApiName { get; set; }
        public string RequestUrl { get; set; }
        public string RequestObject { get; set; }
        public string ResponseObject { get; set; }
        public int StatusCode { get; set; }
        public string TenantName { get; set; }
        public string ExceptionMessage { get; set; }
        public string StackTrace { get; set; }
        public string InnerException { get; set; }
        public string ErrorCode { get; set; }
        public int ApiTypeId { get; set; }
        public int RequestTypeId { get; set; }
        public string Parameters { get; set; }
        public string IdValue { get; set; }
        public string RefGuid { get; set; }
        public long RefId { get; set; }
        public long PkId { get; set; }
        public string RemotePkId { get; set; }
        public bool IsNew { get; set; }
        public string RefColumnName1 { get; set; }
        public string RefColumnName2 { get; set; }
        public string RefColumnName3 { get; set; }
        public string RefColumnName4 { get; set; }
        public string RefColumnValue1 { get; set; }
        public string RefColumnValue2 { get; set; }
        public string RefColumnValue3 { get; set; }
        public string RefColumnValue4 { get; set; }
    }

    /// <summary>
    /// ApiStatusId is numeric, while ResponseStatus here is a free-text string property and not the
    /// ResponseStatus enum used in Validate.
    /// </summary>
    public class ApiQueue : BaseRequest
    {
        public string ApiQueueId { get; set; }
        public string RequestObject { get; set; }
        public string Headers { get; set; }
        public int ApiStatusId { get; set; }
        public string ResponseStatus { get; set; }
        public string MethodName { get; set; }
        public string RequestUrl { get; set; }
        public string RemotePkId { get; set; }
        public long RefId { get; set; }
        public string RefColumnName1 { get; set; }
        public string RefColumnName2 { get; set; }
        public string RefColumnName3 { get; set; }
        public string RefColumnName4 { get; set; }
        public string RefColumnValue1 { get; set; }
        public string RefColumnValue2 { get; set; }
        public string RefColumnValue3 { get; set; }
        public string RefColumnValue4 { get; set; }
    }
}
