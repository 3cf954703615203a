/*
 * Adds no fields of its own: Write and Read pass straight to the integration group base.
 */
using System.IO;
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;

public class WattPriceGroup(VariableGroup group, uint groupId) : IntegrationGroupAddress(group, groupId)
{
    public override void Write(BinaryWriter binaryWriter, ImagePartSimpleInfo partInfo)
    {
        base.Write(binaryWriter, partInfo);
    }

    public override void Read(BinaryReader binaryReader, ImagePartSimpleInfo partInfo)
    {
        // The version check comes before base.Read, so nothing is consumed from a section newer
        // than version 3.
        if (partInfo.SectionVersion > 3)
        {
            throw new ExecutableImageException("Unsupported Section Version");
        }
        base.Read(binaryReader, partInfo);
    }
}
