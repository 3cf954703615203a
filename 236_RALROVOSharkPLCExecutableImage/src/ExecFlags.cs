/*
 * Execution flags combined as bits; InitTransformation sets both bits, giving 0x03.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
	#region ExecFlags

	[Flags]
	public enum ExecFlags
	{
		None = 0x00,
		InputTransformation = 0x01,
		OutputTransformation = 0x02,
		InitTransformation = InputTransformation | OutputTransformation
	}
	#endregion
}
