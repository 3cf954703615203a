using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ScadaStateEvaluator" />.
	/// </summary>
	[SerializationGuid( "1A4B66FA-6214-41AF-902D-9B494B9056A8" )]
	public class ScadaStateEvaluator : StateEvaluatorBase<string>
	{
		/// <summary>
		/// Defines the XML_ELEMENT_scadaStateEvaluator.
		/// </summary>
		private const string XML_ELEMENT_scadaStateEvaluator = "scadaStateEvaluator";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_scadaStateEvaluator;
	}
}
