/*
 * Provides the shared settings of value-init actions: which value property of the parent data
 * point the action writes, and whether the value and the timestamp come from the caller. The
 * generic subclass adds the fixed value that is used otherwise. ValueInitActionPropertyBaseDef
 * serializes its three settings after its base's content, and ValueInitActionPropertyBase<T>
 * appends the fixed value after those, so every subclass reads and writes the same element order.
 * Neither class executes the action; the concrete subclasses read these protected fields when they
 * run.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    public abstract class ValueInitActionPropertyBaseDef : DPActionProperty
    {
        /// <summary>
        /// Name of the value property on the parent data point that the action writes; it is looked
        /// up by name at execution time.
        /// </summary>
        protected string m_TargetPropertyName;
        protected bool m_InteractiveValueInput;
        /// <summary>
        /// Set only through the five-argument constructor, the property or deserialization; the
        /// shorter constructors leave it false.
        /// </summary>
        protected bool m_InteractiveTimestamp;

        public bool InteractiveValueInput
        {
            get { return m_InteractiveValueInput; }
            set { m_InteractiveValueInput = value; }
        }

        public bool InteractiveTimestamp
        {
            get { return m_InteractiveTimestamp; }
            set { m_InteractiveTimestamp = value; }
        }

        public string TargetPropertyName
        {
            get { return m_TargetPropertyName; }
            set { m_TargetPropertyName = value; }
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override bool IsDefinitionProperty
        {
            get { return false; }
        }

        public ValueInitActionPropertyBaseDef(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            // Without explicit settings an action targets the property named Output, and
            // interactive input stays false because the field is not set.
            m_TargetPropertyName = "Output";
        }

        public ValueInitActionPropertyBaseDef(string name, string targetPropertyName,
            bool interactiveValueInput, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_TargetPropertyName = targetPropertyName;
            m_InteractiveValueInput = interactiveValueInput;
        }

        public ValueInitActionPropertyBaseDef(string name, string targetPropertyName,
            bool interactiveValueInput, bool interactiveTimestamp, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
            m_TargetPropertyName = targetPropertyName;
            m_InteractiveValueInput = interactiveValueInput;
            m_InteractiveTimestamp = interactiveTimestamp;
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // The fallbacks differ from the constructors: a record without the interactive element
            // reads as interactive, while a new instance defaults to non-interactive.
            m_InteractiveValueInput = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props",
                "interactive", true);
            m_InteractiveTimestamp = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props",
                "interactiveTimestamp", false);
            // The target name falls back to Output, matching the name-only constructor, and is
            // then passed through InternSafe.
            m_TargetPropertyName = reader
                .ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target", "Output").InternSafe();
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            // Elements are written in the same order in which ReadContent reads them.
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "interactive",
                m_InteractiveValueInput);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "interactiveTimestamp",
                m_InteractiveTimestamp);
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target",
                m_TargetPropertyName);
        }
    }

    public abstract class ValueInitActionPropertyBase<T> : ValueInitActionPropertyBaseDef
    {
        /// <summary>
        /// Used in place of the caller's parameter when interactive input is off.
        /// </summary>
        protected T m_NonInteractiveValue;

        public T NonInteractiveValue
        {
            get { return m_NonInteractiveValue; }
            set { m_NonInteractiveValue = value; }
        }

        /// <summary>
        /// Leaves the fixed value at default(T): for example TimeSpan.Zero when T is TimeSpan, or
        /// null when T is string.
        /// </summary>
        public ValueInitActionPropertyBase(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public ValueInitActionPropertyBase(string name, string targetPropertyName,
            bool interactiveValueInput, T nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, parentDataPoint)
        {
            m_NonInteractiveValue = nonInteractiveValue;
        }

        public ValueInitActionPropertyBase(string name, string targetPropertyName,
            bool interactiveValueInput, bool interactiveTimestamp, T nonInteractiveValue,
            DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, interactiveTimestamp, parentDataPoint)
        {
            m_NonInteractiveValue = nonInteractiveValue;
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Unlike the object-based base, the fixed value here is a simple element, with
            // default(T) as its fallback.
            m_NonInteractiveValue = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props",
                "nonInteractiveValue", default(T));
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "nonInteractiveValue",
                m_NonInteractiveValue);
        }
    }
}
