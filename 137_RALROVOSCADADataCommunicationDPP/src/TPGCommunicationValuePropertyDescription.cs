/*
 * Registers the "TPG comm variable" kind as a non-action property. It builds a
 * TPGCommunicationValueProperty from a name at creationParameters[0] and a parent DataPoint at
 * [1], with an empty unit and the UTC default.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
	public class TPGCommunicationValuePropertyDescription : DPPropertyDescription
	{
		public TPGCommunicationValuePropertyDescription()
			: base("TPG comm variable") { }
		

		public override bool IsActionProperty { get { return false; } }


		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new TPGCommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
		}
	}
}
