/*
 * Writes the Piranha client driver section: the gateway definition, then the defined module
 * records, then the per-module configuration blobs, and finally what the ClientDriverSection base
 * writes. Callers fill the three collections through the properties before WriteContent runs. The
 * order of the steps in WriteContent is the order the parts take in the image.
 */
using System.Collections.Generic;
using System.IO;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaSection : ClientDriverSection
    {
        ////////////////////////////fields/////////////////////////////////////
        //
        //
        private List<PiranhaRawModule> m_DefinedModules = new List<PiranhaRawModule>();
        /// <summary>
        /// Maps a module key to its raw configuration bytes; entries whose value is null are kept
        /// but never written.
        /// </summary>
        private Dictionary<int, byte[]> m_ModulesConfiguration = new Dictionary<int, byte[]>();
        private List<PiranhaGatewayModule> m_GatewayDefinition = new List<PiranhaGatewayModule>();


        //////////////////////////properties///////////////////////////////////
        //
        //
        public List<PiranhaRawModule> DefinedModules
        {
            get
            {
                return m_DefinedModules;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public List<PiranhaGatewayModule> GatewayDefinition
        {
            get
            {
                return m_GatewayDefinition;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public Dictionary<int, byte[]> ModulesConfiguration
        {
            get
            {
                return m_ModulesConfiguration;
            }
            // The setter replaces the whole dictionary, and WriteConfigurableModulesSetup
            // enumerates whichever instance is set at write time.
            set
            {
                m_ModulesConfiguration = value;
            }
        }




        /////////////////////////////////////////////////////////////////////
        //
        //
        public PiranhaSection(SharkExecutableImage image, string commErrorVariableFqName, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariableFqName, "", sectionCustomDataLikeVersion, 1347307585u)
        {
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Each list is preceded by a UInt16 count, and the loop stops after ushort.MaxValue
            // entries.
            if (m_GatewayDefinition != null)
            {
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_GatewayDefinition.Count, bw);
                for (int i = 0; i < m_GatewayDefinition.Count && i < ushort.MaxValue; i++)
                    m_GatewayDefinition[i].Write(Image.Endianness, bw);
            }
            else
                GenericBitConverter.WriteUInt8(this.Image.Endianness, 0, bw);


            if (m_DefinedModules != null)
            {
                // Each defined module adds nine bytes after this count, so three modules give 2 +
                // 27 = 29 bytes.
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_DefinedModules.Count, bw);
                for (int i = 0; i < m_DefinedModules.Count && i < ushort.MaxValue; i++)
                    m_DefinedModules[i].Write(Image.Endianness, bw);
            }
            else
                GenericBitConverter.WriteUInt16(this.Image.Endianness, 0, bw);


            // The configuration blobs follow the module list and come before the base content;
            // changing this order changes the layout.
            WriteConfigurableModulesSetup(bw);


            base.WriteContent(bw, uidMapper);
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        protected void WriteConfigurableModulesSetup(BinaryWriter bw)
        {
            // Count the number of concerned modules
            //
            uint slavesCount = 0;
            // A first pass counts the non-null entries so that the count can be written before the
            // entries themselves.
            foreach (KeyValuePair<int, byte[]> pair in m_ModulesConfiguration)
            {
                if (pair.Value != null)
                    slavesCount++;
            }

            // Both passes go over the same unmodified dictionary, so this count matches the number
            // of entries written below.
            GenericBitConverter.WriteUInt32(this.Image.Endianness, slavesCount, bw);


            // Then write an entry for each applicable module(s)
            //
            foreach (KeyValuePair<int, byte[]> pair in m_ModulesConfiguration)
            {
                // Each entry is key, length and bytes; for {3: two bytes, 5: null, 7: empty} the
                // count is 2, followed by entries for 3 (length 2 plus its two bytes) and 7
                // (length 0, no payload).
                if (pair.Value != null)
                {
                    // The int key is cast to uint to fill the four-byte field.
                    GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint) pair.Key, bw);
                    GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint) pair.Value.Length, bw);
                    GenericBitConverter.WriteBytes(pair.Value, bw);
                }
            }
        }


        // The address factories the client driver base asks for; as in the other client sections here
        // only the writing is implemented
        public override DeviceAddress CreateDeviceAddress()
        {
            throw new System.NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new System.NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new System.NotImplementedException();
        }
    }
}
