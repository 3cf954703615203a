/*
 * Pairs an XElement being written with an integer Uid that starts at 0.
 */
using System.Xml.Linq;

namespace RALROVO.Core.Persistence.Xml
{
    internal class SerializationInfo
    {        
        public int Uid;
        public XElement WriteElement;

        public SerializationInfo(XElement element)
        {
            this.Uid = 0;
            this.WriteElement = element;
        }
    }
}
