/*
 * Maps file extensions to icon geometry resources. A static table from extension to resource key
 * is filled once, then each lookup resolves the key against the running application's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace BelveNia.Helpers
{
    public static class FileIconHelper
    {
        /// <summary>
        /// The comparer is case-insensitive, so "PDF" and "pdf" match; the keys are stored without
        /// a leading dot.
        /// </summary>
        private static readonly Dictionary<string, string> IconKeys = new(StringComparer.OrdinalIgnoreCase);

        static FileIconHelper()
        {
            // Assigns each listed extension to the key; if an extension were listed twice, the
            // later Add would win.
            void Add(string key, params string[] extensions)
            {
                foreach (var ext in extensions)
                    IconKeys[ext] = key;
            }

            Add("ImageRegular", "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "ico", "svg", "webp", "heic");
            Add("DocumentTextRegular", "txt", "log", "rtf", "md", "doc", "docx", "docm", "odt", "dot", "dotx");
            Add("DocumentPdfRegular", "pdf");
            Add("ArchiveRegular", "zip", "rar", "7z", "tar", "gz", "tgz", "bz2", "xz", "cab");
            Add("TableRegular", "xls", "xlsx", "xlsm", "ods", "csv");
            Add("SlideRegular", "ppt", "pptx", "pps", "ppsx", "odp");
            Add("MusicNoteRegular", "mp3", "wav", "wma", "aac", "flac", "ogg", "m4a");
            Add("VideoRegular", "mp4", "avi", "mkv", "mov", "wmv", "webm", "m4v", "mpg", "mpeg");
            Add("CodeRegular", "cs", "js", "ts", "py", "java", "c", "cpp", "h", "xml", "json", "css", "xaml", "axaml", "ps1", "sh");
            Add("DatabaseRegular", "mdb", "accdb", "sql", "db", "sqlite");
            Add("AppGenericRegular", "exe", "msi", "bat", "cmd", "dll", "com");
            Add("MailRegular", "ost", "pst", "msg", "eml", "emlx", "mbox", "oft", "vcf", "ics");
            Add("GlobeRegular", "html", "htm", "mhtml", "mht", "url");
        }

        // ".txt" or "txt" -> the icon of its family; unknown -> a plain document
        public static Geometry GetIconForExtension(string ext)
        {
            // TrimStart removes every leading dot, so ".txt" and "txt" reach the same entry; null
            // becomes "", which has no entry and falls back to the default key.
            var key = IconKeys.TryGetValue((ext ?? "").TrimStart('.'), out var found) ? found : "DocumentRegular";
            // Gives null when there is no application, or when the resource is missing or is not a
            // Geometry.
            return Application.Current?.TryFindResource(key, out var resource) == true ? resource as Geometry : null;
        }
    }
}
