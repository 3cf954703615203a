using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.ExecutableImage.SmaNet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet
{
    public enum Flags { None = 0x00, IntegrationMode = 0x01 };
    public enum WritePQType { PowerLimit = 0, PowerFactor };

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
        protected override GroupAddress CreateGroupAddressImplementation(SharkExecutableImage image)
        {
            // Group addresses are built directly with the full constructor rather than through
            // this factory, so calling it throws.
            throw new NotImplementedException();    //do not use in Plugin
        }

        //------------------------------------------------------
        protected override VariableAddress CreateVariableAddressImplementation(SharkExecutableImage image)
        {
            // Variable addresses are likewise built with their full constructor; calling this
            // factory throws.
            throw new NotImplementedException();    //do not use in Plugin
        }

    } //SmaNetSection

} //namespace
