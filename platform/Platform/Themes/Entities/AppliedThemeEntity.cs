/*
 * Maps one row of the EllanoThemes_Themes table, keyed by ThemeId, which holds the ids of the
 * layout, details view and display mode a theme uses, plus its thumbnail; ThemeManager.SaveTheme
 * fills and saves it.
 */
using System;
using Ellano.Platform.Data;

namespace Ellano.Platform.Themes.Entities
{
    [Audit(false)]
    class ThemeEntity : BaseEntity, IEntity<Int64>
    {
        public Int64 __Id { get; set; }
        public Int64 ThemeId { get; set; }
        public Int64 LayoutId { get; set; }
        public Int64 DetailsViewId { get; set; }
        public Int64 DisplayModeId { get; set; }
        public string Thumbnail { get; set; }
        public string __PkColumn
        {
            get
            {
                return "ThemeId";
            }
        }

        public string __TableName
        {
            get
            {
                return "EllanoThemes_Themes";
            }
        }
    }
}
