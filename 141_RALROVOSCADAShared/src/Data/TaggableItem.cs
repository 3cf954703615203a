/*
 * Gives items a lazily created list of tags with serialization, and provides static helpers that
 * filter elements by access rights and then prune group trees down to what remains. FilterData
 * runs FilterSimpleElements first; a null result there means filtering could not be decided, and
 * the inputs are passed out unchanged. Otherwise PruneGroups sorts the surviving elements and
 * rebuilds each group recursively, keeping only groups that still hold tags, matching elements or
 * surviving subgroups. Subclasses supply ObjectWithPermission, the object that both the rights
 * checks and group pruning look up.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Describes general item that can have tags attached (represents a folder for now)
    /// </summary>
    public abstract class TaggableItem : ITaggable, IRalrovoSerializable, IContainerOfObjectWithPermission
    {
        /// <summary>
        /// Tags attached to the item
        /// </summary>
        protected List<ITag> m_Tags;

        #region Filtering
        [Obsolete("Use the overload with rights table")]
        public static void FilterData<T, C>(
                IWriter writer,
                IEnumerable<C> elements, 
                out IEnumerable<C> filteredDataPoints,
                IEnumerable<TaggableGroup<T>> groups,
                out IEnumerable<TaggableGroup<T>> filteredGroups, 
                string serializationDictKey, 
                IList<PermissionItem> permissionsForAtLeatOneItem)
            where T : TaggableItem
            where C : class, IComparable
        {
            // Both outputs start as the inputs, so when no rights information is found, every
            // element and group passes through.
            filteredDataPoints = elements;
            filteredGroups = groups;

            List<C> filteredDataPointList = FilterSimpleElements(writer, elements, serializationDictKey, permissionsForAtLeatOneItem);
            if (filteredDataPointList != null)
            {
                filteredDataPoints = filteredDataPointList;
                filteredGroups = PruneGroups(groups, filteredDataPointList);
            }         
        }


        public static void FilterData<T, C>(
                GenericEffectiveRightsTable rightsTable,
                IEnumerable<C> elements, 
                out IEnumerable<C> filteredElements,
                IEnumerable<TaggableGroup<T>> groups,
                out IEnumerable<TaggableGroup<T>> filteredGroups, 
                IList<PermissionItem> permissionsForAtLeatOneItem)
            where T : TaggableItem
            where C : class, IComparable
        {
            // Delegates with no additional filter, so the rights table alone decides.
            FilterData<T, C>(rightsTable, null, elements, out filteredElements, groups, out filteredGroups, permissionsForAtLeatOneItem);
        }


        public static void FilterData<T, C>(
                GenericEffectiveRightsTable rightsTable,
                Func<C, bool> additionalFilter,
                IEnumerable<C> elements,
                out IEnumerable<C> filteredElements,
                IEnumerable<TaggableGroup<T>> groups,
                out IEnumerable<TaggableGroup<T>> filteredGroups,
                IList<PermissionItem> permissionsForAtLeatOneItem)
            where T : TaggableItem
            where C : class, IComparable
        {
            filteredElements = elements;
            filteredGroups = groups;

            // When a filtered list exists and groups is non-null, PruneGroups sorts that same list
            // in place, so filteredElements comes out in sorted order.
            List<C> filteredElementList = FilterSimpleElements(rightsTable, additionalFilter, elements, permissionsForAtLeatOneItem);
            if (filteredElementList != null)
            {
                filteredElements = filteredElementList;
                filteredGroups = PruneGroups(groups, filteredElementList);
            }
        }

        /// <summary>
        /// Extracts elements for which user has got at least one rights
        /// </summary>
        /// <returns>null, when unable to determine (usually there is no rights table defined)</returns>
        [Obsolete("Use the overload with rights table")]
        public static List<C> FilterSimpleElements<C>(
                IWriter writer,
                IEnumerable<C> elements,
                string serializationDictKey,
                IList<PermissionItem> permissionsForAtLeastOneItem)
        {
            // The rights table is taken from the writer's serialization parameters under
            // serializationDictKey. If there are no parameters, or no table is stored under that
            // key, the result stays null.
            SerializationParameters sP = writer.SerializationParameters;

            List<C> filteredElements = null;

            if (sP != null)
            {
                GenericEffectiveRightsTable rightsTable = sP.GetData<GenericEffectiveRightsTable>(serializationDictKey, null);

                if (rightsTable != null)
                {
                    filteredElements = new List<C>();
                    foreach (C c in elements)
                    {
                        // An element is kept when the table grants it at least one of the listed
                        // permissions.
                        if (rightsTable.PermissionGrantedForAtLeastOneItem(c, permissionsForAtLeastOneItem))
                        {
                            filteredElements.Add(c);
                        }
                    }
                }
            }
            else
            {
                filteredElements = null;
            }

            return filteredElements;
        }


        /// <summary>
        /// Extracts elements for which user has got at least one rights
        /// </summary>
        /// <returns>null, when unable to determine (usually there is no rights table defined)</returns>
        public static List<C> FilterSimpleElements<C>(
                GenericEffectiveRightsTable rightsTable,
                IEnumerable<C> elements,
                IList<PermissionItem> permissionsForAtLeastOneItem)
        {
            return FilterSimpleElements(rightsTable, null, elements, permissionsForAtLeastOneItem);
        }


        /// <summary>
        /// Extracts elements for which user has got at least one rights
        /// </summary>
        /// <returns>null, when unable to determine (usually there is no rights table defined)</returns>
        public static List<C> FilterSimpleElements<C>(
                GenericEffectiveRightsTable rightsTable,
                Func<C, bool> additionalFilter, 
                IEnumerable<C> elements,
                IList<PermissionItem> permissionsForAtLeastOneItem)
        {
            // There are three cases. With a rights table, the optional filter is applied and then
            // the rights check. With no table and no filter, the method returns null, meaning
            // undetermined. With a filter alone, only the filter is applied. The filter runs
            // first, so the rights check is skipped for elements it rejects.
            List<C> filteredElements = null;

            if (rightsTable != null)
            {
                // The capacity of 50 is only a preallocation; the list grows as needed.
                filteredElements = new List<C>(50);
                foreach (C c in elements)
                {
                    if (additionalFilter == null || additionalFilter(c))
                    {
                        if (rightsTable.PermissionGrantedForAtLeastOneItem(c, permissionsForAtLeastOneItem))
                        {
                            filteredElements.Add(c);
                        }
                    }
                }
            }
            else if (additionalFilter == null)
            {
                filteredElements = null;
            }
            else
            {
                filteredElements = new List<C>(50);
                foreach (C c in elements)
                {
                    if (additionalFilter(c))
                    {
                        filteredElements.Add(c);
                    }
                }
            }

            return filteredElements;
        }


        /// <summary>
        /// Removes groups that do not contain any simple element
        /// </summary>
        public static IEnumerable<TaggableGroup<T>> PruneGroups<T, C>(IEnumerable<TaggableGroup<T>> groups, List<C> elements)
                where T: TaggableItem
                where C : class, IComparable
        {
            // A null group list gives null. The elements list must not be null, since it is sorted
            // below.
            if (groups == null)
            {
                return null;
            }

            List<TaggableGroup<T>> filteredGroups = new List<TaggableGroup<T>>(); 

            // PruneGroup finds elements with BinarySearch, which needs the list sorted by the same
            // IComparable ordering. This call sorts the caller's list in place.
            elements.Sort();            
            foreach (TaggableGroup<T> group in groups)
            {
                TaggableGroup<T> filteredGroup = PruneGroup(group, elements);
                if (filteredGroup != null)
                {
                    filteredGroups.Add(filteredGroup);
                }
            }

            return filteredGroups;
        }


        /// <summary>
        /// Builds a new group with the same name rather than changing the original. A group is kept
        /// if it has any tag, any simple element whose ObjectWithPermission is in sortedElements,
        /// or any subgroup that survives pruning; otherwise null is returned. For example, a group
        /// with one tag and no matching elements survives with just its tag, while an untagged
        /// group whose only match lies in a subgroup keeps only that subgroup.
        /// </summary>
        private static TaggableGroup<T> PruneGroup<T, C>(TaggableGroup<T> group, List<C> sortedElements)
                where T : TaggableItem
                where C : class, IComparable
        {
            bool removed = true;

            TaggableGroup<T> newGroup = new TaggableGroup<T>(group.Name);
            if (group.Tags != null)
            {
                foreach (ITag tag in group.Tags)
                {
                    newGroup.AddTag(tag);
                    removed = false;
                }
            }

            foreach (T element in group.SimpleElements)
            {
                // The element's ObjectWithPermission is cast to C. A BinarySearch index of zero or
                // more means the element passed filtering.
                if (sortedElements.BinarySearch(element.ObjectWithPermission as C) >= 0)
                {
                    newGroup.Add(element);
                    removed = false;
                }
            }

            foreach (TaggableGroup<T> subGroup in group.SubGroups)
            {
                TaggableGroup<T> filteredSubGroup = PruneGroup(subGroup, sortedElements);
                if (filteredSubGroup != null)
                {
                    newGroup.Add(filteredSubGroup);
                    removed = false;
                }
            }

            if (!removed)
            {
                return newGroup;
            }
            else
            {
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Constructor...
        /// </summary>
        public TaggableItem()
        {
            m_Tags = null;
        }


        /// <summary>
        /// Adds tag to the local list
        /// </summary>
		public void AddTag(ITag tag)
		{
			// The list is created on first use, so items without tags keep m_Tags null.
			if (m_Tags == null)
        		m_Tags = new List<ITag>();

            m_Tags.Add(tag);
	    }


        /// <summary>
        /// Gets all the tags
        /// </summary>
        public IEnumerable<ITag> Tags
        {
            get
            {
                // Callers always get a sequence: the live list when tags exist, otherwise a new
                // empty array.
                if (m_Tags != null)
                    return m_Tags;
                else
                    return new ITag[]{};
            }
            set 
            {
                // Be careful, we always make a copy of given elements
                m_Tags = new List<ITag>(); 
                // Assigning null leaves an empty list rather than null.
                if (value != null)
                    m_Tags.AddRange(value);
            }
        }


        /// <summary>
        /// Removes one tag from the item
        /// </summary>
        public void RemoveTag(ITag tag)
        {
            if (m_Tags != null)
                m_Tags.Remove(tag);
        }


        /// <summary>
        /// Reads on object from reader stream
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            // Any tags already held are replaced by what is read.
            IList<IRalrovoSerializable> tagList = reader.ReadListOfAbstractObjects("http://schemas.example/groups", "tags", "tag");
           
            m_Tags = new List<ITag>();
            foreach (IRalrovoSerializable obj in tagList)
            {
                ITag t = obj as ITag;
                m_Tags.Add(t);
            }

            // An empty read result is stored as null, matching the state of an item that never had
            // tags. WriteTo writes nothing in either case.
            if (m_Tags.Count == 0)
                m_Tags = null;
        }


        /// <summary>
        /// Get unique ID of object
        /// </summary>
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }


        /// <summary>
        /// Writes object to writer stream
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            if (m_Tags != null && m_Tags.Count > 0)
            {
                // Tags are passed through ITaggableHelper.ExtractSerializableTags and written
                // under the same namespace and element names that ReadFrom reads.
                IEnumerable<IRalrovoSerializable> tagList = ITaggableHelper.ExtractSerializableTags(m_Tags);
                writer.WriteListOfAbstractObjects<IRalrovoSerializable>("http://schemas.example/groups", "tags", "tag", tagList);
            }
        }


        /// <summary>
        /// Gets name of item without group names separated by comma
        /// </summary>
        public abstract string DefaultName { get; }


        /// <summary>
        /// This is the object that rights tables are asked about and that PruneGroup looks up among
        /// the filtered elements. It must be an instance of the element type C for a match to be
        /// found.
        /// </summary>
        public abstract object ObjectWithPermission { get; }
    }
}
