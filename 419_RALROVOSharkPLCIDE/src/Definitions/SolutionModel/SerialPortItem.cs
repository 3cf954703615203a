/*
 * Describes one serial port by an optional channel and device item, a description and an assigned
 * number; both its text form and its equality are built from the names and the description.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Описывает выбранный в проекте последовательный порт
    /// </summary>
    public class SerialPortItem
    {
        public Item Channel { get; set; }
        public Item Device { get; set; }
        public string Description { get; set; }
        public ushort AssignedNumber { get; set; }
        /// <summary>
        /// Leaves Channel and Device null, so ToString returns only the description.
        /// </summary>
        public SerialPortItem(string description, ushort assignedNumber) :
            this(null, null, description, assignedNumber) { }
        public SerialPortItem(Item channel, Item device, string description, ushort assignedNumber)
        {
            Channel = channel;
            Device = device;
            Description = description;
            AssignedNumber = assignedNumber;
        }
        public override string ToString()
        {
            // E.g. channel named "Bus1", device "Dev2" and description "Port A" give
            // "Bus1.Dev2:Port A"; if either item is null only the description is returned.
            if(Channel != null && Device != null)
            {
                return
                    ItemProperties.NameProperty.Get(Channel) + "." +
                    ItemProperties.NameProperty.Get(Device) + ":" +
                    Description;
            }
            return Description;
        }

        public override bool Equals(object obj)
        {
            // AssignedNumber plays no part, so two ports with the same text form are equal.
            return obj is SerialPortItem && obj.ToString() == this.ToString();
        }
    }
}
