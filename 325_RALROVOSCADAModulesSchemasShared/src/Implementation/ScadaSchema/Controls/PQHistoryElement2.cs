/*
 * Gives a schema control two independent resource references, held as ResourceDays and
 * ResourceHours, and serializes them under "uriDays" and "uriHours". The no-argument constructor
 * starts both as empty references. ReadFrom and WriteTo first run the Control base serialization
 * and then handle the two entries. Unlike the single-check pattern used for a pair of references,
 * each reference here is written on its own null check, so either one can be stored without the
 * other.
 */
using RALROVO.SCADA.Shared;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Utility;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("8E379463-9538-4EA8-A531-C645C0545395")]
	public class PQHistoryElement2 : Control
	{
		public ResourceReference m_ResourceDays;
		public ResourceReference m_ResourceHours;

		public ResourceReference ResourceDays
		{
			get { return m_ResourceDays; }
			set { m_ResourceDays = value; }
		}

		public ResourceReference ResourceHours
		{
			get { return m_ResourceHours; }
			set { m_ResourceHours = value; }
		}

		/// <summary>
		/// Chains to the two-argument constructor with fresh empty references instead of nulls.
		/// </summary>
		public PQHistoryElement2()
			: this(new ResourceReference(), new ResourceReference())
		{
		}

		public PQHistoryElement2(ResourceReference resourceDays, ResourceReference resourceHours)
		{
			m_ResourceDays = resourceDays;
			m_ResourceHours = resourceHours;
			
		}

		public override string DefaultName
		{
			get { return "PQHistoryElement2"; }
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// Reads the same element names that WriteTo writes; renaming one on either side breaks
			// round-tripping of stored schemas.
			m_ResourceDays = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "uriDays");
			m_ResourceHours = reader.ReadObject<ResourceReference>(ScadaConstants.CurrentNamespaceUri, "uriHours");
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			// Each null check is separate, so a null hours reference does not stop the days
			// reference from being written.
			if( m_ResourceDays != null )
			{   
				writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "uriDays", m_ResourceDays);
			}
			if ( m_ResourceHours != null )
			{
			   writer.WriteObject(ScadaConstants.CurrentNamespaceUri, "uriHours", m_ResourceHours);
			}
		}
	}
}
