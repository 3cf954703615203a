/*
 * Defines a part of an executable image that hands its owning image to the ImagePartBase
 * constructor.
 */
using System.IO;
using RALROVO.Core.Persistence;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
    public class EnoceanDevice : ImagePartBase
    {
		public EnoceanDevice(SharkExecutableImage image) : base(image)
		{
		}

        public void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
		}



	}
}
