using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="Canvas" />.
	/// </summary>
	[SerializationGuid( "8565F6B3-FECB-47D5-89FB-E6D8C5942880" )]
	public class Canvas : Panel
	{
		/// <summary>
		/// Defines the XML_ELEMENT_canvas.
		/// </summary>
		public const string XML_ELEMENT_canvas = "canvas";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName
		{
			get
			{
				// This value is the element name used when a canvas is stored.
				return XML_ELEMENT_canvas;
			}
		}
	}
}
