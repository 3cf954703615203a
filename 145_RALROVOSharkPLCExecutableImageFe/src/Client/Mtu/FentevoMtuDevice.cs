using System.IO;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

/// <summary>
/// Device part for the FenteVo MTU that writes no content.
/// </summary>
public class FentevoMtuDevice : ImagePartBase
{
	public FentevoMtuDevice(SharkExecutableImage image)
		: base(image)
	{
	}

	public void WriteContent(BinaryWriter bw, UidMapper uidMapper)
	{
	}
}
