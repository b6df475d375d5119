using System;
using System.Globalization;
using System.IO;
using Act.Framework;
using act.web.api.Internal.Enums;

namespace act.web.api.Internal.Extensions.Types.IO
{
    public static class PathExtensions
    {
        /// <summary>The folder path ending in the directory separator, so a file name can follow it.</summary>
        public static string PathSeparator(this string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// A file name made of the database's name, the UTC time now and the extension, such as
        /// "Demo_20240501T101502123.zip"; timestamp is that time. The span says how long a name
        /// lasts: Unique, the only span, keeps the time to the millisecond, so each call gives a
        /// new name.
        /// </summary>
        public static string TimestampFileName(this ActDatabase database, string extension, FileNameSpan span, out DateTime timestamp)
        {
            timestamp = DateTime.UtcNow;
            var stamp = timestamp.ToString("yyyyMMdd'T'HHmmssfff", CultureInfo.InvariantCulture);
            return string.Format("{0}_{1}.{2}", database.Name, stamp, (extension ?? string.Empty).TrimStart('.'));
        }
    }
}
