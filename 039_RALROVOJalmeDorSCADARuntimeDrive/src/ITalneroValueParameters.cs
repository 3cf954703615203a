/*
 * Contract for request-specific address parameters: XML writing, XML loading and cloning.
 */
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public interface ITalneroValueParameters
    {
        void WriteToXml(XmlWriter writer);
        void LoadFromXml(XmlReader reader);
        ITalneroValueParameters CloneParameters();
    }
}
