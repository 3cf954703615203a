/*
 * Holds a FarReferenceValue as a data-point property; the value names a referenced project id,
 * data point id and property name. Reads and writes go through the base class's sync-locked
 * template methods. The typed get path and the public get path hand out the result of Clone. The
 * set path validates the incoming object, merges attributes, and stores a clone only when the
 * value differs. It raises the property-changed notification when either the value or the
 * attributes changed. The value persists as one nested object named "v", written after the base
 * content.
 */
using System;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared;


namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("D44F1EC5-7489-49B1-B320-5FCB8F07170D")]
    public class FarReferenceValueProperty : DPValueProperty
    {
        public const string PropertyName = "FarReference";

        /// <summary>
        /// Stays null when the constructor gets a null parent data point; otherwise it is built
        /// from the three reference arguments and later replaced by set or read calls.
        /// </summary>
        private FarReferenceValue m_Value;

        /// <summary>
        /// Uses the placeholder name "???", an empty unit, empty project and data point Guids and a
        /// null property name, so the reference names nothing until a value is set or read.
        /// </summary>
        public FarReferenceValueProperty(DataPoint parentDataPoint) : this ("???", String.Empty, parentDataPoint, Guid.Empty, Guid.Empty, null)
        {
        }

        public FarReferenceValueProperty(string name, string unit, DataPoint parentDataPoint, Guid referencedProjectId, Guid referencedDpId, string referencedPropertyName)
            : base(name, unit, parentDataPoint)
        {
            if (null != parentDataPoint)
            {
                m_Value = new FarReferenceValue(referencedProjectId, referencedDpId, referencedPropertyName);
            }
        }

        public override bool IsServerProperty 
        { 
            get { return false; } // opposite would prevent this prop to reach clients
        }

        public override Type[] SupportedGetTypes
        {
            get { return m_SupportedGetTypes;}
        }

        public override Type[] SupportedSetTypes
        {
            get { return m_SupportedSetTypes; }
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(FarReferenceValue) };

        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(FarReferenceValue) };

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            return this.m_Value;
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            // CheckGetValue runs before the branch below, which handles the single type listed in
            // m_SupportedGetTypes; any other type reaches the throw.
            CheckGetValue(t);

            if (t == typeof(FarReferenceValue))
            {
                return this.m_Value.Clone();
            }

            throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
        }

        /// <summary>
        /// Unlike the locked variant above, which returns the stored field itself, this public
        /// override returns the result of Clone.
        /// </summary>
        public override object GetValue()
        {
            return this.m_Value.Clone();
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            // valueChange starts as whether the attributes changed, so an attribute-only update
            // still fires the notification even when the value is equal.
            var valueChange = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

            FarReferenceValue newValue = (FarReferenceValue)value;
            // Uses FarReferenceValue's own != operator; when the values are equal, the stored
            // instance is kept and the incoming object is not stored.
            if (m_Value != newValue)
            {
                valueChange = true;
                this.m_Value = newValue.Clone();
            }

            if (valueChange)
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        public override string DefaultName
        {
            get { return "farReference"; }
        }

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

            // Base content is read first, then the nested object "v", mirroring the order
            // WriteContent uses.
            this.m_Value = reader.ReadObject<FarReferenceValue>("http://props.example/scada/basic-props", "v", new object[] { });
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

            writer.WriteObject("http://props.example/scada/basic-props", "v", this.m_Value);
        }

        public override string ToString()
        {
            return this.m_Value.ToString();
        }
    }
}
