/*
 * Filters a tag sequence. One method collects every tag that also implements IRalrovoSerializable,
 * and the other returns the first tag of a requested type. Both treat a null sequence as empty
 * instead of throwing.
 */
namespace RALROVO.Core.Extensibility
{
    #region .net

    using System;
    using System.Collections.Generic;

    using RALROVO.Core.Persistence.Serialization;
    #endregion

    public static class ITaggableHelper
    {
        // -------------------- Serialization Tags --------------------
        public static List<IRalrovoSerializable> ExtractSerializableTags(IEnumerable<ITag> tags)
        {
            var serTags = new List<IRalrovoSerializable>();

            if (tags != null)
            {
                foreach (var item in tags)
                {
                    // Tags that are not serializable are skipped, and the order of the rest is
                    // kept.
                    var serTag = item as IRalrovoSerializable;
                    if (serTag != null)
                    {
                        serTags.Add(serTag);
                    }
                }
            }

            return serTags;
        }

        public static Boolean TryGetFirstOfType<T>(IEnumerable<ITag> tags, out T tag)            
        {
            if (tags != null)
            {
                foreach (var item in tags)
                {
                    // The is test also matches subtypes and interfaces, so T may be an interface
                    // such as IRalrovoSerializable.
                    if (item is T)
                    {
                        tag = (T)item;
                        return true;
                    }
                }
            }

            tag = default(T);
            return false;
        }
    }
}
