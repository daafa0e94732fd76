/*
 * Maps one row of EllanoThemes_Displaymodes, keyed by DisplayModeId, as a named set of colors.
 * ThemeManager.SaveDisplayMode copies every color field from the request onto it, and a theme
 * refers to one through its DisplayModeId.
 */
using System;
using Ellano.Platform.Data;

namespace Ellano.Platform.Themes.Entities
{
    [Audit(false)]
    class DisplayModeEntity:BaseEntity, IEntity<Int64>
    {
        public Int64 __Id { get; set; }
        public Int64 DisplayModeId { get; set; }
        public string DisplayModeName { get; set; }
        /// <summary>
        /// Colors are plain strings, and nothing here checks their format.
        /// </summary>
        public string PrimaryColor { get; set; }
        public string TransparentPrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string HighlightColor { get; set; }
        public string PrimaryTextColor { get; set; }
        public string SecondaryTextColor { get; set; }
        public string __PkColumn
        {
            get
            {
                return "DisplayModeId";
            }
        }

        public string __TableName
        {
            get
            {
                return "EllanoThemes_Displaymodes";
            }
        }
    }
}
