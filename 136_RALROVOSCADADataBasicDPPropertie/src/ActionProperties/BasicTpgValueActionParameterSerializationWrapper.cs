/*
 * Wraps a BasicTpgValue so it can travel as an action parameter, serialized as a single "value"
 * object in the basic-props namespace. BasicTpgValueSetActionProperty creates it, and that action
 * writes the wrapper's Value to its target property.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("358E822C-3D05-4074-ABC1-CA81E05EB5E6")]
    public class BasicTpgValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
    {
        private BasicTpgValue m_Value;

        /// <summary>
        /// Starts from BasicTpgValue.CreateMinimalWellDefined instead of leaving the field at its
        /// default.
        /// </summary>
        public BasicTpgValueActionParameterSerializationWrapper()
            : this(BasicTpgValue.CreateMinimalWellDefined())
        {
        }

        public BasicTpgValueActionParameterSerializationWrapper(BasicTpgValue value)
        {
            m_Value = value;
        }

        public override Type WrappedValueType
        {
            get { return typeof(BasicTpgValue); }
        }

        public override object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Returns false and keeps the old value when given null or an object that cannot be cast.
        /// The cast exception is swallowed.
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value != null)
            {
                try
                {
                    m_Value = (BasicTpgValue)value;
                    return true;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Must use the same namespace and element name as WriteTo, or a written wrapper will not
        /// read back.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            m_Value = reader.ReadObject<BasicTpgValue>("http://dev.jalmedor.eu/scada/basic-props", "value");
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
        }
    }
}
