/*
 * Defines two project-scoped change results for charts. The first marks a change of the chart set
 * under the kind "charts". The second marks a change of one chart's data under the kind
 * "chartData" and also carries that chart's id through reading and writing.
 */
using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	#region Result

	[SerializationGuid("8CB607D0-0C46-4B6F-A559-2684A59E4523")]
	public sealed class ResultChartsChange : ResultWithProjIdAbstractChange
	{
		#region Construction

		public ResultChartsChange()
			: base( "charts" )
		{
		}

		public ResultChartsChange( string version, Guid projectId )
			: base( "charts", version, projectId )
		{
		}

		#endregion Construction
	}

	#endregion Result

	#region ResultChartDataChange

	[SerializationGuid("7EED4BD6-97C1-4739-AD1C-2ECCE6376CDB")]
	public sealed class ResultChartDataChange : ResultWithProjIdAbstractChange
	{
		/// <summary>
		/// Id of the chart whose data changed; stays Guid.Empty when built by the parameterless
		/// constructor or when the chartId attribute is absent on read.
		/// </summary>
		public Guid ChartId;

		public ResultChartDataChange()
			: base( "chartData" )
		{
		}

		public ResultChartDataChange( string version, Guid projectId, Guid chartId )
			: base( "chartData", version, projectId )
		{
			ChartId = chartId;
		}

		public override void ReadFrom( IReader reader )
		{
			base.ReadFrom( reader );

			// Base fields are read before the chart id, matching the order in WriteTo, and a
			// missing chartId attribute yields Guid.Empty.
			ChartId = reader.ReadValueAsAttribute( "http://dev.vendor.example/scada/projects/changes", "chartId", Guid.Empty );
		}

		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );

			// Namespace and attribute name must match those in ReadFrom so a written ChartId reads
			// back.
			writer.WriteValueAsAttribute( "http://dev.vendor.example/scada/projects/changes", "chartId", ChartId );
		}
	}

	#endregion ResultChartDataChange

}
