/*
 * Converts between project-relative file paths and FileKey values. FileKeyToPath and
 * FileKeyToFileName build backslash paths from a key, and FileKeyFilterFromPath parses a path back
 * into a key whose first parent is the project. Name and extension splitting is done with the
 * RALROVOPath helpers. IsFolderUnderAnyParentFolder tests the backslash-terminated prefixes of a
 * folder against a set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public static class ScadaUtils
    {
        public static string FileKeyToFileName(FileKey key)
        {
            if (key == null) return null;
            if (key.Name == null && key.Type == null) return null;
            // If only one part is set the dot still appears, so Name "a" with Type null gives
            // "a.".
            return $"{key.Name}.{key.Type}";
        }

        public static string FileKeyToPath(FileKey key, bool pathOnly = false, string projectNameAsSuffix = null)
        {
            StringBuilder path = new StringBuilder();
            if (key.Parents == null || key.Parents.Count == 0) return null;
            // Sorts the caller's Parents list in place by Index, so the order of the key's list
            // changes as a side effect.
            key.Parents.Sort((p1, p2) => (p1.Index.CompareTo(p2.Index)));
            if (key.Parents[0].Index != 0 || key.Parents[0].Type != "project") return null; // Projekt nemá definovaného index 0.
            path.AppendFormat("projects\\{0}", key.Parents[0].Name);
            if (!string.IsNullOrWhiteSpace(projectNameAsSuffix)) path.Append($".{projectNameAsSuffix}");
            path.Append($"\\");
            // Levels below the project contribute their Type, not their Name. For example, parents
            // project g, default and script with main.js give projects\g\default\script\main.js.
            for (int i = 1; i < key.Parents.Count; i++) path.Append($"{key.Parents[i].Type}\\");
            if (!pathOnly && (key.Name != null || key.Type != null)) path.Append($"{key.Name}.{key.Type}");
            return path.ToString();
        }

        /// <summary> Předpřipraví <see cref="FileKey.AddParent(string,string)"/>. </summary>
        /// <param name="path">Může mít formát "projects\{guid}\default\script\name.ext" nebo "{guid}\config\name.ext".</param>
        /// <param name="folder">Obsahuje adresář, nikoliv zakončení souboru.</param>
        public static FileKey FileKeyFilterFromPath(string path, bool folder, out string error)
        {
            error = null;
            if (folder) path = path.TrimEnd('\\');
            else if (path.EndsWith("\\"))
            {
                error = $"Path of a file cannot ends with backslash.";
                return null;
            }
            string[] items = path.TrimEnd('\\').Split('\\');
            int indexOffset = 0;
            Guid guid;
            // Both prefixes are accepted, and "projects" is matched without regard to case. For
            // example, projects\{g}\default\script\name.ext sets indexOffset to 1, while
            // {g}\config\name.ext sets it to 0.
            if (items.Length > 1 && items[0].ToLower() == "projects" && Guid.TryParse(items[1], out guid)) indexOffset = 1;
            else if (items.Length > 0 && Guid.TryParse(items[0], out guid)) indexOffset = 0;
            else
            {
                error = $"Path must begins with 'projects\\<projectGuid>\\' or '<projectGuid>\\'.";
                return null;
            }
            string nameWithoutExt = folder ? null : RALROVOPath.GetFileNameWithoutExtension(items[items.Length - 1]);
            string ext = folder ? null : RALROVOPath.GetExtension(items[items.Length - 1]).TrimStart('.');
            if (!folder && string.IsNullOrWhiteSpace(nameWithoutExt) && string.IsNullOrWhiteSpace(ext))
            {
                error = $"File name in path must not be empty.";
                return null;
            }
            FileKey fileKey = new FileKey(ext, nameWithoutExt).AddParent("project", items[indexOffset]);
            // Segments between the project and the file become parents, passed in the same
            // argument position as "project" for the root. For projects\g\default\script\name.ext
            // with folder false, index runs from 2 to 3 and adds default and script, while the
            // last segment supplies the name and extension.
            for (int index = indexOffset + 1; index < items.Length - (folder ? 0 : 1); index++) fileKey.AddParent(items[index], null);
            return fileKey;
        }

        public static bool IsFolderUnderAnyParentFolder(string folder, HashSet<string> parentFolders)
        {
            int end = folder.Length - 1;
            for (bool run = true; run;)
            {
                int sep = folder.LastIndexOf('\\', end);
                // Walks backwards over separators and tests each prefix up to and including a
                // backslash; a separator at index 0, or no separator, ends the loop. For a\b\c\
                // the prefixes a\b\c\, a\b\ and a\ are tried in turn.
                if (run = (sep > 0))
                {
                    if (sep > 0)
                    {
                        end = sep - 1;
                        string subfolder = folder.Substring(0, sep + 1);
                        if (parentFolders.Contains(subfolder)) return true;
                    }
                }
            }
            return false;
        }
    }
}
