/*
 * Converts between FileKey objects and backslash-separated project paths, and provides path
 * helpers that split only on backslash whatever the host OS. FileKeyToPath builds
 * "projects\<name>\<type>\..." from a key whose parents begin with a project.
 * FileKeyFilterFromPath parses such a path, with or without the "projects" prefix, into a key
 * usable as a filter. IsFolderUnderAnyParentFolder tests a path's prefixes against a set.
 * RALROVOPath mirrors the System.IO.Path helpers with backslash as the only separator.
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
            if (key != null)
            {
                // Either part alone is enough. Name "a" with a null Type gives "a.".
                if (key.Name != null || key.Type != null)
                {
                    return $"{key.Name}.{key.Type}";
                }
            }

            return null;
        }

        public static string FileKeyToPath(FileKey key, bool pathOnly = false)
        {
            var sb = new StringBuilder();

            if (key.Parents == null || key.Parents.Count == 0)
            {
                return null;
            }

            // Sorts the key's own Parents list in place by Index, so the caller's key is reordered
            // as well.
            key.Parents.Sort((p1, p2) => p1.Index.CompareTo(p2.Index));

            // The lowest-index parent must have index 0 and type "project", otherwise there is no
            // path.
            if (key.Parents[0].Index != 0 || key.Parents[0].Type != "project")
            {
                return null;
            }

            sb.Append($"projects\\{key.Parents[0].Name}\\");

            for (var i = 1; i < key.Parents.Count; i++)
            {
                // Deeper levels add their Type, not their Name, as the folder segment. For
                // example, project "P" followed by a parent of type "screens" yields
                // "projects\P\screens\".
                sb.Append($"{key.Parents[i].Type}\\");
            }

            if (!pathOnly)
            {
                if (key.Name != null || key.Type != null)
                {
                    sb.Append($"{key.Name}.{key.Type}");
                }
            }

            return sb.ToString();
        }

        // Creates a FileKey from path that can be used as filter (name and type may be null).
        public static FileKey FileKeyFilterFromPath(string path, bool folder, out string error)
        {
            error = null;
            
            if (folder)
            {
                // Folders may end with a backslash. Files may not, because the last component has
                // to be the file name.
                path = path.TrimEnd('\\');
            }
            else
            {
                if (path.EndsWith("\\"))
                {
                    error = "Path of a file cannot ends with backslash.";
                    return null;
                }
            }

            var pathComps = path.TrimEnd('\\').Split('\\');

            int index;
            // A guid after "projects", compared case-insensitively, places the project at
            // component 1. A leading bare guid places it at component 0.
            if (pathComps.Length > 1 && pathComps[0].ToLower() == "projects" && Guid.TryParse(pathComps[1], out _))
            {
                index = 1;
            }
            else if (pathComps.Length > 0 && Guid.TryParse(pathComps[0], out _))
            {
                index = 0;
            }
            else
            {
                error = "Path must begins with 'projects\\<projectGuid>\\' or '<projectGuid>\\'.";
                return null;
            }

            // For a last component "b.xml", name is "b" and type is "xml". For "b" alone, type is
            // an empty string.
            var name = folder ? null : RALROVOPath.GetFileNameWithoutExtension(pathComps[pathComps.Length - 1]);
            var type = folder ? null : RALROVOPath.GetExtension(pathComps[pathComps.Length - 1]).TrimStart('.');

            // The check fails only when both parts are blank, so ".xml" or "b" still pass.
            if (!folder && string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(type))
            {
                error = "File name in path must not be empty.";
                return null;
            }

            var res = new FileKey(type, name).AddParent("project", pathComps[index]);

            var i = index + 1;
            // Middle components become parents with the component as type and a null name,
            // matching FileKeyToPath, which writes only types. For a file, the last component is
            // left out because it is the file name.
            while (i < pathComps.Length - (folder ? 0 : 1))
            {
                res.AddParent(pathComps[i], null);
                i++;
            }

            return res;
        }

        // Whether this path is under any of parent folder(s)
        // (two identical paths are considered to be under each other).
        public static bool IsFolderUnderAnyParentFolder(string folder, HashSet<string> parentFolders)
        {
            // Walks backward and tests each prefix that ends just after a backslash. For example,
            // "a\b\c\" tests "a\b\c\", then "a\b\", then "a\". A path without a trailing
            // backslash, such as "a\b", never tests itself.
            var i = folder.Length - 1;
            var found = true;

            while (found)
            {
                var next = folder.LastIndexOf('\\', i);

                // A backslash at position 0 ends the loop, so "\" alone is never tested as a
                // parent.
                found = next > 0;

                if (next > 0)
                {
                    i = next - 1;
                    var parent = folder.Substring(0, next + 1);
                    if (parentFolders.Contains(parent))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public static class RALROVOPath
    {
        public static string GetDirectoryName(string path)
        {
            // Null yields an empty string. The result keeps the trailing backslash, so "a\b.txt"
            // gives "a\".
            if (path == null)
            {
                return string.Empty;
            }

            var index = path.LastIndexOf('\\');
            if (index < 0)
            {
                return string.Empty;
            }

            return path.Substring(0, index + 1);
        }

        public static string GetFileName(string path)
        {
            if (path == null)
            {
                return string.Empty;
            }

            var index = path.LastIndexOf('\\');
            if (index < 0)
            {
                return path;
            }

            return path.Substring(index + 1);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            var name = GetFileName(path);

            // Only the last dot counts, so "a.b.xml" gives "a.b".
            var index = name.LastIndexOf('.');
            if (index < 0)
            {
                return name;
            }

            return name.Substring(0, index);
        }

        public static string GetExtension(string path)
        {
            var name = GetFileName(path);

            var index = name.LastIndexOf('.');
            if (index < 0)
            {
                return string.Empty;
            }

            // The extension includes the dot, which is why FileKeyFilterFromPath trims it.
            return name.Substring(index);
        }
        
        public static string AppendTrailingSlashIfMissing(string path)
        {
            // Null and empty strings are returned unchanged.
            if (!string.IsNullOrEmpty(path) && !path.EndsWith("\\"))
            {
                path += "\\";
            }
            return path;
        }
    }
}
