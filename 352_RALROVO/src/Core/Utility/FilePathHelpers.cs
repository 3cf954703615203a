using System;
using System.IO;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Path helpers of the IDE's dialogs and caches (the class never came; written from
    /// its callers in 419). Windows' extended-length form (\\?\ prefix) is what a user is never shown.
    /// </summary>
    public static class FilePathHelpers
    {
        private const string ExtendedPrefix = @"\\?\";
        private const string ExtendedUncPrefix = @"\\?\UNC\";

        /// <summary>The path as a user writes it: without the extended-length prefix.</summary>
        public static string WithoutExtendedPrefix(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (path.StartsWith(ExtendedUncPrefix, StringComparison.Ordinal))
                return @"\\" + path.Substring(ExtendedUncPrefix.Length);
            if (path.StartsWith(ExtendedPrefix, StringComparison.Ordinal))
                return path.Substring(ExtendedPrefix.Length);
            return path;
        }

        /// <summary>The file's path as a user is shown it (from the callers in 332/375/419/424).</summary>
        public static string GetUserFriendlyPath(this FileSystemInfo file)
        {
            return file == null ? null : file.FullName.WithoutExtendedPrefix();
        }

        /// <summary>The path as a user is shown it.</summary>
        public static string GetUserFriendlyPath(this string path)
        {
            return path.WithoutExtendedPrefix();
        }

        /// <summary>
        /// (written from 424's table import): the file at the path, when the path is one (not empty, no
        /// invalid characters) and the file exists; its folder names are kept as written (<see cref="GetEscapedSafePath"/>).
        /// </summary>
        public static bool TryFileToFileInfo(string path, out FileInfo file)
        {
            file = null;
            if (string.IsNullOrWhiteSpace(path) || InvalidPathCharactersPresent(path))
                return false;
            var info = new FileInfo(GetEscapedSafePath(path));
            if (!info.Exists)
                return false;
            file = info;
            return true;
        }

        /// <summary>Makes a rooted path full and normalized (relative and invalid paths stay as they are).</summary>
        public static void FixPath(ref string path)
        {
            if (string.IsNullOrEmpty(path) || InvalidPathCharactersPresent(path) || !Path.IsPathRooted(path))
                return;
            path = Path.GetFullPath(path);
        }

        /// <summary>
        /// A path whose folder names may start (or end) with a dot: on Windows the extended-length
        /// form, which keeps every name as it is written; elsewhere the path itself.
        /// </summary>
        public static string GetEscapedSafePath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar != '\\' || path.StartsWith(ExtendedPrefix, StringComparison.Ordinal))
                return path;
            var full = Path.GetFullPath(path);
            return full.StartsWith(@"\\", StringComparison.Ordinal) ? ExtendedUncPrefix + full.Substring(2) : ExtendedPrefix + full;
        }

        public static bool InvalidPathCharactersPresent(string path)
        {
            return path != null && path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }

        /// <summary>The path, taken relative to the base directory when it is not rooted.</summary>
        public static string GetAbsolutePath(string baseDirectory, string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path) || string.IsNullOrEmpty(baseDirectory))
                return path;
            return Path.GetFullPath(Path.Combine(baseDirectory, path));
        }

        /// <summary>The file as stored beside the directory: relative to it where it can be, else full.</summary>
        public static string CanonicalizePath(string directory, string file)
        {
            if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(directory) || !Path.IsPathRooted(file))
                return file;
            var dir = Path.GetFullPath(directory);
            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                dir += Path.DirectorySeparatorChar;
            var dirUri = new Uri(dir);
            var fileUri = new Uri(Path.GetFullPath(file));
            if (dirUri.Scheme != fileUri.Scheme)
                return file;
            var relative = Uri.UnescapeDataString(dirUri.MakeRelativeUri(fileUri).ToString());
            if (Path.IsPathRooted(relative))
                return file;
            return relative.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
