/*
 * Saves method provider and data API records by copying a request object into a fresh entity and
 * deciding between insert and update. The entity goes to the repository's Save, and the stored
 * record is then reread through the matching Get method so callers get the persisted view. Both
 * methods open a transaction through the request and commit or roll back only when rt.StartedLocal
 * shows this call started it, leaving an outer caller's transaction to that caller. SaveDataApi
 * validates its input first and has no catch block, so its exceptions reach the caller.
 */
namespace Ellano.Platform.DataSources.Managers
{
    using System;
    using System.Reflection;
    using Ellano.Platform.Data;
    using Ellano.Platform.DataSources;
    using Ellano.Platform.DataSources.Entities;
    using Ellano.Platform.DataSources.Attributes;
    using Ellano.Platform.DataSources.Infos;
    using Ellano.Platform.DataSources.Requests;
    using Ellano.Platform.Managers;

    
    internal partial class DataApiManager : BaseManager, IDataApiManager
    {
        /// <summary>
        /// Upsert keyed on obj.UniqueId rather than on an id carried in the request, so sending the
        /// same UniqueId twice updates the first record instead of adding a second.
        /// </summary>
        public ActionResponse<Ellano.Platform.DataSources.Infos.MethodProvider> SaveMethodProvider(ActionRequest request, Ellano.Platform.DataSources.Requests.MethodProvider obj)
        {
            // When this call joins a transaction already open on the request, StartedLocal is
            // false and the commit or rollback below is skipped.
            using(var rt = request.BeginTransaction())
            {
               try 
               {
                     
                     var methodproviderToSave = new MethodProviderEntity();
                     var SelReq = SelectRequest.FromRequest(request);
                     // An existing provider with this UniqueId supplies its database id; for
                     // example, a match with MethodProviderId 7 sets __Id to 7 and the save
                     // becomes an update of row 7.
                     var existObj = GetMethodProvider(SelReq, obj.UniqueId);
                     if(existObj.Result == null)
                     {
                         // __Id keeps its default here and the repository supplies the real id in
                         // the entity it returns.
                         methodproviderToSave.__IsNewEntity = true;
                     }
                     else
                     {
                         methodproviderToSave.__Id = existObj.Result.MethodProviderId;
                         methodproviderToSave.__IsNewEntity = false;
                     }           
                     // Every mapped field is taken from obj, so on update a null or empty value in
                     // the request overwrites the stored value.
                     methodproviderToSave.MethodName = obj.MethodName; 
                     methodproviderToSave.UniqueId = obj.UniqueId; 
                     methodproviderToSave.RequestTypeId = obj.RequestTypeId; 
                     methodproviderToSave.ParamTypes = obj.ParamTypes; 
                     methodproviderToSave.SystemName = obj.SystemName; 
                     methodproviderToSave.RequestJson = obj.RequestJson; 
                     // The repository returns the stored entity, whose __Id is used for the
                     // reread.
                     var saveResult = _repository.Save<MethodProviderEntity>(request, methodproviderToSave);
                     if (saveResult.Status == ResponseStatus.Success)
                     {
                        methodproviderToSave = saveResult.Result;
                        // Rereading through GetMethodProvider with the same select request returns
                        // the record as stored, inside the same transaction before commit.
                        var methodproviderResult = GetMethodProvider(SelReq,methodproviderToSave.__Id);
                        if(rt.StartedLocal) request.CommitTransaction();
                        return ActionResponse<Ellano.Platform.DataSources.Infos.MethodProvider>.CreateSuccessResponse("Method Provider saved Successfuly",methodproviderResult.Result);
                     }

                    // Any non-success save status maps to the fixed code "417" and a rollback when
                    // this call owns the transaction.
                    if(rt.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<Ellano.Platform.DataSources.Infos.MethodProvider>.CreateErrorResponse("417","Method Provider Save failed");
               }
               catch(Exception ex)
               {
                    if(rt.StartedLocal) request.RollbackTransaction();
                    // The error code is built from the class name, the method name and the
                    // exception message.
                    return ActionResponse<Ellano.Platform.DataSources.Infos.MethodProvider>.CreateErrorResponse(this.GetErrorCode(this.GetType().Name,MethodBase.GetCurrentMethod().Name,ex.Message),ex.Message);
               }
            }
        }

        /// <summary>
        /// The attribute exposes this method as an action under its unique name, with logging
        /// enabled.
        /// </summary>
        [ActionMethod(ApiName = "Save DataApi", PackageName = "ellano", AppName = "platform", ModuleName = "dataapis", MethodName = "savedataapi", Description = "To save dataapi", UniqueName = "ellano_platform_dataapis_savedataapi", EnableLog = true)]
        public ActionResponse<Ellano.Platform.DataSources.Infos.DataApi> SaveDataApi(ActionRequest request,  Ellano.Platform.DataSources.Requests.DataApi obj)
        {
            
            // Validation runs before any transaction is opened, so invalid input returns code "1"
            // with the validation message and touches no data.
            var validateResult = obj.Validate(request);
            if (validateResult.Status == ResponseStatus.ValidationError)
            {
                return new ActionResponse<Ellano.Platform.DataSources.Infos.DataApi> { Code = "1", Message = validateResult.Message, Status = ResponseStatus.ValidationError };
            }

            using(var rt = request.BeginTransaction())
            {
                var SelReq = SelectRequest.FromRequest(request);
                var dataapiToSave = new DataApiEntity();    
                // DataApiId 0 means insert; any other value updates that id as given, without
                // first checking that the row exists.
                if(obj.DataApiId == 0)
                {
                    dataapiToSave.__IsNewEntity = true;
                }
                else
                {
                    dataapiToSave.__Id = obj.DataApiId;
                    dataapiToSave.__IsNewEntity = false;
                }
                dataapiToSave.UniqueId = obj.UniqueId; 
                dataapiToSave.RequestTypeId = obj.RequestTypeId; 
                dataapiToSave.IdValue = obj.IdValue; 
                dataapiToSave.PackageName = obj.PackageName; 
                dataapiToSave.ApiName = obj.ApiName; 
                dataapiToSave.AppName = obj.AppName; 
                dataapiToSave.ModuleName = obj.ModuleName; 
                dataapiToSave.MethodName = obj.MethodName;
                dataapiToSave.MethodProviderId = obj.MethodProviderId; 
                dataapiToSave.Description = obj.Description; 
                dataapiToSave.FromUrl = obj.FromUrl; 
                dataapiToSave.InstalledAppId = obj.InstalledAppId; 
                dataapiToSave.ParamName1 = obj.ParamName1; 
                dataapiToSave.ParamName2 = obj.ParamName2; 
                dataapiToSave.ParamName3 = obj.ParamName3; 
                dataapiToSave.ParamName4 = obj.ParamName4; 
                dataapiToSave.ParamName5 = obj.ParamName5; 
                dataapiToSave.ParamName6 = obj.ParamName6; 
                dataapiToSave.ParamName7 = obj.ParamName7; 
                dataapiToSave.ParamName8 = obj.ParamName8; 
                dataapiToSave.MappingJson = obj.MappingJson; 
                dataapiToSave.ExecutionTypeId = obj.ExecutionTypeId; 
                dataapiToSave.StaticFilter = obj.StaticFilter;  
                // IsDefault, HasIdValue, ApiTypeId and EnableLog are copied like the rest, so the
                // request must carry their intended values even on update.
                dataapiToSave.IsDefault = obj.IsDefault;
                dataapiToSave.HasIdValue = obj.HasIdValue;
                dataapiToSave.ApiTypeId = obj.ApiTypeId;
                dataapiToSave.EnableLog = obj.EnableLog;
                // Exceptions from this save are not caught in this method and leave it before any
                // commit.
                var saveResult = _repository.Save<DataApiEntity>(request, dataapiToSave);
                if (saveResult.Status == ResponseStatus.Success)
                {
                    dataapiToSave = saveResult.Result;
                    // The reread uses the id from the saved entity, which for an insert is the
                    // newly assigned one.
                    var dataapiResult = GetDataApi(SelReq,dataapiToSave.__Id);
                    if(rt.StartedLocal) request.CommitTransaction();
                    return ActionResponse<Ellano.Platform.DataSources.Infos.DataApi>.CreateSuccessResponse("Data Api saved Successfuly",dataapiResult.Result);
                }

                // A failed save rolls back only a locally started transaction and returns the
                // fixed code "417".
                if(rt.StartedLocal) request.RollbackTransaction();
                return ActionResponse<Ellano.Platform.DataSources.Infos.DataApi>.CreateErrorResponse("417","Data Api Save failed");
            }
        }
    }
}
