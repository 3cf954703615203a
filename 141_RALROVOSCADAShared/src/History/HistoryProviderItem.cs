/*
 * Pairs a history provider's Guid with a priority and stores both as attributes in the register's
 * XML namespace; HistoryProvidersRegister orders items by this Priority.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// History provider item
	/// </summary>
	[SerializationGuid("9DD7E5E7-9595-4719-ACFF-BB81C0328AC9")]
	public struct HistoryProviderItem : IRalrovoSerializable
	{
		public Guid HistoryProviderId;
		public int Priority;

		public void ReadFrom(IReader reader)
		{
			// A missing id attribute leaves Guid.Empty.
			this.HistoryProviderId = reader.ReadValueAsAttribute<Guid>(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "id", Guid.Empty);
			// A missing "p" gives -1, which puts the item after every non-negative priority in the
			// register's descending order.
			this.Priority = reader.ReadValueAsAttribute<int>(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "p", -1);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "id", this.HistoryProviderId);
			writer.WriteValueAsAttribute<int>(HistoryProvidersRegister.HistoryProvidersRegisterXmlNamespace, "p", this.Priority);
		}

		public string DefaultName
		{
			get { return "histProvItem"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}
	}
}
