/*
 * Describes the string input core under a display name and builds a StringInput from the first
 * creation parameter.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.BasicDPCores
{
    public class StringInputDescription : DPCoreDescription
    {
        public StringInputDescription()
            : base("String input")
        {
        }

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // A first parameter that is not a DataPoint is passed on as null.
            return new StringInput(creationParameters[0] as DataPoint);
        }
    }
}
