/*
 * Holds a COM port entry with an optional channel and device; its display text and its equality
 * both come from that text.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ComPortItem
    {
        public Item Channel { get; set; }
        public Item Device { get; set; }
        public string Description { get; set; }
        public ushort AssignedNumber { get; set; }

        /// <summary>
        /// Channel and device stay null, so ToString gives only the description.
        /// </summary>
        public ComPortItem(string description, ushort assignedNumber) : this(null, null, description, assignedNumber) { }

        public ComPortItem(Item channel, Item device, string description, ushort assignedNumber)
        {
            Channel = channel;
            Device = device;
            Description = description;
            AssignedNumber = assignedNumber;
        }

        public override string ToString()
        {
            // Casting to object makes these plain reference null checks. Both parts are needed for
            // the prefixed form, for example "Ch1.Dev:COM3".
            if ((object)Channel != null && (object)Device != null)
                return ItemProperties.NameProperty.Get(Channel) + "." + ItemProperties.NameProperty.Get(Device) + ":" + Description;
            return Description;
        }

        public override bool Equals(object obj)
        {
            // AssignedNumber is ignored.
            return obj is ComPortItem && obj.ToString() == ToString();
        }
    }
}
