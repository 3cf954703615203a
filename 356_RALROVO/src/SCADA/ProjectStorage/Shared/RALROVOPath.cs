/*
 * Path helpers modelled on System.IO.Path that work on plain strings and treat only the backslash
 * as a separator. The Get methods return an empty string for null input.
 */
namespace RALROVO.SCADA.ProjectStorage.Shared
{
    /// <summary> Statická třída exposující funkce obdobné <see cref="Path"/>. </summary>
    public static class RALROVOPath
    {
        public static string GetDirectoryName(string path)
        {
            if (path == null) return string.Empty;
            int pos = path.LastIndexOf('\\');
            if (pos < 0) return string.Empty;
            // Keeps the trailing backslash, so a\b\c.txt gives a\b\.
            return path.Substring(0, pos + 1);
        }

        public static string GetFileName(string path)
        {
            if (path == null) return string.Empty;
            int pos = path.LastIndexOf('\\');
            if (pos < 0) return path;
            return path.Substring(pos + 1);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            string file = GetFileName(path);
            int pos = file.LastIndexOf('.');
            if (pos < 0) return file;
            return file.Substring(0, pos);
        }

        public static string GetExtension(string path)
        {
            string file = GetFileName(path);
            int pos = file.LastIndexOf('.');
            if (pos < 0) return string.Empty;
            // The extension keeps its dot and comes from the last dot only, so x.tar.gz gives .gz.
            return file.Substring(pos);
        }

        public static string AppendTrailingSlashIfMissing(string path)
        {
            // Null and empty paths are returned unchanged.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("\\")) path += "\\";
            return path;
        }
    }
}
