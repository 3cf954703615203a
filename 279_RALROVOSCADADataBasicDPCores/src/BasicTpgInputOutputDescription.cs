/*
 * Names the TPG input/output core and creates it. CreateInstance expects the owning DataPoint
 * first; any other object there becomes null through the as cast.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;

    public class BasicTpgInputOutputDescription : DPCoreDescription
    {
        public BasicTpgInputOutputDescription()
            : base("Basic TPG input/output") { }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new BasicTpgInputOutput(creationParameters[0] as DataPoint);
        }
    }
}
