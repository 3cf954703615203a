/*
 * Server variable bound to a program variable given by name and offset, optionally passed through
 * a value transform. Its extra data is the FqNameAndOffset record, written with uid resolution
 * through the UidMapper, followed by the transform's own record. Reading restores the variable and
 * builds the transform through IServerVariableTransform.ReadTransformation.
 */
using RALROVO.SharkPLC.ExecutableImage.WbXml;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Reflection.Emit;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ServerVariableVM : ServerVariableBase
    {
        private FqNameAndOffset m_VariableAndOffset;
        public FqNameAndOffset VariableAndOffset { get => m_VariableAndOffset; }

        /// <summary>
        /// Both constructors start with a NoneTransform. A null transform writes nothing for
        /// itself.
        /// </summary>
        IServerVariableTransform m_Transform;
        public IServerVariableTransform Transform
        {
            get => m_Transform;
            set => m_Transform = value;
        }

        protected override ServerVariableType GetServerVariableType()
        {
            return ServerVariableType.Variable;
        }

        [Obsolete]
        public ServerVariableVM(SharkExecutableImage image, FqNameAndOffset variableAndOffset, uint valueCacheSize, BuiltInTypeVmUids builtinType)
                : base(image, valueCacheSize, builtinType)
        {
            m_VariableAndOffset = variableAndOffset;
            m_Transform = new NoneTransform(image);
        }

        /// <summary>
        /// The "" argument selects the typeFullName constructor rather than the obsolete one.
        /// </summary>
        public ServerVariableVM(SharkExecutableImage image) : this(image, default, 0, "")
        {

        }

        public ServerVariableVM(SharkExecutableImage image, FqNameAndOffset variableAndOffset, uint valueCacheSize, string typeFullName)
                : base(image, valueCacheSize, typeFullName)
        {
            m_VariableAndOffset = variableAndOffset;
            m_Transform = new NoneTransform(image);
        }

        protected override void WriteDescendantSpecificData(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            //variable to map FQ name
            m_VariableAndOffset.Write(Image.Endianness, bw, uidMapper);

            //transformatio
            m_Transform?.Write(bw, uidMapper, partInfo);
        }

        protected override void ReadDescendantSpecificData(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            //variable to map FQ name
            m_VariableAndOffset.Read(Image.Endianness, br);

            //transformatio
            m_Transform = IServerVariableTransform.ReadTransformation(Image, br, partInfo);
        }
    }
}
