/*
 * Keeps a dictionary from integer keys to lists of parser points; Elements returns that same
 * dictionary, so callers change its contents directly.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    class DeviceMap
    {
        Dictionary<int, List<SimpleParserPoint>> m_Map = new Dictionary<int, List<SimpleParserPoint>>();
        public Dictionary<int, List<SimpleParserPoint>> Elements
        {
            get
            {
                return m_Map;
            }
        }
    }
}
