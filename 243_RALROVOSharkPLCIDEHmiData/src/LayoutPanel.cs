using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="LayoutPanel" />.
	/// </summary>
	[SerializationGuid( "931B8C7B-8CD6-4BA4-B239-D258CE003C30" )]
	public class LayoutPanel : Panel
	{
		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => "layoutPanel";
	}
}
