/*
 * Holds the fixed value that a value-init action writes when it takes no interactive input, for
 * value types that serialize as objects (T must implement IRalrovoSerializable). It extends
 * ValueInitActionPropertyBaseDef, whose read and write steps run first. This class then appends
 * the value as a nested object named nonInteractiveValue, so the base settings and this value are
 * kept in one record in that order.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    public abstract class ObjectValueInitActionPropertyBase<T> : ValueInitActionPropertyBaseDef
        where T : IRalrovoSerializable
    {
        protected T m_NonInteractiveValue;

        public T NonInteractiveValue
        {
            get { return m_NonInteractiveValue; }
            set { m_NonInteractiveValue = value; }
        }

        public ObjectValueInitActionPropertyBase(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public ObjectValueInitActionPropertyBase(string name, string targetPropertyName,
            bool interactiveValueInput, T nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, parentDataPoint)
        {
            m_NonInteractiveValue = nonInteractiveValue;
        }

        public ObjectValueInitActionPropertyBase(string name, string targetPropertyName,
            bool interactiveValueInput, bool interactiveTimestamp, T nonInteractiveValue,
            DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, interactiveTimestamp, parentDataPoint)
        {
            m_NonInteractiveValue = nonInteractiveValue;
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // default(T) is passed as the fallback: null for a class T and the zeroed value for a
            // struct T.
            m_NonInteractiveValue = reader.ReadObject<T>("http://dev.jalmedor.eu/scada/basic-props",
                "nonInteractiveValue", default(T));
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "nonInteractiveValue",
                m_NonInteractiveValue);
        }
    }
}
