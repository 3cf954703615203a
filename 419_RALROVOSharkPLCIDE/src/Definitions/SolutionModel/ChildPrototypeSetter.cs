/*
 * Serializable description of a child prototype: a reference to it plus two lists of property
 * setters, read and written under "def".
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class ChildPrototypeSetter : IRalrovoSerializable
	{
		public string PrototypeRef { get; set; }
		public FactoryPrototypeSetter[] DeviceSetters { get; set; }
		public FactoryPrototypeSetter[] DeviceParametersSetters { get; set; }

		string IRalrovoSerializable.DefaultName
		{
			get { return this.GetType ().Name; }
		}

		Guid IRalrovoSerializable.TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid (this.GetType ()); }
		}

		void IRalrovoSerializable.ReadFrom (IReader reader)
		{
			// A missing prototypeRef reads as an empty string, not null.
			PrototypeRef = reader.ReadValueAsElement ("def", "prototypeRef", string.Empty);
			// The deviceProperties element fills DeviceSetters and parametersProperties fills
			// DeviceParametersSetters; WriteTo uses the same element names.
			DeviceSetters = reader.ReadListOfObjects<FactoryPrototypeSetter> ("def", "deviceProperties").ToArray ();
			DeviceParametersSetters = reader.ReadListOfObjects<FactoryPrototypeSetter> ("def", "parametersProperties").ToArray ();
		}

		void IRalrovoSerializable.WriteTo (IWriter writer)
		{
			// A null or empty PrototypeRef writes no element, so reading it back yields an empty
			// string.
			if (!string.IsNullOrEmpty (PrototypeRef))
				writer.WriteValueAsElement ("def", "prototypeRef", PrototypeRef);
			writer.WriteListOfObjects<FactoryPrototypeSetter> ("def", "deviceProperties", DeviceSetters);
			writer.WriteListOfObjects<FactoryPrototypeSetter> ("def", "parametersProperties", DeviceParametersSetters);
		}
	}
}
