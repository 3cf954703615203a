/*
 * Serializable struct pairing a data point with two permission flags, one for actions and one for
 * alarms. WriteTo emits the data point through its own WriteTo and then the two flags as boolean
 * attributes. ReadFrom follows the same order: it builds a fresh DataPoint, lets it read itself,
 * then reads the flags.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.InteropServices;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("14DD764E-FB84-466C-9A9E-3C508CFFD684")]
    [StructLayout(LayoutKind.Sequential)]
    public struct DataPointDescriptor : IRalrovoSerializable
    {
        public DataPoint Dp;
        public bool CanUseActions;
        public bool CanWorkWithAlarms;

        public DataPointDescriptor(DataPoint dp, bool canUseActions, bool canWorkWithAlarms)
        {
            this.Dp = dp;
            this.CanUseActions = canUseActions;
            this.CanWorkWithAlarms = canWorkWithAlarms;
        }
        public string DefaultName
        {
            get { return "dpd"; }
        }

        public void ReadFrom(IReader reader)
        {
            // A new DataPoint is created on every read, so any Dp held before is replaced rather
            // than updated.
            Dp = new DataPoint(null);
            Dp.ReadFrom(reader);
            // Missing flag attributes read as false.
            CanUseActions = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "canAct", false);
            CanWorkWithAlarms = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "canAlr", false);
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // Dp must be set here and in ToString, because a null Dp throws
            // NullReferenceException.
            Dp.WriteTo(writer);
            writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "canAct", CanUseActions);
            writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "canAlr", CanWorkWithAlarms);
        }

        public override string ToString()
        {
            return string.Format("{0}: actions:{1}, alarms:{2}", Dp.ToString(), CanUseActions, CanWorkWithAlarms);
        }
    }
}
