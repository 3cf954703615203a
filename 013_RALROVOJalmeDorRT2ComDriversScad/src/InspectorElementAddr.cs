/*
 * Address of one inspected value, made of the kind of target to use, the target object itself and
 * the data id to ask it for. It saves itself as the attributes target and dataId plus an abstract
 * child object named directTarget. On load it falls back to DirectTarget and an empty id when
 * those attributes are missing.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0xfe19eb68, 0xaae0, 0x4061, 0xa7, 0x62, 0xf7, 0x38, 0x93, 0xb8, 0x86, 0x31)]
    public struct InspectorElementAddr : IRalrovoSerializable
    {
        public enum TargetSelector
        {
            DirectTarget,
        }
        
        /// <summary>
        /// DirectTarget is the only selector and is also the default used on load.
        /// </summary>
        public TargetSelector Target;
        public IScadaInspectorTarget? DirectTarget;
        public string DataId;
        public string DefaultName => "inspectorAddr";
        /// <summary>
        /// Taken from the SerializationGuid attribute of the runtime type, which is this struct.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            Target = reader.ReadValueAsAttribute<TargetSelector>(
                "http://dev.jalmedor.eu/rt2com", "target", TargetSelector.DirectTarget);

            DataId = reader.ReadValueAsAttribute<string>(
                "http://dev.jalmedor.eu/rt2com", "dataId", string.Empty);

            // A stored object that does not implement IScadaInspectorTarget becomes null through
            // the as cast instead of throwing.
            DirectTarget = reader.ReadAbstractObject("http://dev.jalmedor.eu/rt2com", "directTarget")
                as IScadaInspectorTarget;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<TargetSelector>("http://dev.jalmedor.eu/rt2com", "target", Target,
                TargetSelector.DirectTarget);

            if (!string.IsNullOrEmpty(DataId))
            {
                // Write the DataId only if it's set
                writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "dataId", DataId);
            }

            // Write the target only if it is serializable
            if (DirectTarget is IRalrovoSerializable serializable)
            {
                // A target that is not IRalrovoSerializable is dropped on save and loads back as
                // null.
                writer.WriteAbstractObject("http://dev.jalmedor.eu/rt2com", "directTarget", serializable);
            }
        }
    }
}
