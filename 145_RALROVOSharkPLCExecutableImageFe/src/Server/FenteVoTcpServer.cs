/*
 * Server driver section for FenteVo that writes the Airgate server address, TCP port and UDP port
 * ahead of the shared section content. It also maps the section version to an infrastructure
 * sub-part version.
 */
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server;

public class FenteVoTcpServer : ServerDriverSection
{
	public ushort AirgateTcpPort { get; private set; }

	public ushort AirgateUdpPort { get; private set; }

	public string AirgateServerAddress { get; private set; }

	public FenteVoTcpServer(SharkExecutableImage image, ulong sectionCustomDataLikeVersion, ushort airgateTcpPort, ushort airgateUdpPort, string airgateServerAddress)
		: base(image, sectionCustomDataLikeVersion, 1145261392u)
	{
		AirgateServerAddress = airgateServerAddress;
		AirgateTcpPort = airgateTcpPort;
		AirgateUdpPort = airgateUdpPort;
	}

	protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
	{
		// A sectionVersion of 1 gives 1 and 2 gives 2. Every other value gives 5, including 0,
		// where the unsigned subtraction wraps to ulong.MaxValue and falls to default.
		switch (sectionVersion - 1)
		{
		case 0uL:
			return 1u;
		case 1uL:
			return 2u;
		default:
			return 5u;
		}
	}

	protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
	{
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes(AirgateServerAddress);
		// The ASCII bytes follow a one-byte length prefix; for example, "abc" writes 3 and then
		// its 3 bytes.
		GenericBitConverter.WriteUInt8(base.Image.Endianness, (byte)bytes.Length, bw);
		for (int i = 0; i < bytes.Length; i++)
		{
			bw.Write(bytes[i]);
		}
		GenericBitConverter.WriteUInt16(base.Image.Endianness, AirgateTcpPort, bw);
		GenericBitConverter.WriteUInt16(base.Image.Endianness, AirgateUdpPort, bw);
		base.WriteContent(bw, uidMapper);
	}

	protected override ServerDeviceAddress CreateServerDeviceAddress()
	{
		return new FenteVoDevice(base.Image, 0, "", 0);
	}
}
