/*
 * Models an element that holds several alternative contents, each tagged with a state string.
 * Switch keeps an ordered list of SwitchState entries and serializes it after the shared element
 * data. Each SwitchState writes its state attribute and its content as an abstract object
 * property, so one state can hold any kind of element, including panels with children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("67304D59-503B-4710-84F6-8536A0C4B0FC")]
    public class SwitchState : IRalrovoSerializable
    {
        public string State { get; set; }
        public HmiElement Content { get; set; }

        public string DefaultName { get { return XML_ELEMENT_switchState; } }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public virtual void ReadFrom(IReader reader)
        {
            // A null fallback is passed, so a missing state attribute is not replaced by any text
            // here.
            State = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_state, (string)null);

            // The as cast leaves Content null when the read object is absent or is not an
            // HmiElement.
            Content = reader.ReadAbstractObjectProperty(Index.XML_NAMESPACE, XML_PROPERTY_content) as HmiElement;
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_state, State);
            writer.WriteAbstractObjectProperty(Index.XML_NAMESPACE, XML_PROPERTY_content, Content);
        }

        public const string XML_ELEMENT_switchState = "switchState";
        public const string XML_ATTRIBUTE_state = "state";
        public const string XML_PROPERTY_content = "content";
    }

    [SerializationGuid("C5E6625E-0F64-49C3-96EC-FE23933228D4")]
    public class Switch : HmiElement
    {
        /// <summary>
        /// Each entry pairs a state string with the element shown for it; the list order is kept as
        /// it was read.
        /// </summary>
        public List<SwitchState> States { get; private set; }

        public Switch()
        {
            States = new List<SwitchState>();
        }

        public override string DefaultName
        {
            get { return XML_ELEMENT_switch; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // States is read as a list of concrete SwitchState objects rather than abstract
            // objects, and the list is replaced.
            States = reader.ReadListOfObjects<SwitchState>(Index.XML_NAMESPACE, XML_PROPERTY_states).ToList();
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Written even when empty, unlike the base element lists.
            writer.WriteListOfObjects(Index.XML_NAMESPACE, XML_PROPERTY_states, States);
        }


        public const string XML_ELEMENT_switch = "switch";
        public const string XML_PROPERTY_states = "states";
    }
}
