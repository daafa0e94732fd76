/*
 * Read models for theming: layouts, details views, themes, display modes and background images.
 * Each class implements IInfo through GetQuery, which returns a Select over its own EllanoThemes
 * table and names the columns to read. The column names match the property names. Each class also
 * has a Property enum that names some of its fields.
 */
using System;
using Ellano.Data.Sql;
using Ellano.Platform.Data;

namespace Ellano.Platform.Themes.Infos
{
    public class Layout : IInfo
    {
        public enum Property { LayoutId, LayoutName, Thumbnail }

        public Int64 LayoutId { get; set; }
        public string LayoutName { get; set; }
        public string Thumbnail { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoThemes_Layouts").Columns("LayoutId", "LayoutName", "Thumbnail");
        }
    }

    public class DetailsView : IInfo
    {
        public enum Property { DetailsViewId, DetailsViewName, Thumbnail }

        public Int64 DetailsViewId { get; set; }
        public string DetailsViewName { get; set; }
        public string Thumbnail { get; set; }

        public Select GetQuery()
        {
            return new Select("EllanoThemes_DetailsViews").Columns("DetailsViewId", "DetailsViewName", "Thumbnail");
        }
    }

    public class Theme : IInfo
    {
        public enum Property { ThemeId, LayoutId, DetailsViewId, DisplayModeId, TenantId }

        public Int64 ThemeId { get; set; }
        public Int64 LayoutId { get; set; }
        public Int64 DetailsViewId { get; set; }
        public Int64 DisplayModeId { get; set; }
        public Int64 TenantId { get; set; }
        public string Thumbnail { get; set; }

        public Select GetQuery()
        {
            // The table's tenantid column is aliased to TenantId so that it matches the property
            // name. Thumbnail is read even though the Property enum does not list it.
            return new Select("EllanoThemes_Themes").Columns("ThemeId", "LayoutId", "DetailsViewId", "DisplayModeId", "tenantid as TenantId", "Thumbnail");
        }
    }

    public class DisplayMode : IInfo
    {
        public enum Property { DisplayModeId, DisplayModeName }

        public Int64 DisplayModeId { get; set; }
        public string DisplayModeName { get; set; }
        public string PrimaryColor { get; set; }
        public string TransparentPrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string HighlightColor { get; set; }
        public string PrimaryTextColor { get; set; }
        public string SecondaryTextColor { get; set; }

        /// <summary>
        /// The Property enum lists only the id and the name, but the query reads all six colour
        /// columns as well.
        /// </summary>
        public Select GetQuery()
        {
            return new Select("EllanoThemes_Displaymodes").Columns("DisplayModeId", "DisplayModeName", "PrimaryColor", "TransparentPrimaryColor",
                "SecondaryColor", "HighlightColor", "PrimaryTextColor", "SecondaryTextColor");
        }
    }

    public class BackgroundImage : IInfo
    {
        public enum Property { BackgroundImageId, IsDefault, TenantId }

        public Int64 BackgroundImageId { get; set; }
        public string Thumbnail { get; set; }
        public bool IsDefault { get; set; }
        public Int64 TenantId { get; set; }

        public Select GetQuery()
        {
            // Uses the same tenantid-to-TenantId alias as Theme.
            return new Select("EllanoThemes_BackgroundImages").Columns("BackgroundImageId", "Thumbnail", "IsDefault", "tenantid as TenantId");
        }
    }
}
