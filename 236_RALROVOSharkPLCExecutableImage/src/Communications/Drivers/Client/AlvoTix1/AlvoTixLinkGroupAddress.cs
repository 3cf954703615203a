/*
 * Gives the AlvoTix link driver a group address with no payload: Write and Read touch no bytes, so
 * a group adds nothing to the image.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.AlvoTix1
{
		public class AlvoTixLinkGroupAddress : GroupAddress
		{
				public AlvoTixLinkGroupAddress(VariableGroup group) : base(group)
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
