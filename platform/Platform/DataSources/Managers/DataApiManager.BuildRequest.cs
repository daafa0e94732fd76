/*
 * Turns a Requests.DataApiOptions into a DataApiOptions whose RequestParameters gets one argument
 * appended per DataTypes entry, in entry order, with the resolved type appended to ParamTypes.
 * Each argument is chosen by type: JSON-mapped set data for BaseRequest subclasses, uploaded files
 * saved to disk by GetFilePath, list data for other generic types, the raw data for ExpandoObject,
 * or an Id or named value run through the type's TypeDescriptor converter. The result is returned
 * wrapped in a SelectResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Infos;
using Ellano.Platform.Managers;

namespace Ellano.Platform.DataSources.Managers
{
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        /// <summary>
        /// Each file with a positive Length is written to its own new folder,
        /// tenants/&lt;TenantId&gt;/&lt;new Guid&gt;/, resolved against the current working
        /// directory, so uploads with the same name do not collide. Empty files are skipped, so the
        /// list can be shorter than Files.
        /// </summary>
        public List<FileInfo> GetFilePath(SelectRequest request , dynamic Files)
        {
            List<FileInfo> Result = new List<FileInfo>();
            foreach (var item in Files)
            {
                if (item.Length > 0)
                {
                    var rootFolder = "tenants/" + request.Identity.TenantId.ToString() + "/" + Guid.NewGuid().ToString() + "/";
                    var FilePath = "";

                    //file Path exist or not , if not exist create it
                    FilePath = Path.GetFullPath(rootFolder);
                    if (!Directory.Exists(FilePath))
                        Directory.CreateDirectory(FilePath);

                    //Save File
                    var dbFileName =Path.Combine(FilePath ,  Path.GetFileName((string)item.FileName));
                    using (var stream = new FileStream(dbFileName, FileMode.Create, FileAccess.ReadWrite))
                    {
                        item.CopyTo(stream);
                    }

                    Result.Add(new FileInfo(dbFileName));
                }
            }


            return Result;
        }
        private SelectResponse<DataApiOptions> BuildRequest(SelectRequest request , Requests.DataApiOptions obj)
        {
            var Result = new DataApiOptions
            {
                ParamTypes = obj.ParamTypes,
                RequestParameters = obj.RequestParameters,
                SetOptions = obj.SetOptions,
                GetOptions = obj.GetOptions
            };


            var AliasNames = obj.AliasNames;
            // Parameters and IdValue come from GetOptions when it is set, otherwise from
            // SetOptions, so one of the two must be non-null.
            ExpandoObject dyData = obj.SetOptions == null ? null : obj.SetOptions.Data; 
            IDictionary<string, object> queryString = obj.GetOptions != null ?  obj.GetOptions.Parameters : obj.SetOptions.Parameters; 
            string  Id = obj.GetOptions != null ? obj.GetOptions.IdValue : obj.SetOptions.IdValue; 
       
            foreach (var tempValue in (obj.DataTypes as Dictionary<string, string>))
            {
                // Type lookup is case-insensitive and throws for an unknown name instead of
                // returning null.
                var objType = System.Type.GetType(tempValue.Value.ToString(), true, true);

                if (objType == null) continue;

                Result.ParamTypes.Add(objType);


                // Only direct subclasses of BaseRequest match; a type deriving from one further
                // down falls through to the later checks.
                if (objType.BaseType == typeof(BaseRequest))
                {

                    ExpandoObject requestData = dyData;
                    if (AliasNames != null && dyData != null)
                    {
                        var expObj = new ExpandoObject();
                        foreach(var option in obj.SetOptions.Data){
                            // AliasNames maps parameter name to data key, so this reverse lookup
                            // renames a data key to its parameter name; with
                            // {"customerId":"cust_id"}, key cust_id becomes customerId. No match
                            // gives a default pair with a null Key, and the key is then kept as
                            // is.
                            var name = AliasNames == null ? null : AliasNames.Count == 0 ? null :   AliasNames.FirstOrDefault(x=>x.Value.ToString() == option.Key.ToString()).Key;
                            if(name == null) name = option.Key.ToString();
                            ((IDictionary<string, object>)expObj)[name] = option.Value;
                        }

                         Result.SetOptions.Data = expObj;
                         requestData = expObj;
                    }


                    
                var json = JsonSerializer.Serialize(requestData, typeof(ExpandoObject));

                    // Case-insensitive matching lets JSON keys differ in case from the target
                    // type's property names.
                    var innerObj = JsonSerializer.Deserialize(
                                    json ,objType, new JsonSerializerOptions
                                    {
                                        PropertyNameCaseInsensitive = true
                                    });
                    Result.RequestParameters.Add(innerObj);

                    continue;
                }

                // Every file-typed parameter calls GetFilePath again, so the uploads are saved
                // once more into fresh folders each time.
                if (objType == typeof(List<FileInfo>))
                {

                    var paths = GetFilePath(request ,obj.SetOptions.FormCollection);
                    Result.RequestParameters.Add(paths);
                    continue;


                }
                if (objType == typeof(FileInfo))
                {

                    var paths = GetFilePath(request , obj.SetOptions.FormCollection);
                    Result.RequestParameters.Add(paths.FirstOrDefault());
                    continue;
                }




                // Reached only by generic types other than List<FileInfo>; ListData is
                // deserialized with default, case-sensitive options.
                if (objType.IsGenericType)
                {
                    /* collections */
                    var json2 = System.Text.Json.JsonSerializer.Serialize(obj.SetOptions.ListData, typeof(List<ExpandoObject>));

                    var genericObj = System.Text.Json.JsonSerializer.Deserialize(json2, objType);
                    Result.RequestParameters.Add(genericObj);
                    continue;
                }


                if (objType == typeof(ExpandoObject))
                {
                    Result.RequestParameters.Add(dyData);
                    continue;
                }

                var str = "";
                dynamic value = new KeyValuePair<string,object>();
                // A non-empty Id is used for every remaining simple parameter, ahead of any name
                // lookup.
                if (!string.IsNullOrEmpty(Id))
                {
                    str = Id;
                }
                else {

                        // Here AliasNames is read forward, parameter name to key, and the key is
                        // matched ignoring case; queryString wins over dyData whenever it is
                        // non-null, even if it lacks the key.
                        var name = AliasNames == null ? null : !AliasNames.ContainsKey(tempValue.Key) ? null : AliasNames[tempValue.Key] ;
                        if(name == null) name = tempValue.Key.ToString();

                        if (queryString != null) value = queryString.Where(a => a.Key.ToString().ToLower() == name.ToString().ToLower()).FirstOrDefault();
                        else if(  dyData != null) value = dyData.Where(a => a.Key.ToString().ToLower() == name.ToString().ToLower()).FirstOrDefault();

                        // A missing key leaves a default pair with a null Value, so str becomes
                        // null and the argument null.
                        str = value.Value?.ToString();

                }
                // For an int parameter pageSize with query value "20", the converter yields the
                // integer 20.
                var converter = TypeDescriptor.GetConverter(objType);
                var obj2 = str == null ? null : converter.ConvertFromString(str);
                Result.RequestParameters.Add(obj2);
                continue;
            }
            var Response = new SelectResponse<DataApiOptions>();
            Response.Result = Result;


            return Response;
        }
    }
}
