/*
 * A chart axis type that differs from ChartAxis only in being serialized under the yAxis element
 * name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("EAE8344A-4DD5-4419-886D-0D01B915C21D")]
    public class ChartYAxis : ChartAxis
    {
        private const string XML_ELEMENT_yAxis = "yAxis";

        public override string DefaultName
        {
            get { return XML_ELEMENT_yAxis; }
        }
    }
}
