/*
 * Holds a growable list of section creators, copied from the sequence given to the constructor and
 * extended by Add; Creators returns that same list, so later additions show up when it is
 * enumerated.
 */
using RALROVO.SharkPLC.ExecutableImage;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class AvailableSectionCreators
    {
        private readonly List<ISectionCreator> m_Creators;

        public IEnumerable<ISectionCreator> Creators { get { return m_Creators; } }

        public AvailableSectionCreators(IEnumerable<ISectionCreator> sectionCreators)
        {
            m_Creators = new List<ISectionCreator>(sectionCreators);
        }

        public void Add(ISectionCreator creator)
        {
            m_Creators.Add(creator);
        }
    }
}
