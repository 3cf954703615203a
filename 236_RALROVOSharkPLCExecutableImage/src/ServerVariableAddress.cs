/*
 * Abstract image part for a server variable's data address. Subclasses define its binary form,
 * which ServerVariableBase.Write emits last in each variable record.
 */
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ServerVariableAddress : ImagePartBase
    {
        public ServerVariableAddress(SharkExecutableImage image) : base(image)
        {
        }

        public abstract void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);
        public abstract void Read(BinaryReader br, ImagePartSimpleInfo partInfo);
    }
}
