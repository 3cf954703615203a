/*
 * Registers the simple analog input core under its display name. CreateInstance passes only the
 * first creation parameter as the parent; a non-DataPoint becomes null, and an empty array throws.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;


namespace RALROVO.SCADA.Data.BasicDPCores {
    public class SimpleAnalogInputDescription : DPCoreDescription {
        public SimpleAnalogInputDescription ()
            : base ( "Simple analog input" )
        {
        }


        public override DPCore CreateInstance ( params object[] creationParameters )
        {
            return new SimpleAnalogInput ( creationParameters [ 0 ] as DataPoint );
        }
    }

}
