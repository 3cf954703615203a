using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.ExecutableImage.SmaNet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet
{
    public enum Flags { None = 0x00, IntegrationMode = 0x01 };
    // Undefined is 155's default (not set): it adds no bit to the write command, as PowerLimit's 0
    public enum WritePQType { PowerLimit = 0, PowerFactor, Undefined = PowerLimit };

    //------------------------------------------------------
    public class SmaNetSection : ClientDriverSection
    {
        /// <summary>
        /// The marker constant tags this section in the image so it can be found and told apart
        /// from other drivers' sections.
        /// </summary>
        public SmaNetSection(SharkExecutableImage image, 
                                String commErrorVariableFqName, 
                                String prioRefreshVariableFqName, 
                                UInt64 sectionCustomDataLikeVersion)
            :
               base(image, 
                    commErrorVariableFqName, 
                    prioRefreshVariableFqName, 
                    sectionCustomDataLikeVersion, 
                    Constants.Marker_SmaNet)
        {
        }

        //------------------------------------------------------
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The driver adds no data beyond the common client driver section, so the section
            // layout is the base layout under this driver's marker.
            base.WriteContent(bw, uidMapper);
        }

        //------------------------------------------------------
        public override void ReadContent(BinaryReader br, UInt32 sectionLength, Boolean strippedImage = false)
        {
            // Reads only what the base wrote, keeping reading symmetric with WriteContent.
            base.ReadContent(br, sectionLength, strippedImage);
        }

        //------------------------------------------------------
        public override DeviceAddress CreateDeviceAddress()
        {
            // (236's section API): the driver keeps no devices; group and variable addresses are built
            // directly with their full constructors rather than through these factories, so calling them throws.
            throw new NotImplementedException();    //do not use in Plugin
        }

        //------------------------------------------------------
        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();    //do not use in Plugin
        }

        //------------------------------------------------------
        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();    //do not use in Plugin
        }

    } //SmaNetSection

} //namespace
