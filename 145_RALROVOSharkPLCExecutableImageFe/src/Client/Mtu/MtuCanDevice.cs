/*
 * Device part for the MTU CAN driver whose WriteContent adds no bytes to the image.
 */
using System.IO;
using RALROVO.Core.Nt;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

public class MtuCanDevice : ImagePartBase
{
	public MtuCanDevice(SharkExecutableImage image)
		: base(image)
	{
	}

	public void WriteContent(BinaryWriter bw, UidMapper uidMapper)
	{
	}
}
