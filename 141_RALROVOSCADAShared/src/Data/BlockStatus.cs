/*
 * Holds the current block flags and, for each of the four blocks, the time it was raised. Block
 * sets a time when its bit first turns on and resets it to DateTime.MinValue when the bit is
 * cleared. Equality covers the state and all four times, and the hash adds the same fields.
 * Serialization stores each field as an attribute in one namespace.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// The object which keeps the block status info - the actual blocking state plus the time stamps since which the actual state remains active.
    /// </summary>
    [SerializationGuid("0DB9E76E-C2D1-4C1E-93F2-129307C1E670")]
    public struct BlockStatus : IRalrovoSerializable
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        /// <summary>
        /// Default struct: state NormalMode (0) and every set time DateTime.MinValue.
        /// </summary>
        public static readonly BlockStatus NoBlock = new BlockStatus();

        private BlockState m_State;

        /// <summary>
        /// The block state.
        /// </summary>
        public BlockState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public DateTime PermanentFunctionBlockSetTime;
        public DateTime PermanentAlarmBlockSetTime;
        public DateTime ConditionalFunctionBlockSetTime;
        public DateTime ConditionalAlarmBlockSetTime;

        /// <summary>
        /// Because the times are compared, two statuses with the same flags but different set times
        /// are not equal, which makes the Block status setter notify.
        /// </summary>
        public static bool operator==(BlockStatus x, BlockStatus y)
        {
            return x.m_State == y.m_State &&
                x.ConditionalFunctionBlockSetTime == y.ConditionalFunctionBlockSetTime &&
                x.ConditionalAlarmBlockSetTime == y.ConditionalAlarmBlockSetTime &&
                x.PermanentFunctionBlockSetTime == y.PermanentFunctionBlockSetTime &&
                x.PermanentAlarmBlockSetTime == y.PermanentAlarmBlockSetTime;
        }

        public static bool operator !=(BlockStatus x, BlockStatus y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return (obj is BlockStatus) && this == (BlockStatus)obj;
        }

        public override int GetHashCode()
        {
            // Four tick counts stay within the long range before the cast. The cast to int then
            // keeps only the low 32 bits in an unchecked context.
            return (int)((int)m_State + ConditionalAlarmBlockSetTime.Ticks + ConditionalFunctionBlockSetTime.Ticks + PermanentAlarmBlockSetTime.Ticks + PermanentFunctionBlockSetTime.Ticks);
        }

        /// <summary>
        /// Tells about the block status.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", m_State);
        }

        #region Serialization support

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public string DefaultName
        {
            get
            {
                return "status";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing attribute falls back to the matching NoBlock value, that is, NormalMode or
            // DateTime.MinValue.
            m_State = reader.ReadValueAsAttribute(XmlNamespace, "state", NoBlock.m_State);
            PermanentFunctionBlockSetTime = reader.ReadValueAsAttribute(XmlNamespace, "permFuncBlockTime", NoBlock.PermanentFunctionBlockSetTime);
            PermanentAlarmBlockSetTime = reader.ReadValueAsAttribute(XmlNamespace, "permAlarmBlockTime", NoBlock.PermanentAlarmBlockSetTime);
            ConditionalFunctionBlockSetTime = reader.ReadValueAsAttribute(XmlNamespace, "condFuncBlockTime", NoBlock.ConditionalFunctionBlockSetTime);
            ConditionalAlarmBlockSetTime = reader.ReadValueAsAttribute(XmlNamespace, "condAlarmBlockTime", NoBlock.ConditionalAlarmBlockSetTime);
        }

        public void WriteTo(IWriter writer)
        {
            // Unlike ReadFrom, no default value is passed here, and every attribute is written.
            writer.WriteValueAsAttribute(XmlNamespace, "state", m_State);
            writer.WriteValueAsAttribute(XmlNamespace, "permFuncBlockTime", PermanentFunctionBlockSetTime);
            writer.WriteValueAsAttribute(XmlNamespace, "permAlarmBlockTime", PermanentAlarmBlockSetTime);
            writer.WriteValueAsAttribute(XmlNamespace, "condFuncBlockTime", ConditionalFunctionBlockSetTime);
            writer.WriteValueAsAttribute(XmlNamespace, "condAlarmBlockTime", ConditionalAlarmBlockSetTime);
        }

        #endregion
    }
}
