using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Net;
using RALROVO.Core.Platforms;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix
{
    /// <summary>
    /// The variable address for the SollaRix integration driver.
    /// Adds ValueType, VariableName and Ccd properties up the parent's implementation.
    /// </summary>
    public class ZendetorVariableAddress : IntegrationNetVariableAddress
    {
        public ValueType ValueType { get; set; }
        public string VariableName { get; set; }

        public uint Ccd { get; set; }

        /// <summary>
        /// Constructs this instance.
        /// Forwards the passed arguments to the IntegrationNetVariableAddress to be initialized. 
        /// </summary>
        /// <param name="group">The group object in which this instance is being constructed.</param>
        /// <param name="variableAndOffset">The variable name and offset.</param>
        /// <param name="userMappedVariables">The user mapped variables.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="valueType">See <see cref="ValueType"/></param>
        /// <param name="variableName">See <see cref="VariableName"/></param>
        /// <param name="ccd">See <see cref="Ccd"/></param>
        public ZendetorVariableAddress(
            VariableGroup group, 
            FqNameAndOffset variableAndOffset, 
            IEnumerable<string> userMappedVariables,
            StTargetType targetType,
            ValueType valueType,
            string variableName,
            uint ccd) :
            base(group, variableAndOffset, userMappedVariables, targetType, 0, 0)
        {
            ValueType = valueType;
            VariableName = variableName;
            Ccd = ccd;
        }

        #region ImagePartBase overrides

        /// <summary>
        /// Writes the section content to the BinaryWriter.
        /// Called by the share frame.
        /// </summary>
        /// <param name="bw">The destination BinaryWriter.</param>
        /// <param name="uidMapper">The UID mapper.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            // A null name is replaced before writing, so the property itself becomes empty, not
            // just the written string.
            if (VariableName == null)
            {
                VariableName = string.Empty;
            }

            // Layout after the base fields: one byte ValueType, terminated VariableName, four-byte
            // Ccd; Read consumes them in this order.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)ValueType, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, VariableName, true, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, Ccd, bw);
        }

        /// <summary>
        /// Reads the section content to the BinaryReader.
        /// Called by the share frame.
        /// </summary>
        /// <param name="br">The source BinaryReader.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            
            // As with GroupContent, the byte is cast unchecked and an unknown value loads as an
            // undefined ValueType.
            ValueType = (ValueType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            VariableName = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br);
            Ccd = GenericBitConverter.ReadUInt32(Image.Endianness, br);
        }

        #endregion
    }
}
