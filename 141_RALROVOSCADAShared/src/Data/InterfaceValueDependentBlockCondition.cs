/*
 * Shared base for block conditions that read one property of one data point, identified by the
 * data point's id and the property name. Subclasses resolve that pair at Initialize time and call
 * the base ReadFrom and WriteTo before handling their own attributes.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Common ancestor of all interface (OPC/HW) value dependent block conditions.
    /// </summary>
    public abstract class InterfaceValueDependentBlockCondition : BlockCondition
    {
        private const string XmlNamespace = "http://dev.example/scada/datapoints";

        public InterfaceValueDependentBlockCondition()
        {
        }

        public InterfaceValueDependentBlockCondition(Guid dpId, string propertyName)
        {
            m_DpId = dpId;
            m_PropertyName = propertyName;
        }

        /// <summary>
        /// These are set by the constructor or by ReadFrom and are read by subclasses when
        /// resolving the source.
        /// </summary>
        protected Guid m_DpId;
        protected string m_PropertyName;

        #region Serialization support
        public override void ReadFrom(IReader reader)
        {
            // A missing id reads as Guid.Empty and a missing name as an empty string. The name is
            // interned.
            m_DpId = reader.ReadValueAsAttribute(XmlNamespace, "dpId", Guid.Empty);
            m_PropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute(XmlNamespace, "propName", string.Empty));
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(XmlNamespace, "dpId", m_DpId);
            writer.WriteValueAsAttribute(XmlNamespace, "propName", m_PropertyName);
        }
        #endregion
    }
}
