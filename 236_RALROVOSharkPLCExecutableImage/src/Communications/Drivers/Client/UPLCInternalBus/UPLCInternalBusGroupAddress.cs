/*
 * Gives the UPLC internal bus driver a group address with no payload: Write and Read touch no
 * bytes, so a group adds nothing to the image.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus
{
		public class UPLCInternalBusGroupAddress : GroupAddress
		{
				public UPLCInternalBusGroupAddress(VariableGroup group) : base(group)
				{
				}

				public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
				{
				}

				public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
				}
		}
}
