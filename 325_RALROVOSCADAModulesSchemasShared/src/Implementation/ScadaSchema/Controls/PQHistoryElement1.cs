/*
 * Gives a schema control two resource references and stores them in its serialized form. The
 * no-argument constructor starts both references empty. ReadFrom and WriteTo call the Control base
 * first and then handle the "resRef" and "resRef2" entries, in that order. WriteTo writes both
 * entries only when the first reference is set, so the second is never stored without the first.
 */
using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("139156D5-0F76-4B02-8F57-BCF5D37B6E90")]
	public class PQHistoryElement1 : Control
	{
		public ResourceReference m_Resource;
		public ResourceReference m_Resource2;

		public ResourceReference Resource
		{
			get { return m_Resource; }
			set { m_Resource = value; }
		}

		public ResourceReference Resource2
		{
			get { return m_Resource2; }
			set { m_Resource2 = value; }
		}

		/// <summary>
		/// Chains to the two-argument constructor, so neither reference starts out null.
		/// </summary>
		public PQHistoryElement1()
			: this(new ResourceReference(), new ResourceReference())
		{
		}

		public PQHistoryElement1(ResourceReference resource, ResourceReference resource2)
		{
			m_Resource = resource;
			m_Resource2 = resource2;

		}

		public override string DefaultName
		{
			get { return "pqHistoryElement1"; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// Both reads use the element names that WriteTo writes, so the two methods must keep
			// the same names.
			m_Resource = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "resRef");
			m_Resource2 = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "resRef2");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// This test checks only the first reference, yet it controls whether both entries are
			// written.
			if (Resource != null)
			{
				writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "resRef", m_Resource);
				writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "resRef2", m_Resource2);
			}
		}
	}
}
