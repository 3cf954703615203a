/*
 * Identifies a piece of stored project data by project Guid, a chain of parents, type, name and
 * optional variation, and converts that identity in three directions: to a storage FileKey whose
 * index 0 parent is "project" with the Guid, to a relative path "projects/<guid>/<parent
 * levels>/<name>[___<variation>].<type>", and back from a FileKey or such a path. The static
 * factories build ids whose parents carry only a type. In filter mode, null names and types become
 * "*" wildcards so the same path builder also produces search patterns.
 */
using RALROVO.SCADA.ProjectStorage.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// One level of the parent chain; in plain paths an empty or null Name drops the name directory
    /// level, and in filter paths a null Name or Type becomes "*".
    /// </summary>
    public struct ScadaDataParent
    {
        private string m_Type;

        public string Name;
        /// <summary>
        /// not empty
        /// </summary>
        public string Type
        {
            get { return m_Type; }
            set
            {
                // The setter rejects null or empty values by throwing a plain Exception.
                if (string.IsNullOrEmpty(value))
                    throw new Exception($"{nameof(ScadaDataParent)}.{nameof(Type)} cannot be empty.");
                m_Type = value;
            }
        }

        public ScadaDataParent(string type, string name)
        {
            m_Type = type;
            Name = name;
        }

    }


    public struct ScadaDataId
    {
        /// <summary>
        /// May be empty (not null)
        /// </summary>
        public string Type;

        /// <summary>
        /// May be null (represents all names) and then Variation must be null too.
        /// </summary>
        public string Name;

        public string Variation;

        public bool ExactVariation;

        public Guid ProjectId;

        /// <summary>
        /// values may be null for all names/types -> represents any names/types combinations
        /// </summary>
        public ScadaDataParent[] Parents;

        /// <summary>
        /// Static and writable, so a change affects GetFileName and ExtractVariation for every id;
        /// e.g. name "pump", variation "v2", type "xml" gives "pump___v2.xml".
        /// </summary>
        public static string VariationSeparator = "___";

        public ScadaDataId(Guid projectId, string type, string name, string variation, params ScadaDataParent[] parents)
        {
            Type = type;
            Name = name;
            Variation = variation;
            ExactVariation = true;
            ProjectId = projectId;
            Parents = parents;
        }

        public static ScadaDataId ForProjectFile(Guid projectId, string type)
        {
            // The name is the project Guid in XmlConvert form, with no variation and an empty
            // parent array.
            return FromSimpleParentsWithVariation(projectId, type, XmlConvert.ToString(projectId), null);
        }

        public static ScadaDataId ForProjectFileWithSuffix(Guid projectId, string type, string suffix)
        {
            // E.g. suffix "backup" yields the name "<guid>-backup".
            return FromSimpleParentsWithVariation(projectId, type, XmlConvert.ToString(projectId) + "-" + suffix, null);
        }

        public static ScadaDataId ForProjectFileWithName(Guid projectId, string type, string name)
        {
            return FromSimpleParentsWithVariation(projectId, type, name, null);
        }

        public static ScadaDataId FromSimpleParents(Guid projectId, string type, string name, params string[] parentTypes)
        {
            return FromSimpleParentsWithVariation(projectId, type, name, null, parentTypes);
        }

        public static ScadaDataId FromSimpleParentsWithVariation(Guid projectId, string type, string name, string variation, params string[] parentTypes)
        {
            // Each parent type gets a null name, so plain paths contain only the type folder and
            // filter paths add a "*" folder for the name.
            return new ScadaDataId(projectId, type, name, variation, parentTypes.Select(o => new ScadaDataParent(o, null))
                .ToArray());
        }

        public static ScadaDataId FromFileKeyAndVariation(FileKeyAndVariation fileInfo)
        {
            // Only a parent with Index 0 and type "project" counts; its Name must parse as a Guid,
            // otherwise XmlConvert.ToGuid throws.
            var projectParent = fileInfo.Key.Parents?.FirstOrDefault(o => o.Index == 0 && o.Type == "project");
            if (projectParent == null)
                throw new Exception($"Storage file must contains a ProjectId in parents: {fileInfo.Key.AsPath(false)}");
            var projectId = XmlConvert.ToGuid(projectParent.Name);
            // Skip(1) drops the first entry by position, which the code expects to be the project
            // parent found above; the remaining parents keep their order.
            var parents = fileInfo.Key.Parents.Skip(1).Select(o => new ScadaDataParent(o.Type, o.Name)).ToArray();
            return new ScadaDataId(projectId, fileInfo.Key.Type, fileInfo.Key.Name,
                fileInfo.Variation.Variation, parents);
        }

        /// <summary>
        /// Splits at the last separator. "pump___v2" returns "v2" and leaves "pump"; "a___b___c"
        /// returns "c" and leaves "a___b"; a name without the separator returns "" unchanged; null
        /// becomes "" and returns "".
        /// </summary>
        public static string ExtractVariation(ref string nameWithoutExt)
        {
            if (nameWithoutExt == null)
                nameWithoutExt = string.Empty;
            var idx = nameWithoutExt.LastIndexOf(VariationSeparator);
            var variation = idx < 0 ? string.Empty : nameWithoutExt.Substring(idx + VariationSeparator.Length);
            nameWithoutExt = idx < 0 ? nameWithoutExt : nameWithoutExt.Substring(0, idx);
            return variation;
        }

        public FileKey GetFileKey()
        {
            return GetFileKey(false, out var variation);
        }

        /// <summary>
        /// Parents are renumbered from 1 after the project entry at 0. With extractVariation true,
        /// the Name field of this struct is rewritten in place (a null Name becomes ""), so calling
        /// it twice can strip a second variation.
        /// </summary>
        public FileKey GetFileKey(bool extractVariation, out string variation)
        {
            var parents = new List<FileParent> { new FileParent() { Index = 0, Type = "project", Name = XmlConvert.ToString(ProjectId) } };
            if (Parents != null)
                for (int i = 0; i < Parents.Length; i++)
                    parents.Add(new FileParent() { Index = i + 1, Type = Parents[i].Type, Name = Parents[i].Name });

            variation = extractVariation ? ExtractVariation(ref Name) : null;
            return new FileKey(type: Type, name: Name, parents: parents);
        }

        private string EscapePathPart(string part)
        {
            // Only maps null to empty; no characters are escaped.
            return part ?? string.Empty;
        }

        private string GetDotExt(bool asFilter = false)
        {
            // Type "xml" gives ".xml"; a blank Type gives ".*" in filter mode and "" otherwise.
            return !string.IsNullOrWhiteSpace(Type) ? "." + EscapePathPart(Type) : asFilter ? ".*" : string.Empty;
        }

        public string GetFileName(bool asFilter = false)
        {
            var dotExt = GetDotExt(asFilter);
            // Name "pump", Type "xml": "pump.xml" without variation, "pump___v2.xml" with
            // variation "v2"; in filter mode a null Name and blank Type give "*.*".
            return string.IsNullOrEmpty(Variation)
                ? string.Format("{0}{1}", (asFilter && Name == null) ? "*" : EscapePathPart(Name), dotExt)
                : string.Format("{0}{2}{3}{1}", (asFilter && Name == null) ? "*" : EscapePathPart(Name), dotExt, EscapePathPart(VariationSeparator), EscapePathPart(Variation));
        }

        public bool IsDirectory()
        {
            // True only when both Name and Type are null or empty, as in ids parsed with
            // isDirectory set.
            return string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Type);
        }

        public string GetFilePath(bool withFileName = true, bool asFilter = false)
        {
            var path = new StringBuilder();

            path.Append($"projects{Path.DirectorySeparatorChar}{XmlConvert.ToString(ProjectId)}{Path.DirectorySeparatorChar}");

            // Parents must be non-null here, unlike in GetFileKey, which tolerates null.
            foreach (var parent in Parents)
            {
                if (asFilter)
                    path.Append($"{((parent.Type == null) ? "*" : EscapePathPart(parent.Type))}{Path.DirectorySeparatorChar}{((parent.Name == null) ? "*" : EscapePathPart(parent.Name))}{Path.DirectorySeparatorChar}");
                else
                    if (string.IsNullOrEmpty(parent.Name))
                        path.Append($"{EscapePathPart(parent.Type)}{Path.DirectorySeparatorChar}");
                    else
                        path.Append($"{EscapePathPart(parent.Type)}{Path.DirectorySeparatorChar}{EscapePathPart(parent.Name)}{Path.DirectorySeparatorChar}");
            }
            if (withFileName)
                path.Append(GetFileName(asFilter));

            return path.ToString();
        }

        /// <summary>
        /// Parses the output of GetFilePath back into an id. Every folder after the Guid becomes
        /// its own parent with a lowercased type and an empty name, so
        /// "projects/&lt;guid&gt;/line/L1/pump___v2.xml" yields parents "line" and "l1", type
        /// "xml", name "pump", variation "v2".
        /// </summary>
        public static ScadaDataId FromProjectFilePath(string projectFilePath, bool isDirectory = false)
        {
            if (string.IsNullOrWhiteSpace(projectFilePath))
                throw new ArgumentNullException("ProjectFilePath cannot be empty.");

            var pathParts = projectFilePath.Split(Path.DirectorySeparatorChar);
            var parents = new List<ScadaDataParent>();
            var projectId = Guid.Empty;
            // The last split part is never made a parent, so a directory path ending in a
            // separator keeps all its folders, because only the trailing empty part is dropped.
            for (int i = 0; i < pathParts.Length - 1; i++)
            {
                if (i == 0)
                {
                    if ("projects".Equals(pathParts[i], StringComparison.CurrentCultureIgnoreCase) && i < pathParts.Length - 1)
                    {
                        try
                        {
                            projectId = XmlConvert.ToGuid(pathParts[i + 1]);
                        }
                        catch
                        {
                            // Any parse error is replaced by this message; the original exception
                            // is not kept.
                            throw new Exception($"ProjectId it not of type Guid in ProjectFilePath '{projectFilePath}'.");
                        }
                        // Skips the Guid part so it is not added as a parent.
                        i++;
                    }
                    else
                        throw new Exception($"ProjectFilePath '{projectFilePath}' is not in format 'projects\\<projectId>\\*'.");
                }
                else
                    parents.Add(new ScadaDataParent(pathParts[i].ToLower(), string.Empty));
            }
            // For directories type, name and variation stay null, so IsDirectory is true for the
            // result.
            string type = null, name = null, variation = null;
            if (!isDirectory)
            {
                // No extension leaves Type as the empty string.
                type = Path.GetExtension(projectFilePath).TrimStart(new[] { ('.') });
                name = Path.GetFileNameWithoutExtension(projectFilePath);
                variation = ExtractVariation(ref name);
            }
            return new ScadaDataId(projectId, type, name, variation, parents.ToArray());
        }

        public string ToStringLog(bool asFilter = false)
        {
            return GetFilePath(true, asFilter);
        }
    }
}
