/*
 * Maps one row of EllanoThemes_BackgroundImages, keyed by BackgroundImageId.
 * ThemeManager.SaveBackgroundImage sets Thumbnail to the stored file's path and IsDefault to
 * false, and DeleteBackgroundImage removes that file from disk.
 */
using System;
using Ellano.Platform.Data;
using Ellano.Helpers.FileHelper.Requests;

namespace Ellano.Platform.Themes.Entities
{
    [Audit(false)]
    class BackgroundImageEntity:BaseEntity, IEntity<Int64>
    {
        public Int64 __Id { get; set; }
        public Int64 BackgroundImageId { get; set; }
        public string Thumbnail { get; set; }
        public bool IsDefault { get; set; }
        public File FileData { get; set; }

        public string __PkColumn
        {
            get
            {
                return "BackgroundImageId";
            }
        }

        public string __TableName
        {
            get
            {
                return "EllanoThemes_BackgroundImages";
            }
        }
    }
}
