/*
 * Registers the "TPG set" action kind. It builds a TPGValueSetActionProperty from a name at
 * creationParameters[0] and a parent DataPoint at [1]. Fewer elements or other types make the
 * indexing or casts throw.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties
{
	public class TPGValueSetActionPropertyDescription : DPPropertyDescription
	{
		public TPGValueSetActionPropertyDescription()
			: base("TPG set") { }


		public override bool IsActionProperty { get { return true; } }


		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new TPGValueSetActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}
	}
}
