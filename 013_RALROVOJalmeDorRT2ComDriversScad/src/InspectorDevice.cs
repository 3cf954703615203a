/*
 * Device type for the inspector driver that binds its read group, read element and write element
 * types; loading and saving pass straight to the base Device with no fields of its own.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0x68b63dd2, 0xabb, 0x45df, 0x84, 0x4e, 0x48, 0x19, 0xd3, 0x0a, 0x86, 0x73)]
    public class InspectorDevice : Device<InspectorReadGroup, InspectorReadElement, InspectorWriteElement>
    {
        public InspectorDevice()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
        }
    }
}
