/*
 * Contract for theme operations. Reads take a SelectRequest and return the Infos models. Saves and
 * deletes take an ActionRequest plus a Requests model and return an Infos model. GetDisplayMode
 * and GetBackgroundImageById also take the id to look up.
 */
using System.Collections.Generic;
using Ellano.Platform.Data;
using Ellano.Platform.Managers;
using Ellano.Platform.Themes.Infos;

namespace Ellano.Platform.Themes.Managers
{
    public interface IThemeManager : IManager
    {
        SelectResponse<List<Layout>> GetLayoutDetails(SelectRequest srequest);
        SelectResponse<List<DetailsView>> GetDetailsViewData(SelectRequest srequest);
        SelectResponse<Theme> GetTheme(SelectRequest srequest);
        SelectResponse<List<DisplayMode>> GetDisplayModesList(SelectRequest srequest);
        SelectResponse<DisplayMode> GetDisplayMode(SelectRequest srequest, long displayModeId);
        /// <summary>
        /// Returns an untyped object, so callers must know its shape.
        /// </summary>
        SelectResponse<object> GetLayoutBuilderInfo(SelectRequest srequest);
        ActionResponse<Theme> SaveTheme(ActionRequest request, Requests.Theme obj);
        ActionResponse<DisplayMode> SaveDisplayMode(ActionRequest request, Requests.DisplayMode obj);
        ActionResponse<DisplayMode> DeleteDisplayMode(ActionRequest request, Requests.DisplayMode obj);
        ActionResponse<BackgroundImage> SaveBackgroundImage(ActionRequest request, Requests.BackgroundImage obj);
        SelectResponse<List<BackgroundImage>> GetBackgroundImages(SelectRequest srequest);
        SelectResponse<BackgroundImage> GetBackgroundImageById(SelectRequest srequest, long backgroundImageId);
        ActionResponse<BackgroundImage> DeleteBackgroundImage(ActionRequest request, Requests.BackgroundImage obj);
    }
}
