/*
 * Names the DateTime input/output core and creates it. CreateInstance expects the owning DataPoint
 * first; any other object there becomes null through the as cast.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;

    public class DateTimeInputOutputDescription : DPCoreDescription
    {
        public DateTimeInputOutputDescription()
            : base("DateTime input/output") { }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new DateTimeInputOutput(creationParameters[0] as DataPoint);
        }
    }
}
