/*
 * Server variable sources and value transforms; DriverSpecific starts at 256, above the generic
 * transforms.
 */
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
	#region ServerVariable

	public enum ServerVariableType
	{
		Constant,
		Variable,
		MetadataValue,
		VariableRef
	}
	#endregion

	#region ServerVariableTransform

	public enum ServerVariableTransform
	{
		None,
		Linear,
		DriverSpecific = 256,
	}
	#endregion
}
