/*
 * Hauser device addresses use exactly the base DeviceAddress image layout, because Read and Write
 * only delegate and add no fields of their own.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using JetBrains.Annotations;

namespace RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
public class HauserDeviceAddress : DeviceAddress
{
    /// <summary>
    /// The driver section may be null, and HauserSection.CreateDeviceAddress passes null here.
    /// </summary>
    public HauserDeviceAddress(IntegrationDriverSection? driver)
        : base(driver)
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
