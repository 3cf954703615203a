using System.IO;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage.Fentevo;

namespace RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;

/// <summary>
/// Section for the FenteVo MTU driver; it adds no fields of its own and is told apart from other
/// sections only by its marker.
/// </summary>
public class FentevoMtuSection : ClientDriverSection
{
	public FentevoMtuSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
		: base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1145918549u)
	{
	}

	protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
	{
		base.WriteContent(bw, uidMapper);
	}

	public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
	{
		base.ReadContent(br, sectionLength, strippedImage);
	}

	// The readers' address factories (the section writes no devices, only its groups; a variable's byte order
	// is the 8 bytes 424's TransformByteOrder gives)
	public override DeviceAddress CreateDeviceAddress() => throw new System.NotSupportedException();

	public override GroupAddress CreateGroupAddress(VariableGroup group) => new FentevoMtuGroupAddress(group, 0);

	public override VariableAddress CreateVariableAddress(VariableGroup group) => new FentevoMtuVariableAddress(group, FqNameAndOffset.Empty, null, default, new byte[8]);
}
