/*
 * Builds tables that map an item to the names of the nested subgroups leading to it in a
 * TaggableGroup tree, and renders that chain as a separator-joined path. PathTableHelper walks the
 * tree once through CreateFromTaggableGroup and stores a segment array for every element.
 * PathTableHelpers keeps several such tables under string ids and returns a caller-given default
 * when an id is not registered.
 */
namespace RALROVO.Core.Collections.Groups
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using RALROVO.Core.Extensibility;
    using RALROVO.Core.Persistence.Serialization;

    public class PathTableHelpers<T>
    {
        private Dictionary<String, PathTableHelper<T>> m_Helpers;

        public PathTableHelpers()
        {
            this.m_Helpers = new Dictionary<String, PathTableHelper<T>>();
        }

        public void AddHelper(String helperId, PathTableHelper<T> helper)
        {
            if (helperId == null)
            {
                throw new ArgumentNullException("helperId");
            }

            // Indexer assignment replaces an earlier helper with the same id instead of throwing
            // on a duplicate.
            this.m_Helpers[helperId] = helper;
        }

        public String GetPath(T item, String helperId, Char separator, Boolean escapeSeparator, String defaultPath)
        {
            PathTableHelper<T> helper;
            // An unknown id returns defaultPath unchanged; a null helperId makes TryGetValue throw
            // ArgumentNullException.
            if (this.m_Helpers.TryGetValue(helperId, out helper))
            {
                return helper.GetPath(item, separator, escapeSeparator);
            }

            return defaultPath;
        }
    }

    public class PathTableHelper<T>
    {
        private PathTableHelper()
        {
            this.m_Mapping = new Dictionary<T, String[]>();
        }

        /// <summary>
        /// Recursive: elements directly in the group map to pathSegments, and each subgroup
        /// recurses with a new array one longer that ends in the subgroup name. All elements of one
        /// group share the same array. If transform yields the same key for two elements, the later
        /// one wins.
        /// </summary>
        private void Append<K>(TaggableGroup<K> taggableGroup, Func<K, T> transform, String[] pathSegments) where K : IRalrovoSerializable, ITaggable
        {
            foreach (var element in taggableGroup.SimpleElements)
            {
                this.m_Mapping[transform(element)] = pathSegments;
            }

            foreach (var elementGroup in taggableGroup.SubGroups)
            {
                // Example: root has an empty path, subgroup A gets {A}, and its subgroup B gets
                // {A, B}.
                var subPath = new String[pathSegments.Length + 1];
                Array.Copy(pathSegments, subPath, pathSegments.Length);
                subPath[subPath.Length - 1] = elementGroup.Name;

                this.Append(elementGroup, transform, subPath);
            }
        }

        public static PathTableHelper<T> CreateFromTaggableGroup<K>(TaggableGroup<K> taggableGroup, Func<K, T> transform) where K : IRalrovoSerializable, ITaggable
        {
            PathTableHelper<T> ptHelper = new PathTableHelper<T>();
            // The root adds no segment, so elements directly in the root render as an empty path.
            String[] pathSegments = new String[0];

            ptHelper.Append(taggableGroup, transform, pathSegments);

            return ptHelper;
        }

        /// <summary>
        /// Each segment is preceded by the separator, so {A, B} with '/' gives /A/B. An item not in
        /// the table gives an empty string. With escaping, a separator inside a name is doubled, so
        /// the segment a/b becomes a//b.
        /// </summary>
        public String GetPath(T item, Char separator, Boolean escapeSeparator)
        {
            StringBuilder path = new StringBuilder();

            String escapingSeparatorPattern = escapeSeparator ? separator.ToString() : null;

            String[] currentMapping;
            if (m_Mapping.TryGetValue(item, out currentMapping))
            {
                if (currentMapping != null)
                {
                    for (int i = 0; i < currentMapping.Length; i++)
                    {
                        path.Append(separator);
                        if (!escapeSeparator)
                        {
                            path.Append(currentMapping[i]);
                        }
                        else
                        {
                            path.Append(currentMapping[i].Replace(escapingSeparatorPattern, escapingSeparatorPattern + escapingSeparatorPattern));
                        }
                    }
                }
            }

            return path.ToString();
        }

        /// <summary>
        /// Item to its shared segment array, filled only by Append during CreateFromTaggableGroup.
        /// </summary>
        private Dictionary<T, String[]> m_Mapping;
    }
}
