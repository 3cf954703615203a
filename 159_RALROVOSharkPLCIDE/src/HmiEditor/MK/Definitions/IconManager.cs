/*
 * Provides one lazily created IconManager that collects the IconInfo exports from
 * GlobalContext.Container and serves them by Id, or as a list sorted by Id on each read. The first
 * read of Current runs the constructor.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using RALROVO.ApplicationModel.Infrastructure;

    namespace IconManager
    {
        public class IconManager
        {
            Dictionary<uint, IconInfo> m_IconInfosDictionary;

            [ImportMany]
            private IconInfo[] m_IconInfos;

            public IEnumerable<IconInfo> IconInfos
            {
                get { return m_IconInfos.OrderBy(iconInfo => iconInfo.Id); }
            }

            static public IconManager Current
            {
                get
                {
                    if (m_Current == null)
                    {
                        m_Current = new IconManager();
                    }
                    return m_Current;
                }
            }

            IconManager()
            {
                // Has to run before the loop, because it fills m_IconInfos, which stays null until
                // then.
                GlobalContext.Container.ComposeParts(this);

                m_IconInfosDictionary = new Dictionary<uint, IconInfo>();
                foreach (var iconInfo in m_IconInfos)
                {
                    // Add throws on a repeated Id, so a single duplicate export makes construction
                    // fail.
                    m_IconInfosDictionary.Add(iconInfo.Id, iconInfo);
                }
            }

            public bool TryGetIconInfo(uint id, out IconInfo iconInfo)
            {
                return m_IconInfosDictionary.TryGetValue(id, out iconInfo);
            }

            public IconInfo GetIconInfo(uint id)
            {
                IconInfo iconInfo;
                // An unknown Id gives null rather than throwing.
                return TryGetIconInfo(id, out iconInfo) ? iconInfo : null;
            }

            static private IconManager m_Current;
        }
    }
}
