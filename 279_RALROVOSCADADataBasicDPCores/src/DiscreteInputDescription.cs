/*
 * Registers the discrete input core under the name "Discrete input" and builds a DiscreteInput for
 * a given data point.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.BasicDPCores
{
    public class DiscreteInputDescription : DPCoreDescription
    {
        public DiscreteInputDescription()
            : base("Discrete input")
        {
        }
        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // If the first argument is not a DataPoint, the as cast passes a null parent.
            return new DiscreteInput(creationParameters[0] as DataPoint);   // first parameter should ever be DataPoint!
        }
    }
}
