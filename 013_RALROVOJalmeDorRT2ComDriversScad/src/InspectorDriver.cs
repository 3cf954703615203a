/*
 * Driver that reads values from inspector targets in the same process rather than over a channel.
 * For each read group it asks every element's address target for the value stored under the
 * element's data id. It stores that value on the element, which converts it later. A pause setting
 * is saved and loaded as the reqPause attribute ahead of the base driver state.
 */
using System;
using System.Threading.Tasks;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Core.Persistence.Serialization;
using static RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector.InspectorElementAddr;

namespace RALROVO.JalmeDor.RT2Com.Drivers.ScadaInspector
{
    [SerializationGuid(0x58962720, 0x93bb, 0x45a2, 0xa6, 0xa0, 0xd4, 0x01, 0x6e, 0x72, 0xe9, 0x00)]
    public class InspectorDriver : AsyncDriverWithImplicitChannel
            <InspectorDevice, InspectorReadGroup, InspectorReadElement, InspectorWriteElement>
    {
        /// <summary>
        /// Zero is both the initial value and the default passed on load and save.
        /// </summary>
        private TimeSpan m_PauseBetweenRequests = TimeSpan.Zero;

        public TimeSpan PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        public InspectorDriver()
        {
        }

        protected override void Init()
        {
        }

        protected override void Destroy()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            // The attribute is read before base.ReadFrom, the same order WriteTo uses to write it.
            m_PauseBetweenRequests = reader.ReadValueAsAttribute<TimeSpan>("http://dev.jalmedor.eu/rt2com", "reqPause",
                TimeSpan.Zero);
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.jalmedor.eu/rt2com", "reqPause", m_PauseBetweenRequests,
                TimeSpan.Zero);
            base.WriteTo(writer);
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; each element is looked up on its own,
        /// so a failed lookup leaves the other elements untouched.
        /// </summary>
        protected override Task ReadFromDevice(InspectorDevice device, InspectorReadGroup readGroup)
        {
            for (int i = 0; i < readGroup.ElementsCount; i++)
            {
                InspectorReadElement readElement = readGroup.GetElement(i);
                InspectorElementAddr.TargetSelector targetSelect = readElement.Addr.Target;
                
                switch (targetSelect)
                {
                    case TargetSelector.DirectTarget:
                        {
                            InspectedValue inspectedValue = default;
                            bool status;

                            // A null target gives null, and a false TryGetValue gives false; the
                            // == true comparison turns both into status false, and the element
                            // keeps its previous value and timestamp.
                            status = readElement.Addr.DirectTarget?.TryGetValue(readElement.Addr.DataId, 
                                out inspectedValue) == true;

                            if (status)
                                readElement.m_ValueFromDriver = inspectedValue;
                            break;
                        }

                    // Any selector value other than DirectTarget leaves the element unchanged.
                    default:
                        {
                            break;
                        }
                }
            }
            
            return Task.CompletedTask;
        }

        protected override Task WriteToDevice(WriteQueueItem<InspectorReadGroup, InspectorReadElement,
            InspectorWriteElement> elementToWrite)
        {
            return Task.CompletedTask;
        }
    }
}
