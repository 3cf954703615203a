/*
 * Identifies one property on one datapoint within a project by two Guids and a property name, with
 * value equality over all three fields. It serializes as three attributes in the basic-props
 * namespace. WriteTo leaves out the name when it is null or empty, and ReadFrom then falls back to
 * an empty string before interning it.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("B3DBEC93-DFB2-465B-A968-61757E19B3D0")]
    public struct FarReferenceValue : IRalrovoSerializable
    {
        /// <summary>
        /// Uses String.Empty rather than null for the name, so default(FarReferenceValue), whose
        /// name is null, does not compare equal to Empty under ==.
        /// </summary>
        public static readonly FarReferenceValue Empty = new FarReferenceValue(Guid.Empty, Guid.Empty, String.Empty);

        public Guid ProjectId;
        public Guid DataPointId;
        public String PropertyName;

        public FarReferenceValue(Guid projectId, Guid dpId, String propertyName)
        {
            ProjectId = projectId;
            DataPointId = dpId;
            PropertyName = propertyName;
        }

        /// <summary>
        /// Copies the fields one by one; the name string reference is shared, which is enough
        /// because strings are immutable.
        /// </summary>
        public FarReferenceValue Clone()
        {
            FarReferenceValue value = new FarReferenceValue();
            value.ProjectId = this.ProjectId;
            value.DataPointId = this.DataPointId;
            value.PropertyName = this.PropertyName;
            return value;
        }

        /// <summary>
        /// Equal only when both Guids and the name match; the name comparison is ordinal, so "A"
        /// and "a" differ, and null differs from an empty string.
        /// </summary>
        public static bool operator ==(FarReferenceValue x, FarReferenceValue y)
        {
            if (x.ProjectId == y.ProjectId && x.DataPointId == y.DataPointId && x.PropertyName == y.PropertyName) { return true; }
            return false;
        }

        public static bool operator !=(FarReferenceValue x, FarReferenceValue y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Any object that is not a boxed FarReferenceValue, including null, yields false before
        /// the unboxing cast is reached.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FarReferenceValue)) { return false; }

            return this == (FarReferenceValue)obj;
        }

        /// <summary>
        /// Sums the three hash codes, so values that are equal under == produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ProjectId.GetHashCode() + this.DataPointId.GetHashCode() + this.PropertyName.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("ProjectId: {0} DataPointId: {1} PropertyName: {2}", ProjectId, DataPointId, PropertyName);
        }

        #region IRalrovoSerializable Members

        public String DefaultName
        {
            get { return "farReferenceValue"; }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/basic-props", "projectId", Guid.Empty);
            DataPointId = reader.ReadValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/basic-props", "dpId", Guid.Empty);
            PropertyName = StringHelper.InternSafe(reader.ReadValueAsAttribute<String>("http://dev.scada-vendor.example/scada/basic-props", "propertyName", ""));
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Attribute names must match those in ReadFrom (projectId, dpId, propertyName), or a
        /// written value will not read back.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/basic-props", "projectId", ProjectId);
            writer.WriteValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/basic-props", "dpId", DataPointId);
            if (!String.IsNullOrEmpty(PropertyName))
            {
                writer.WriteValueAsAttribute<String>("http://dev.scada-vendor.example/scada/basic-props", "propertyName", PropertyName);
            }
        }

        #endregion
    }
}
