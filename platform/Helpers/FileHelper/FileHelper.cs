/*
 * Saves uploaded bytes to a fresh folder under tenants/<tenant id>/<new guid>, resolved against
 * the current working directory, and returns the full file path. Path.GetFileName keeps only the
 * last segment of the supplied name, so the file is written directly inside the new folder.
 */
using System;
using System.IO;
using Ellano.Platform.Data;

namespace Ellano.Helpers.FileHelper
{
    public static class FileHelper
    {
        public static string SaveFile(BaseRequest request, Requests.File file)
        {
            var folder = Path.GetFullPath(Path.Combine("tenants", request.Identity.TenantId.ToString(), Guid.NewGuid().ToString()));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(file.FileName));
            System.IO.File.WriteAllBytes(path, file.Content);
            return path;
        }
    }
}

namespace Ellano.Helpers.FileHelper.Requests
{
    public class File
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }
}
