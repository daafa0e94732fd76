/*
 * Publishes theme data to the platform API: select methods read layouts, details views, display
 * modes, background images and the caller's theme, and action methods save or delete themes,
 * display modes and background images. Each write opens a request transaction. It loads the stored
 * entity when the given id is nonzero, or marks a new one when the id is zero, and saves through
 * the shared repository. It commits or rolls back only if this call started the transaction.
 * SaveTheme runs SaveDisplayMode for each of its display modes inside its own transaction, and
 * GetLayoutBuilderInfo bundles five reads into one anonymous object.
 */
using System;
using System.Collections.Generic;
using Ellano.Data;
using Ellano.Data.Expressions;
using Ellano.Platform.Data;
using Ellano.Platform.DataSources.Attributes;
using Ellano.Platform.Managers;
using Ellano.Platform.Themes.Entities;
using Ellano.Platform.Themes.Infos;
using System.IO;
using Ellano.Helpers.FileHelper;


namespace Ellano.Platform.Themes.Managers
{
    public class ThemeManager : BaseManager, IThemeManager
    {
        /// <summary>
        /// Hands the caller's request to GetList unchanged, so whatever filter it already carries
        /// decides which layouts come back.
        /// </summary>
        [SelectMethod(ApiName = "get layouts", AppName = "platform", Description = "get layouts list", UniqueName = "ellano_themes_getlayoutdetails", MethodName = "getlayoutdetails", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<List<Layout>> GetLayoutDetails(SelectRequest srequest)
        {
            return this.GetList<Layout>(srequest);
        }
        /// <summary>
        /// Like GetLayoutDetails, but for DetailsView rows; it applies no filter of its own.
        /// </summary>
        [SelectMethod(ApiName = "get details view data", AppName = "platform", Description = "get detailsview list", UniqueName = "ellano_themes_getdetailsviewdata", MethodName = "getdetailsviewdata", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<List<DetailsView>> GetDetailsViewData(SelectRequest srequest)
        {
            return this.GetList<DetailsView>(srequest);
        }

        /// <summary>
        /// Replaces the request's filter with one on the caller's tenant id, so GetSingle returns
        /// the theme stored for that tenant.
        /// </summary>
        [SelectMethod(ApiName = "get theme", AppName = "platform", Description = "get current theme", UniqueName = "ellano_themes_gettheme", MethodName = "gettheme", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<Theme> GetTheme(SelectRequest srequest)
        {
            var tenantId = srequest.Identity.TenantId;
            Exp exp = Exp.Eq(Theme.Property.TenantId.ToString(), tenantId);
            srequest.Filter(exp);
            return GetSingle<Theme>(srequest);
        }
        #region DisplayMode Methods
        /// <summary>
        /// Returns display modes under the caller's filter as given; it does not restrict them by
        /// tenant.
        /// </summary>
        [SelectMethod(ApiName = "get display modes", AppName = "platform", Description = "get display modes list", UniqueName = "ellano_themes_getdisplaymodeslist", MethodName = "getdisplaymodes", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<List<DisplayMode>> GetDisplayModesList(SelectRequest srequest)
        {
            return this.GetList<DisplayMode>(srequest);
        }

        /// <summary>
        /// ANDs the id condition onto the filter the request already carries, so an earlier filter
        /// still narrows the match; SaveDisplayMode uses this to read a row back after saving it.
        /// </summary>
        public SelectResponse<DisplayMode> GetDisplayMode(SelectRequest srequest, long displayModeId)
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(DisplayMode.Property.DisplayModeId.ToString(), displayModeId);
            srequest.Filter(filter);
            return this.GetSingle<DisplayMode>(srequest);
        }
        /// <summary>
        /// All five reads share one request. GetBackgroundImages and GetTheme each overwrite its
        /// filter, so they come last; moved earlier, they would narrow the layout, details view and
        /// display mode queries.
        /// </summary>
        [SelectMethod(ApiName = "get layout builder info", AppName = "platform", Description = "get layout builder info", UniqueName = "ellano_themes_getlayoutbuilderinfo", MethodName = "getlayoutbuilderinfo", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<object> GetLayoutBuilderInfo(SelectRequest srequest)
        {
            var layoutList = GetLayoutDetails(srequest);
            var detailsViewList = GetDetailsViewData(srequest);
            var displayModeList = GetDisplayModesList(srequest);
            var backgroundImageList = GetBackgroundImages(srequest);
            var theme = GetTheme(srequest);
            SelectResponse<object> response = new SelectResponse<object>();
            var LayoutBuilder = new
            {
                LayoutDetails = layoutList.Result,
                DetailsView = detailsViewList.Result,
                DisplayModes = displayModeList.Result,
                CurrentTheme = theme.Result,
                BackgroundImages = backgroundImageList.Result
            };
            response.Result = LayoutBuilder;
            return response;
        }

        /// <summary>
        /// Saves the theme's display modes first, then inserts the theme or updates it, all inside
        /// one request transaction.
        /// </summary>
        [ActionMethod(ApiName = "save applied theme", AppName = "platform", Description = "save applied theme", UniqueName = "ellano_platform_forms_savetheme", MethodName = "savetheme", ModuleName = "themes", PackageName = "ellano")]
        public ActionResponse<Theme> SaveTheme(ActionRequest request, Requests.Theme obj)
        {
            var entity = new ThemeEntity();

            using (RequestTransaction req = request.BeginTransaction())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };
                // Each mode goes through SaveDisplayMode, which commits only if it opened the
                // transaction itself. The first failure ends the method with error 417, and the
                // theme is not saved.
                if (obj.DisplayModes.Count > 0)
                {
                    foreach (var displayModeObj in obj.DisplayModes)
                    {
                        var dmResp = this.SaveDisplayMode(request, displayModeObj);
                        if (dmResp.Status == ResponseStatus.Failure)
                        {
                            return ActionResponse<Theme>.CreateErrorResponse("417", "Failed to saved Display Mode");
                        }
                    }
                }
                // A ThemeId of zero means insert; any other value loads the stored row first, so
                // fields not copied below keep their stored values.
                if (obj.ThemeId == 0)
                {
                    entity = new ThemeEntity();
                    entity.__IsNewEntity = true;

                }
                else
                {
                    entity.__IsNewEntity = false;
                    entity = _repository.Get<ThemeEntity>(srequest, obj.ThemeId);
                    // The request id is put into __Id so the save targets that existing row.
                    entity.__Id = obj.ThemeId;
                }
                entity.LayoutId = obj.LayoutId;
                entity.DetailsViewId = obj.DetailsViewId;
                entity.DisplayModeId = obj.DisplayModeId;
                // The tenant is taken from the posted object, not from request.Identity.
                entity.tenantid = obj.TenantId;
                entity.Thumbnail = obj.Thumbnail;
                var result = _repository.Save(request, entity);

                if (result.Status == ResponseStatus.Success)
                {
                    // Commit or rollback happens only when this call opened the transaction; when
                    // it runs inside an outer transaction, the outer caller decides the outcome.
                    if (req.StartedLocal) request.CommitTransaction();
                    // The success response carries no theme; a caller that needs it can call
                    // GetTheme.
                    return ActionResponse<Theme>.CreateSuccessResponse("Theme Saved Successfuly", null);
                }
                else
                {
                    if (req.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<Theme>.CreateErrorResponse("417", "Theme save failed");
                }
            }

        }



        /// <summary>
        /// Inserts a display mode when DisplayModeId is zero, and otherwise updates the stored row
        /// with every color from the request. It returns the row as read back.
        /// </summary>
        [ActionMethod(ApiName = "save display mode", AppName = "platform", Description = "save applied display mode", UniqueName = "ellano_platform_forms_savedisplaymode", MethodName = "savedisplaymode", ModuleName = "themes", PackageName = "ellano")]
        public ActionResponse<DisplayMode> SaveDisplayMode(ActionRequest request, Requests.DisplayMode obj)
        {
            var entity = new DisplayModeEntity();

            using (RequestTransaction req = request.BeginTransaction())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };

                if (obj.DisplayModeId == 0)
                {
                    entity = new DisplayModeEntity();
                    entity.__IsNewEntity = true;

                }
                else
                {

                    // The stored row is loaded so its other fields survive the save; __Id then
                    // points the save at that row.
                    entity = _repository.Get<DisplayModeEntity>(srequest, obj.DisplayModeId);
                    entity.__IsNewEntity = false;
                    entity.__Id = obj.DisplayModeId;
                }
                entity.DisplayModeName = obj.DisplayModeName;
                entity.PrimaryColor = obj.PrimaryColor;
                entity.TransparentPrimaryColor = obj.TransparentPrimaryColor;
                entity.SecondaryColor = obj.SecondaryColor;
                entity.HighlightColor = obj.HighlightColor;
                entity.PrimaryTextColor = obj.PrimaryTextColor;
                entity.SecondaryTextColor = obj.SecondaryTextColor;
                var result = _repository.Save(request, entity);

                if (result.Status == ResponseStatus.Success)
                {
                    // The row is read back through srequest before the commit. srequest was built
                    // on the same transaction, so it sees the uncommitted write.
                    var Display_mode = GetDisplayMode(srequest, entity.__Id);
                    if (req.StartedLocal) request.CommitTransaction();
                    return ActionResponse<DisplayMode>.CreateSuccessResponse("Display Mode Saved Successfuly", Display_mode.Result);
                }
                else
                {
                    if (req.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<DisplayMode>.CreateErrorResponse("417", "Display Mode save failed");
                }
            }

        }
        /// <summary>
        /// Loads the stored row for the posted id, then deletes by the DisplayModeId read from that
        /// row rather than the posted value.
        /// </summary>
        [ActionMethod(ApiName = "delete display mode", AppName = "platform", Description = "delete display mode", UniqueName = "ellano_platform_forms_deletedisplaymode", MethodName = "deletedisplaymode", ModuleName = "themes", PackageName = "ellano")]
        public ActionResponse<DisplayMode> DeleteDisplayMode(ActionRequest request, Requests.DisplayMode obj)
        {
 
            var entity = new DisplayModeEntity();

            using (RequestTransaction req = request.BeginTransaction())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };


                entity = _repository.Get<DisplayModeEntity>(srequest, obj.DisplayModeId);
                entity.__Id = obj.DisplayModeId;


                var result = _repository.Delete<DisplayModeEntity>(request, entity.DisplayModeId);
                if (result.Status == ResponseStatus.Success)
                {
                    if (req.StartedLocal) request.CommitTransaction();
                    return ActionResponse<DisplayMode>.CreateSuccessResponse("Display Mode Deleted Successfuly", null);
                }
                else
                {
                    if (req.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<DisplayMode>.CreateErrorResponse("417", "Display Mode Delete failed");
                }
            }

        }
        #endregion DisplayMode Methods
        #region BackGroundImage Methods
        /// <summary>
        /// For a new image (id 0), writes the uploaded FileData to storage and keeps the stored
        /// path as Thumbnail. An existing image keeps its stored Thumbnail, and any file posted
        /// with it is not saved.
        /// </summary>
        [ActionMethod(ApiName = "save background image", AppName = "platform", Description = "save background image", UniqueName = "ellano_platform_forms_savebackgroundimage", MethodName = "savebackgroundimage", ModuleName = "themes", PackageName = "ellano")]
        public ActionResponse<BackgroundImage> SaveBackgroundImage(ActionRequest request, Requests.BackgroundImage obj)
        {
            var entity = new BackgroundImageEntity();

            using (RequestTransaction req = request.BeginTransaction())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };

                string thumbnail = "";
                if (obj.BackgroundImageId == 0)
                {
                    var filename = FileHelper.SaveFile(request, obj.FileData);
                    // Keeps the path from "tenants" onward; for a returned path
                    // C:\store\tenants\7\a.png the thumbnail is tenants\7\a.png. If "tenants" does
                    // not occur, IndexOf gives -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    thumbnail = filename.Substring(filename.IndexOf("tenants"));
                    entity = new BackgroundImageEntity();

                    entity.__IsNewEntity = true;

                }
                else
                {

                    entity = _repository.Get<BackgroundImageEntity>(srequest, obj.BackgroundImageId);
                    entity.__IsNewEntity = false;
                    entity.__Id = obj.BackgroundImageId;
                    thumbnail = entity.Thumbnail;

                }

                // Images saved here are never defaults, so GetBackgroundImages finds them only
                // through its tenant branch.
                entity.IsDefault = false;
                entity.Thumbnail = thumbnail;
                var result = _repository.Save(request, entity);

                if (result.Status == ResponseStatus.Success)
                {
                    // Read back on the same transaction before commit, as in SaveDisplayMode.
                    var background_image = GetBackgroundImageById(srequest, entity.__Id);
                    if (req.StartedLocal) request.CommitTransaction();
                    return ActionResponse<BackgroundImage>.CreateSuccessResponse("Background Image Saved Successfuly", background_image.Result);
                }
                else
                {
                    if (req.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<BackgroundImage>.CreateErrorResponse("417", "Background Image save failed");
                }
            }

        }
        [SelectMethod(ApiName = "get background images", AppName = "platform", Description = "get Background Images", UniqueName = "ellano_themes_getbackgroundimages", MethodName = "getbackgroundimages", ModuleName = "themes", PackageName = "ellano")]
        public SelectResponse<List<BackgroundImage>> GetBackgroundImages(SelectRequest srequest)
        {
            var tenantId = srequest.Identity.TenantId;
            // A row with IsDefault true matches for every tenant; a non-default row matches only
            // when its TenantId equals the caller's. For tenant 5, a default image from tenant 2
            // is returned, but a non-default one from tenant 2 is not. This filter replaces any
            // filter already on the request.
            Exp exp = Exp.Eq(BackgroundImage.Property.IsDefault.ToString(), true);
            exp |= Exp.And(!Exp.Eq(BackgroundImage.Property.IsDefault.ToString(), true), Exp.Eq(BackgroundImage.Property.TenantId.ToString(), tenantId));
            srequest.Filter(exp);
            return this.GetList<BackgroundImage>(srequest);
        }
        /// <summary>
        /// ANDs the id onto the existing filter, like GetDisplayMode, and returns a single image.
        /// </summary>
        public SelectResponse<BackgroundImage> GetBackgroundImageById(SelectRequest srequest, long backgroundImageId) 
        {
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(BackgroundImage.Property.BackgroundImageId.ToString(), backgroundImageId);
            srequest.Filter(filter);
            return this.GetSingle<BackgroundImage>(srequest);
        }

        [ActionMethod(ApiName = "delete background image", AppName = "platform", Description = "delete background image", UniqueName = "ellano_platform_forms_deletebackgroundimage", MethodName = "deletebackgroundimage", ModuleName = "themes", PackageName = "ellano")]
        public ActionResponse<BackgroundImage> DeleteBackgroundImage(ActionRequest request, Requests.BackgroundImage obj)
        {
            var entity = new BackgroundImageEntity();

            using (RequestTransaction req = request.BeginTransaction())
            {
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };


                entity = _repository.Get<BackgroundImageEntity>(srequest, obj.BackgroundImageId);
                entity.__Id = obj.BackgroundImageId;
                // The path is taken before the delete, because the loaded entity is the only place
                // it is held.
                string thumbnailFilePath = entity.Thumbnail;


                var result = _repository.Delete<BackgroundImageEntity>(request, entity.BackgroundImageId);
                if (result.Status == ResponseStatus.Success)
                {
                    // The file is removed only after the row delete succeeds, and before the
                    // commit. File.Exists returns false for a null or missing path, so this step
                    // does not throw, and a relative Thumbnail is resolved against the process's
                    // current directory.
                    if (System.IO.File.Exists(thumbnailFilePath))
                        System.IO.File.Delete(thumbnailFilePath);
                    if (req.StartedLocal) request.CommitTransaction();
                    return ActionResponse<BackgroundImage>.CreateSuccessResponse("Background Image Deleted Successfuly", null);
                }
                else
                {
                    if (req.StartedLocal) request.RollbackTransaction();
                    return ActionResponse<BackgroundImage>.CreateErrorResponse("417", "Background Image Delete failed");
                }
            }

        }

        #endregion BackGroundImage Methods
    }
}
