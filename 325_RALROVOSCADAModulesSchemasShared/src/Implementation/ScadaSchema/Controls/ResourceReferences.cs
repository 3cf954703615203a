/*
 * Keeps a lazily created list of resource references that serializes as a "refs" list with items
 * named "r". The list stays null until the first AddReference call or until ReadFrom replaces it.
 * WriteTo writes nothing while the list is null, and Count reports 0 in that case, so callers
 * never see the null list. Only adding and counting are offered, with no removal or indexing.
 */
using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("D9950502-9511-4E40-9285-DEAF717C44EE"), Obsolete("zatim se nijak nepouziva a kazdy control ma vlastni reference")]
	public class ResourceReferences : IRalrovoSerializable
	{
		private List<ResourceReference> m_References;

		public ResourceReferences()
		{
			m_References = null;
		}

		public void AddReference(ResourceReference reference)
		{
			if (m_References == null)
			{
				// The list is created with capacity 1 on first add, so an instance that never gets
				// a reference never allocates one.
				m_References = new List<ResourceReference>(1);
			}
			m_References.Add(reference);
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return "resRefs"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		/// <summary>
		/// metoda pro precteni dat z pameti
		/// </summary>
		/// <param name="reader"></param>
		public void ReadFrom(IReader reader)
		{
			// Replaces any references already added rather than merging with them.
			m_References = (List<ResourceReference>)reader.ReadListOfObjects<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "refs", "r");
		}

		/// <summary>
		/// metoda pro ulozeni dat do pameti
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(IWriter writer)
		{
			if (m_References != null)
			{
				writer.WriteListOfObjects(ScadaConstants.CurrentNamespaceUri, "refs", "r", m_References);
			}
		}

		#endregion

		#region methods for inner object access
		public int Count
		{
			get
			{
				if (m_References != null)
				{
					return m_References.Count;
				}
				return 0;
			}
		}
		#endregion
	}
}
