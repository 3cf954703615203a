/*
 * Marks a value as belonging to the efficiency block. It carries no data, so writing and loading
 * XML do nothing, and CloneParameters hands back the same instance rather than a copy.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class EfficencyBlockParameters : ITalneroValueParameters
    {
        #region ITalneroValueParameters Members

        public void WriteToXml(XmlWriter writer)
        {
            
        }

        public void LoadFromXml(System.Xml.XmlReader reader)
        {
            
        }

        public ITalneroValueParameters CloneParameters()
        {
            return this;
        }
        #endregion
        
    }
}
