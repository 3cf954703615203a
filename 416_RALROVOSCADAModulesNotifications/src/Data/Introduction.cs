/*
 * Serializes one flag telling whether the notifications module was instantiated, as a single
 * attribute that ReadFrom and WriteTo read and write under the same namespace and name. The type
 * is registered by a serialization GUID, and TypeId reads that GUID back from the attribute on the
 * runtime type.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Notifications.Shared.Data
{
	[SerializationGuid(IntroductionGuidString)]
	public class Introduction : IRalrovoSerializable
	{
		/// <summary>
		/// Built from the same string as the class attribute, so it equals what TypeId returns for
		/// an Introduction instance.
		/// </summary>
		public static readonly Guid ProjectSchemasSerializationGuid = new Guid(IntroductionGuidString);

		private const string IntroductionGuidString = "073D1B6C-24F5-435A-A5BD-1D54E04B0D06";

		public bool ModuleInstantiated { get; set; }

		public Introduction()
		{ }

		#region IRalrovoSerializable implementation.
		public string DefaultName
		{
			get { return "introduction"; }
		}

		public void ReadFrom(IReader reader)
		{
			ModuleInstantiated = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/notifications", "moduleInstantiated",
			                                                 false);
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.vendor.example/scada/notifications", "moduleInstantiated",
			                             ModuleInstantiated);
		}
		#endregion
	}
}
