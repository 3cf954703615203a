using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using SnmpSharpNet;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SNMPClient
{
    partial class SNMPClientAuxiliary
    {
        /// <summary>
        /// Puts the value of one variable binding (a polled response or a trap) into the item's
        /// variable; false for a value type the driver does not take, which its callers report.
        /// </summary>
        public static bool ParseVariable(Vb vb, UpdaterItem updaterItem)
        {
            switch (vb.Value.Type)
            {
                case SnmpConstants.SMI_INTEGER:
                    updaterItem.CommVariable.SetInt64Value(ValueSelection.Actual, ((Integer32)vb.Value).Value, RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
                    return true;
                case SnmpConstants.SMI_COUNTER32:
                case SnmpConstants.SMI_GAUGE32:
                case SnmpConstants.SMI_TIMETICKS:
                    updaterItem.CommVariable.SetInt64Value(ValueSelection.Actual, ((UInteger32)vb.Value).Value, RuntimeValueAttributes.NowAndGood, ValueTransformation.UserToRuntime);
                    return true;
                case SnmpConstants.SMI_STRING:
                    UpdateStringValue(updaterItem, vb.Value.ToString());
                    return true;
                default:
                    return false;
            }
        }
    }
}
