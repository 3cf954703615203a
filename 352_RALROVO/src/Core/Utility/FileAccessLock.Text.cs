using System;
using System.IO;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// The text/data/directory forms the build engine (340) and other IDE modules call, written
    /// from their callers as the file forms beside them (retrying while the file is held).
    /// </summary>
    public static partial class FileAccessLock
    {
        /// <summary>Deletes the directory with its content (nothing to do when it is not there).</summary>
        public static FileAccessResult DeleteDirectory(this DirectoryInfo directory, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() =>
            {
                directory.Refresh();
                if (directory.Exists)
                    directory.Delete(true);
            }, errorMessage, onFinalFailureAction);
        }

        /// <summary>Writes the text as the file's whole content.</summary>
        public static FileAccessResult WriteTextSafe(this FileInfo file, string text, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            return Retry(() => File.WriteAllText(file.FullName, text), errorMessage, onFinalFailureAction);
        }

        /// <summary>The file's whole content.</summary>
        public static byte[] ReadDataSafe(this FileInfo file, string errorMessage = null, Action<ExceptionHandlingOption, Exception> onFinalFailureAction = null)
        {
            byte[] data = null;
            Retry(() => data = File.ReadAllBytes(file.FullName), errorMessage, onFinalFailureAction);
            return data;
        }

        /// <summary>(375's certificate dialogs, 393): the file's whole text, null when it can't be read.</summary>
        public static string ReadTextSafe(this FileInfo file, string errorMessage = null, Action<ExceptionHandlingOption, Exception> handler = null)
        {
            string text = null;
            Retry(() => text = File.ReadAllText(file.FullName), errorMessage, handler);
            return text;
        }
    }
}
