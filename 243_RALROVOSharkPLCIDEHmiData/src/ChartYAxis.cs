using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ChartYAxis" />.
	/// </summary>
	[SerializationGuid( "EAE8344A-4DD5-4419-886D-0D01B915C21D" )]
	public class ChartYAxis : ChartAxis
	{
		/// <summary>
		/// Defines the XML_ELEMENT_yAxis.
		/// </summary>
		private const string XML_ELEMENT_yAxis = "yAxis";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_yAxis;
	}
}
