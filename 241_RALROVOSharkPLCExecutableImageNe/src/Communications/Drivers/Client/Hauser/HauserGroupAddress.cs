/*
 * Hauser group addresses are stored in the image exactly as the base IntegrationGroupAddress is,
 * because Read and Write only delegate, so this group format adds no bytes.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
public class HauserGroupAddress : IntegrationGroupAddress
{
    /// <summary>
    /// HauserSection.CreateGroupAddress always passes groupId 0.
    /// </summary>
    public HauserGroupAddress(VariableGroup group, uint groupId)
        : base(group, groupId)
    {
    }

    public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
    {
        base.Read(br, partInfo);
    }

    /// <inheritdoc />
    public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
    {
        base.Write(bw, partInfo);
    }
}
