/*
 * Read group of inspector elements that adds no state of its own; the constructor with an update
 * period, loading, saving and Init all pass straight to ReadGroup, so all group behaviour comes
 * from the base class.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using Microsoft.VisualBasic;
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0x69759e12, 0xc5c6, 0x4992, 0xbf, 0xb6, 0xaf, 0xc3, 0x79, 0x1a, 0xe1, 0x68)]
    public class InspectorReadGroup : ReadGroup<InspectorReadElement>
    {
        public InspectorReadGroup()
        {
        }

        public InspectorReadGroup(TimeSpan updatePeriod) : base(updatePeriod)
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

        public override void Init<DT>(AsyncDriverBase baseDriver, DT parentDevice)
        {
            base.Init(baseDriver, parentDevice);
        }
    }
}
