/*
 * Describes a reference to a named property of a data point in a given project and exposes it as a
 * data point property. FarReferenceValue carries a project id, a data point id and a property
 * name. It provides value equality over all three fields, attribute-based serialization and a copy
 * method. FarReferenceValueProperty stores one such value and reports itself as a definition
 * property but not a server property. On set it compares the new value to decide whether to raise
 * the change event, and it persists the value as a v element after the base content.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

#pragma warning disable CA1303 // Do not pass literals as localized parameters
namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("B3DBEC93-DFB2-465B-A968-61757E19B3D0")]
    public struct FarReferenceValue : IRalrovoSerializable
    {
        public Guid ProjectId;
        public Guid DataPointId;
        public string PropertyName;

        /// <summary>
        /// Both ids are Guid.Empty and the name is the empty string. A default(FarReferenceValue)
        /// has a null name, so under == it is not equal to Empty.
        /// </summary>
        public static readonly FarReferenceValue Empty = new FarReferenceValue(Guid.Empty, Guid.Empty, string.Empty);

        public FarReferenceValue(Guid projectId, Guid dpId, string propertyName)
        {
            this.ProjectId = projectId;
            this.DataPointId = dpId;
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// Builds a field-by-field copy. The Guids are copied as values and the string reference is
        /// shared.
        /// </summary>
        public FarReferenceValue Clone()
        {
            return new FarReferenceValue(ProjectId, DataPointId, PropertyName);
        }

        public static bool operator ==(FarReferenceValue x, FarReferenceValue y)
        {
            // Equal only when both ids and the name match. String == compares characters
            // ordinally, and null equals only null.
            if (x.ProjectId == y.ProjectId &&
               x.DataPointId == y.DataPointId &&
               x.PropertyName == y.PropertyName)
                return true;
            else
                return false;
        }

        public static bool operator !=(FarReferenceValue x, FarReferenceValue y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a FarReferenceValue, including null, is unequal.
            if (!(obj is FarReferenceValue)) return false;
            return this == (FarReferenceValue)obj;
        }

        /// <summary>
        /// Sums the three field hashes. Every field that == compares feeds the hash, so equal
        /// values hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            // A null PropertyName, which the parameterless constructor chain allows, hashes as 0.
            return ProjectId.GetHashCode() + DataPointId.GetHashCode() + (PropertyName?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return string.Format("ProjectId: {0} DataPointId: {1} PropertyName: {2}", ProjectId, DataPointId, PropertyName);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "farReferenceValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>("http://schemas.example/scada/basic-props", "projectId", Guid.Empty);
            DataPointId = reader.ReadValueAsAttribute<Guid>("http://schemas.example/scada/basic-props", "dpId", Guid.Empty);
            // Missing attributes give Guid.Empty ids and an empty name. The name that is read is
            // passed through StringHelper.InternSafe.
            PropertyName = Core.Utility.StringHelper.InternSafe(reader.ReadValueAsAttribute<string>("http://schemas.example/scada/basic-props", "propertyName", ""));
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://schemas.example/scada/basic-props", "projectId", ProjectId);
            writer.WriteValueAsAttribute<Guid>("http://schemas.example/scada/basic-props", "dpId", DataPointId);
            // A null or empty name writes no attribute and reads back as the empty string. A null
            // name therefore does not round-trip as equal under ==.
            if (!string.IsNullOrEmpty(PropertyName))
            {
                writer.WriteValueAsAttribute<string>("http://schemas.example/scada/basic-props", "propertyName", PropertyName);
            }
        }

        #endregion IRalrovoSerializable Members
    }

    [SerializationGuid("D44F1EC5-7489-49B1-B320-5FCB8F07170D")]
    public class FarReferenceValueProperty : DPValueProperty
    {
        public const string PropertyName = "FarReference";

        private FarReferenceValue m_Value;

        public FarReferenceValueProperty(DataPoint parentDataPoint)
            : this("???", string.Empty, parentDataPoint, Guid.Empty, Guid.Empty, null)
        {
        }

        public FarReferenceValueProperty(string name, string unit, DataPoint parentDataPoint,
                                         Guid referencedProjectId, Guid referencedDpId, string referencedPropertyName)
            : base(name, unit, parentDataPoint)
        {
            // With a null parent the field stays at its default: empty ids and a null name.
            if (parentDataPoint != null)
                m_Value = new FarReferenceValue(referencedProjectId, referencedDpId, referencedPropertyName);
        }

        public override bool IsServerProperty
        {
            get { return false; }
        }

        public override bool IsDefinitionProperty
        {
            get { return true; }
        }

        public override Type[] SupportedGetTypes
        {
            get
            {
                return m_SupportedGetTypes;
            }
        }

        public override Type[] SupportedSetTypes
        {
            get
            {
                return m_SupportedSetTypes;
            }
        }

        protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
        {
            // Returns the stored struct boxed. Boxing copies the struct, so callers cannot change
            // m_Value through the result.
            return m_Value;
        }

        protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
        {
            CheckGetValue(t);
            if (t == typeof(FarReferenceValue))
            {
                return m_Value.Clone();
            }
            else
            {
                throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
            }
        }

        public override object? GetValue()
        {
            return m_Value.Clone();
        }

        protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
        {
            CheckSetValue(value);

            var change = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
            var newValue = (FarReferenceValue)value;

            // Compares with the struct's == over the ids and the name. When they differ, a copy is
            // stored and the change flag is set. An attribute-only change also raises the event.
            if (m_Value != newValue)
            {
                change = true;
                m_Value = newValue.Clone();
            }

            if (change)
                LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
        }

        public override string DefaultName
        {
            get { return "farReference"; }
        }

        #region additional save/load functionality

        protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
        {
            base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
            // Replaces the whole value with the one read from the v element.
            m_Value = reader.ReadObject<FarReferenceValue>("http://schemas.example/scada/basic-props", "v");
        }

        protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
        {
            base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
            writer.WriteObject("http://schemas.example/scada/basic-props", "v", m_Value);
        }

        #endregion additional save/load functionality

        public override string ToString()
        {
            // Copies the struct into a local first, then formats that copy with the struct's
            // ToString.
            var v = m_Value;
            return v.ToString();
        }

        private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(FarReferenceValue) };
        private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(FarReferenceValue) };
    }

    public class FarReferenceValuePropertyDescription : DPPropertyDescription
    {
        public FarReferenceValuePropertyDescription()
            : base("Far reference value property")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the parent DataPoint at index 1. Passing empty ids
            // and a null name leaves the value equal to default(FarReferenceValue), whether or not
            // the parent is null.
            return new FarReferenceValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1], Guid.Empty, Guid.Empty, null);
        }
    }
}
#pragma warning restore CA1303 // Do not pass literals as localized parameters
