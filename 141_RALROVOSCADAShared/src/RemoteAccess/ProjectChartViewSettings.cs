/*
 * Serializable struct with one flag telling whether chart view is allowed, stored as an allowed
 * attribute.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.InteropServices;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("9EEEE2A6-D7DD-47E1-BB68-1D651D7A500F")]
    [StructLayout(LayoutKind.Sequential)]
    public struct ProjectChartViewSettings : IRalrovoSerializable
    {
        public bool ChartViewAllowed;

        /// <summary>
        /// default(ProjectChartViewSettings) has ChartViewAllowed false, unlike a read where the
        /// attribute is absent.
        /// </summary>
        public ProjectChartViewSettings(bool allowed)
        {
            this.ChartViewAllowed = allowed;
        }
        public string DefaultName
        {
            get { return "chvs"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Both read and write use true as the default, so an absent attribute means chart view
            // is allowed.
            ChartViewAllowed = reader.ReadValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "allowed", true);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Boolean>("http://dev.jalmedor.eu/scada/datapoints", "allowed", ChartViewAllowed, true);
        }

        public override string ToString()
        {
            // Returns "True" or "False" from bool.ToString.
            return ChartViewAllowed.ToString();
        }
    }
}
