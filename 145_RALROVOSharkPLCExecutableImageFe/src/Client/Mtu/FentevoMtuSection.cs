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

	protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper, bool strippedImage)
	{
		base.WriteContent(bw, uidMapper, strippedImage);
	}

	public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
	{
		base.ReadContent(br, sectionLength, strippedImage);
	}
}
