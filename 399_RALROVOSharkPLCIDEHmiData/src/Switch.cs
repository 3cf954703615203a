/*
 * Defines a switch element that holds a list of states, each pairing a state string with one
 * nested HMI element as its content. Both types serialize into the shark-hmi namespace: the switch
 * writes its base data and then the list, and each state writes an attribute plus an
 * abstract-object property.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("C5E6625E-0F64-49C3-96EC-FE23933228D4")]
	public class Switch : HmiElement
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/shark-hmi";
		public const string XML_ELEMENT_switch = "switch";
		public const string XML_PROPERTY_states = "states";

		public List<SwitchState> States { get; private set; }

		public Switch()
		{
			States = new List<SwitchState>();
		}

		public override string DefaultName
		{
			get
			{
				return XML_ELEMENT_switch;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// The private setter means States changes only here: the whole list is replaced by
			// what the reader returns, not appended to.
			this.States = reader.ReadListOfObjects<SwitchState>(XML_SCHEMA_namespace, XML_PROPERTY_states)
				.ToList();
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			// The states list is written even when it is empty.
			writer.WriteListOfObjects<SwitchState>(XML_SCHEMA_namespace, XML_PROPERTY_states, this.States);
		}
	}

	[SerializationGuid("67304D59-503B-4710-84F6-8536A0C4B0FC")]
	public class SwitchState : IRalrovoSerializable
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/shark-hmi";
		public const string XML_ELEMENT_switchState = "switchState";
		public const string XML_ATTRIBUTE_state = "state";
		public const string XML_PROPERTY_content = "content";

		public string State { get; set; }

		public HmiElement Content { get; set; }

		public string DefaultName
		{
			get
			{
				return XML_ELEMENT_switchState;
			}
		}

		/// <summary>
		/// The GUID is looked up from the SerializationGuid attribute on the runtime type rather
		/// than being fixed in code.
		/// </summary>
		public System.Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public virtual void ReadFrom(IReader reader)
		{
			State = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_state);

			// Content is read as an abstract object and cast with as, so a stored object that is
			// not an HmiElement leaves Content null.
			Content = reader.ReadAbstractObjectProperty(XML_SCHEMA_namespace, XML_PROPERTY_content) as HmiElement;
		}

		public virtual void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_state, State);

			writer.WriteAbstractObjectProperty(XML_SCHEMA_namespace, XML_PROPERTY_content, Content as IRalrovoSerializable);
		}
	}
}
