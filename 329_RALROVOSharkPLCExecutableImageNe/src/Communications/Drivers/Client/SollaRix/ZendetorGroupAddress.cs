using RALROVO.SharkPLC.ExecutableImage.Net;
using RALROVO.Core.Platforms;
using System.IO;
using System.Linq;

namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.Communications.Drivers.Client.SollaRix
{
    /// <summary>
    /// The group address for the SollaRix integration driver.
    /// Adds GroupContent and UriPath properties up the parent's implementation.
    /// </summary>
    public class ZendetorGroupAddress : IntegrationGroupAddress
    {
        /// <summary>
        /// The selected content from GroupContent enum.
        /// </summary>
        public GroupContent GroupContent { get; set; }
        /// <summary>
        /// The URI path of the group, stored without leading slashes when read.
        /// </summary>
        public string UriPath { get; set; }

        /// <summary>
        /// Constructs this instance.
        /// Forwards the passed arguments to the IntegrationGroupAddress to be initialized. 
        /// </summary>
        /// <param name="group">The group object in which this instance is being constructed.</param>
        /// <param name="uriPath">See <see cref="UriPath"/></param>
        /// <param name="groupContent">See <see cref="GroupContent"/></param>
        /// <param name="groupId">The group identifier.</param>
        public ZendetorGroupAddress(VariableGroup group, string uriPath, GroupContent groupContent, uint groupId) :
            base (group, groupId)
        {
            this.GroupContent = groupContent;
            this.UriPath = uriPath;
        }

        #region ImagePartBase overrides

        /// <summary>
        /// Reads the section content to the BinaryReader.
        /// Called by the share frame.
        /// </summary>
        /// <param name="br">The source BinaryReader.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            // The byte is cast without a range check, so a value outside GroupContent still loads
            // as an undefined enum value.
            GroupContent = (GroupContent)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // Leading slashes are stripped on read only, so "/a/b" loads as "a/b" and is written
            // back without the slash; null passes through the null-conditional unchanged.
            UriPath = GenericBitConverter.ReadTerminatedString(Image.Endianness, true, br)?.TrimStart('/');
        }
        /// <summary>
        /// Writes the section content to the BinaryWriter.
        /// Called by the ShareFrame.
        /// </summary>
        /// <param name="bw">The destination BinaryWriter.</param>
        /// <param name="partInfo">Provides a few info about the part.</param>
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);
            // Layout after the base fields: one byte for GroupContent, then the terminated
            // UriPath; Read expects this exact order.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)GroupContent, bw);
            GenericBitConverter.WriteTerminatedString(Image.Endianness, UriPath, true, bw);
        }

        #endregion
    }
}
