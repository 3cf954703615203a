/*
 * Walks a directory tree recursively and returns the latest UTC last-write time of any file in it
 * or in any nested subdirectory. Only file timestamps count; the directories' own timestamps are
 * never read.
 */
using System;
using System.IO;

namespace RALROVO.Core.IO.File {
    public static class FileMetadataHelpers {
        public static DateTime GetMaxFileTimestamp(String path) {
            // Stays DateTime.MinValue when the whole tree holds no files, since nothing replaces
            // it.
            var result = DateTime.MinValue;

            var subDirs = Directory.GetDirectories(path);
            if (subDirs != null) {
                for (var i = 0; i < subDirs.Length; i++) {
                    var dateTime = GetMaxFileTimestamp(subDirs[i]);
                    if (result < dateTime) {
                        result = dateTime;
                    }
                }
            }

            var files = Directory.GetFiles(path);
            if (files != null) {
                for (var i = 0; i < files.Length; i++) {
                    var file = new FileInfo(files[i]);
                    if (result < file.LastWriteTimeUtc) {
                        result = file.LastWriteTimeUtc;
                    }
                }
            }

            return result;
        }
    }
}
