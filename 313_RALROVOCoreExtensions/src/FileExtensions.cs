/*
 * Extension methods over DirectoryInfo and FileInfo that create nested directories, turn absolute
 * paths into paths relative to a reference directory, and read or write whole files as bytes or
 * text. The file and current-directory overloads of ToRelativePath all call the two-argument
 * DirectoryInfo overload. That overload compares lower-cased path segments and returns null when
 * the two paths share no leading segment.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RALROVO.Core.Extensions
{
    public static class FileExtensions
    {
        public static DirectoryInfo CreateDeep(this DirectoryInfo path, params string[] subpaths)
        {
            // Directory.CreateDirectory creates every missing level of the root and does nothing
            // if it already exists.
            var rootDirectory = Directory.CreateDirectory(path.FullName);

            var existingDirName = string.Empty;
            // Joins the subpaths into one relative path, e.g. "a","b" becomes a/b with the
            // platform separator, so that one CreateSubdirectory call builds every level; with no
            // subpaths the string stays empty and the root is returned.
            for (int i = 0; i < subpaths.Length; i++)
            {
                existingDirName = Path.Combine(existingDirName, subpaths[i]);
            }

            if (string.IsNullOrEmpty(existingDirName))
                return rootDirectory;

            return rootDirectory.CreateSubdirectory(existingDirName);
        }

        /// <summary>
        /// Рассчитывает путь к заданной (path) директории относительно заданной директории, как будто она была корнем пути
        /// </summary>
        /// <param name="path">Вычисляемая директория</param>
        /// <param name="relPathRef">Директория, представляющая собой корень пути с фактическим расположением</param>
        /// <returns>ДиректорияИнфо с путем относительно рассчитываемой директории</returns>
        public static DirectoryInfo ToRelativePath(this DirectoryInfo path, DirectoryInfo relPathRef)
        {
            // Both paths are lower-cased before splitting, so the comparison ignores case and the
            // rebuilt result is lower-case too.
            string[] SplitedPathsList(string p) => p.ToLowerInvariant()
                .Split(Path.DirectorySeparatorChar).ToArray();

            string[] relatePathRef = SplitedPathsList(relPathRef.FullName);
            string[] currPath = SplitedPathsList(path.FullName);

            // depth counts the leading segments both paths share. Example: reference c:\a\b\c and
            // path c:\a\d give depth 2, so 4-2 = 2 ".." steps climb from c back to a, then "d" is
            // appended: ..\..\d.
            int depth = currPath
                .TakeWhile((c, i) => i < relatePathRef.Length && c == relatePathRef[i])
                .Count();

            if(depth == 0)
                return null;

            string newPath = Path.Combine(string.Concat(Enumerable.Repeat($"..{Path.DirectorySeparatorChar}", (relatePathRef.Length - depth)).ToArray()), string.Join(Path.DirectorySeparatorChar.ToString(), currPath, depth, currPath.Length - depth));

            // Equal paths leave nothing to combine, so ".\" for the reference directory itself is
            // returned instead.
            if (string.IsNullOrEmpty(newPath))
                return new DirectoryInfo($".{Path.DirectorySeparatorChar}");
            return new DirectoryInfo(newPath);
        }

        public static DirectoryInfo ToRelativePath(this DirectoryInfo path) =>
            ToRelativePath(path, new DirectoryInfo(Directory.GetCurrentDirectory()));

        public static FileInfo ToRelativePath(this FileInfo path)
        {
            var relDirname = ToRelativePath(path.Directory);

            if (relDirname == null)
                return null;

            // ToString is used so the relative text is kept; FullName would resolve it against the
            // current directory again.
            return new FileInfo(Path.Combine(relDirname.ToString(), path.Name));
        }

        public static FileInfo ToRelativePath(this FileInfo path, DirectoryInfo relPathRef)
        {
            var relDirname = ToRelativePath(path.Directory, relPathRef);

            if (relDirname == null)
                return null;

            return new FileInfo(Path.Combine(relDirname.ToString(), path.Name));
        }

        public static FileInfo GetFileInfo(this DirectoryInfo path, string subfilename) =>
            new FileInfo(Path.Combine(path.FullName, subfilename));

        public static DirectoryInfo GetDirInfo(this DirectoryInfo path, string subdir) =>
            new DirectoryInfo(Path.Combine(path.FullName, subdir));

        public static void WriteData(this FileInfo path, byte[] data)
        {
            // FileMode.Create truncates an existing file, so afterwards the file holds exactly
            // data.
            using (var stream = new FileStream(path.FullName, FileMode.Create))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        public static byte[] ReadData(this FileInfo path)
        {
            // OpenOrCreate creates an empty file when none exists, and the read then sees an empty
            // stream.
            using (var stream = new FileStream(path.FullName, FileMode.OpenOrCreate))
            {
                return Streams.ConvertToByteArray(stream);
            }
        }

        public static void WriteText(this FileInfo path, string data)
        {
            // CreateText needs the parent directory to exist, and it overwrites any existing file.
            if (!path.Directory.Exists)
                path.Directory.Create();
            using (var textWriter = path.CreateText())
            {
                textWriter.Write(data);
            }
        }

        public static string ReadText(this FileInfo path, string data)
        {
            using (StreamReader textReader = path.OpenText())
            {
                    return textReader.ReadToEnd();
            }
        }

        
    }
}
