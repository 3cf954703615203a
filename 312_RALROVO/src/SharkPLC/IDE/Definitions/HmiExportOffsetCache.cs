/*
 * Caches, per activity context, the data needed to export HMI links. It keeps HmiOffsetData
 * objects keyed by controller and link, and for each Image a map from variable full names to their
 * sections and communication UIDs. The static lookups read Current and use these caches when an
 * instance is active; otherwise they scan the Image or query the id sources directly. One lock
 * object guards both maps during creation, clearing and disposal, and after disposal both maps are
 * set to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using CommunicationUidSection = RALROVO.SharkPLC.ExecutableImage.CommunicationUidSection;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class HmiExportOffsetCache : ActivityContextBase
    {
        /// <summary>
        /// Keyed by the hash code of the controller id text joined with the link text, not by the
        /// link object itself.
        /// </summary>
        private Dictionary<int, HmiOffsetData> m_Cache;
        readonly protected object m_OffsetLocker = new object();
        /// <summary>
        /// Built lazily per Image by GetPerImageCache, with one entry for each variable in that
        /// image.
        /// </summary>
        private Dictionary<Image, PerImageCache> m_PerImageCache;

        public HmiExportOffsetCache()
        {
            m_Cache = new Dictionary<int, HmiOffsetData>();
            m_PerImageCache = new Dictionary<Image, PerImageCache>();
        }

        public override bool ExtendsLifetime { get { return false; } }

        public void ClearHmiOffsetData()
        {
            lock (m_OffsetLocker)
            {
                m_Cache.Clear();
                m_PerImageCache.Clear();
            }
        }

        /// <summary>
        /// Creates the HmiOffsetData at most once per key. A later call with the same controller id
        /// and link text gets the stored instance, whatever image, idMap or uidSection it passes.
        /// The factory runs inside the lock.
        /// </summary>
        public HmiOffsetData GetCreateHmiOffsetData(IHmiLinkBase link, Image image, IdMap idMap, Item controller, CommunicationUidSection uidSection = null)
        {
            //Not covering the case when the controller will be deleted and the same type of controller will be added later ID of the new type can be updated with the previously deleted type's id.
            int hash = (controller.GetId().ToString() + link.ToString()).GetHashCode();
            lock (m_OffsetLocker)
            {
                return m_Cache.GetCreate(hash, () => { return new HmiOffsetData(link, image, idMap, uidSection); });
            }
        }
        /// <summary>
        /// Works like the overload above, but appends the offset path text to the key. This lets
        /// one link hold separate entries for each member path.
        /// </summary>
        public HmiOffsetData GetCreateHmiOffsetData(IHmiLinkBase link, IIdentifier linkOffsetPath, Image image, IdMap idMap, Item controller, CommunicationUidSection uidSection = null)
        {
            //Not covering the case when the controller will be deleted and the same type of controller will be added later ID of the new type can be updated with the previously deleted type's id.
            int hash = (controller.GetId().ToString() + link.ToString() + linkOffsetPath).GetHashCode();
            lock (m_OffsetLocker)
            {
                return m_Cache.GetCreate(hash, () => { return new HmiOffsetData(link, linkOffsetPath, image, idMap, uidSection); });
            }
        }
        /// <summary>
        /// Resolves the byte offset and length of a variable, or of a field inside it. With no
        /// fieldPath the whole variable is returned: for example, a variable whose type Size is 4
        /// gives offset 0 and length 4. With a fieldPath, Image.TryCalculateOffsetByPath computes
        /// the offset from the variable's type. On failure, or if the image, id or section is
        /// missing, the outputs are zero or null and the method returns false.
        /// </summary>
        public static bool GetOffsetAndLength(Image img, IIdentifier sharkVarId, IIdentifier fieldPath, out uint offset, out uint length, out DataTypeSection typeSection)
        {
            offset = 0;
            length = 0;
            typeSection = null;

            if (img == null || sharkVarId == null)
            {
                return false;
            }

            //always look for them into the main Image.

            VariableSection section = null;
            // With an active cache the section comes from the per-image map; otherwise each lookup
            // scans img.Variables one by one.
            HmiExportOffsetCache current = Current;
            if (current != null)
            {
                section = current.FindSection(img, sharkVarId);
            }
            else
            {
                section = img.Variables.FirstOrDefault(v => v.GetFullNameIdentifier().Equals(sharkVarId));
            }

            if (section == null)
                return false;

            if (fieldPath != null)
            {
                DataTypeSection outTypeSection;
                if (!Image.TryCalculateOffsetByPath(fieldPath, section.Type, out offset, out length, out outTypeSection))
                {
                    offset = 0;
                    length = 0;
                    return false;
                }
                typeSection = outTypeSection;
                return true;
            }
            else
            {
                offset = 0;
                length = (uint)section.Type.Size;
                typeSection = section.Type;
                return true;
            }

        }

        /// <summary>
        /// Not covering the case when the controller will be deleted and the same type of controller will be added later ID of the new type can be updated with the previously deleted type's id. 
        /// </summary>
        public static bool GetUID(IIdentifier path, IdMap idMap, CommunicationUidSection uidSection, out uint uid)
        {
            return GetUIDImpl(path, idMap, uidSection, out uid);
        }

        /// <summary>
        /// Caching variant. When a cache is active, the UID is stored on the variable's per-image
        /// entry after the first successful lookup. Failed lookups are not stored, so they are
        /// retried on the next call. With an active cache, a null image or a path that is not among
        /// the image's variables returns false without consulting idMap or uidSection.
        /// </summary>
        public static bool GetUID(IIdentifier path, Image img, IdMap idMap, CommunicationUidSection uidSection, out uint uid)
        {
            HmiExportOffsetCache current = Current;
            if (current != null)
            {
                if (img != null)
                {
                    PerImageCache.PerVariableItemCache cache = current.GetPerImageCache(img).GetSectionCache(path);
                    if (cache != null)
                    {
                        if (cache.CommUid == null)
                        {
                            if (GetUIDImpl(path, idMap, uidSection, out uid))
                                cache.CommUid = uid;
                        }
                        if (cache.CommUid != null)
                        {
                            uid = cache.CommUid.Value;
                            return true;
                        }
                    }
                }

                //var could not find
                uid = 0;
                return false;

            }
            else
            {
                return GetUIDImpl(path, idMap, uidSection, out uid);
            }
        }

        /// <summary>
        /// Draws on two sources. With no idMap (the live update case), the UID comes from the
        /// communication UID section by the escaped path name, and any exception there yields false
        /// with uid 0. Otherwise the VariableManager finds the variable and idMap is looked up by
        /// that variable's key.
        /// </summary>
        private static bool GetUIDImpl(IIdentifier path, IdMap idMap, CommunicationUidSection uidSection, out uint uid)
        {
            uid = 0;

            if (path == null)
            {
                return false;
            }

            if (idMap == null)
            {
                //live update case
                if (uidSection == null)
                    return false;

                try
                {
                    uid = uidSection.GetCommunicationUidByFqName(path.EscapedValue, true);
                }
                catch
                {
                    uid = 0;
                    return false;
                }

                return true;
            }
            else
            {
                var variable = CodeModel.Service.VariableManager.Current.Get(path);

                if (variable == null)
                {
                    return false;
                }

                IdMapKey key = variable.GetIdKey();

                if (idMap.TryGetValue(key, out uid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both maps under the lock and then drops them, so the instance cannot serve
        /// lookups afterwards.
        /// </summary>
        protected override void DisposeCore()
        {
            lock (m_OffsetLocker)
            {
                if (m_Cache != null)
                {
                    m_Cache.Clear();
                    m_Cache = null;
                }
                if (m_PerImageCache != null)
                {
                    m_PerImageCache.Clear();
                    m_PerImageCache = null;
                }

            }
        }

        /// <summary>
        /// May be null. The static lookups check for this and then fall back to uncached work.
        /// </summary>
        public static HmiExportOffsetCache Current
        {
            get { return ActivityContext.GetCurrent<HmiExportOffsetCache>(); }
        }

        private VariableSection FindSection(Image img, IIdentifier sharkVarId)
        {
            PerImageCache.PerVariableItemCache cache = GetPerImageCache(img).GetSectionCache(sharkVarId);
            if (cache != null)
                return cache.Section;
            return null;
        }

        /// <summary>
        /// The per-image map is built inside the lock, so it is created once per Image object;
        /// later GetSectionCache lookups on it run without the lock.
        /// </summary>
        private PerImageCache GetPerImageCache(Image img)
        {
            lock (m_OffsetLocker)
            {
                return m_PerImageCache.GetCreate(img, () => { return new PerImageCache(img); });
            }
        }

        class PerImageCache
        {
            private Dictionary<IIdentifier, PerVariableItemCache> m_VarSectionMap;

            /// <summary>
            /// Indexes every variable of the image by its full name identifier. Dictionary.Add
            /// throws if two variables share a full name.
            /// </summary>
            public PerImageCache(Image img)
            {
                m_VarSectionMap = new Dictionary<IIdentifier, PerVariableItemCache>(img.Variables.Count);
                foreach (VariableSection section in img.Variables)
                {
                    m_VarSectionMap.Add(section.GetFullNameIdentifier(), new PerVariableItemCache() { Section = section, CommUid = null });
                }
            }

            /// <summary>
            /// Returns null when the identifier is not a variable of this image.
            /// </summary>
            public PerVariableItemCache GetSectionCache(IIdentifier sharkVarId)
            {
                PerVariableItemCache section;
                m_VarSectionMap.TryGetValue(sharkVarId, out section);
                return section;
            }

            public class PerVariableItemCache
            {
                public VariableSection Section;
                /// <summary>
                /// Stays null until GetUID first resolves a UID for this variable.
                /// </summary>
                public uint? CommUid;
            }
        }
    }


}
