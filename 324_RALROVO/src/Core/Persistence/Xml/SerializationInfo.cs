/*
 * Pairs an XElement being written with an integer Uid that starts at zero.
 */
using System.Xml.Linq;

namespace RALROVO.Core.Persistence.Xml
{
    class SerializationInfo
    {
        public int Uid;
        public XElement WriteElement;

        public SerializationInfo(XElement element)
        {
            Uid = 0;
            WriteElement = element;
        }
    }
}
