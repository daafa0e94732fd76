/*
 * Input models for saving themes, display modes and background images. They carry the same fields
 * as the Infos read models but derive from BaseRequest.
 */
using System;
using System.Collections.Generic;
using Ellano.Platform.Data;
using Ellano.Helpers.FileHelper.Requests;

namespace Ellano.Platform.Themes.Requests
{
    public class Theme : BaseRequest
    {
        public Int64 ThemeId { get; set; }
        public Int64 LayoutId { get; set; }
        public Int64 DetailsViewId { get; set; }
        public Int64 DisplayModeId { get; set; }
        public Int64 TenantId { get; set; }
        public string Thumbnail { get; set; }
        /// <summary>
        /// DisplayModes starts as an empty list, so display modes can be added to a Theme without
        /// first creating the list.
        /// </summary>
        public List<DisplayMode> DisplayModes { get; set; } = new List<DisplayMode>();
    }

    public class DisplayMode : BaseRequest
    {
        public Int64 DisplayModeId { get; set; }
        public string DisplayModeName { get; set; }
        public string PrimaryColor { get; set; }
        public string TransparentPrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string HighlightColor { get; set; }
        public string PrimaryTextColor { get; set; }
        public string SecondaryTextColor { get; set; }
    }

    public class BackgroundImage : BaseRequest
    {
        public Int64 BackgroundImageId { get; set; }
        /// <summary>
        /// The image arrives as a File from the FileHelper requests, not as a Thumbnail string as
        /// in the read model.
        /// </summary>
        public File FileData { get; set; }
    }
}
