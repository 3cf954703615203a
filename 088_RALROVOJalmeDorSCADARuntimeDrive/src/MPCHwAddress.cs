/*
 * A communication address of the MPC driver: an identification text plus one of three types.
 * ApplicatonStart carries the process and file lists of MPCHwAddrParametersMain, while the other
 * two types carry an empty MPCHwAddrParametersAuxiliary. Type and identification are saved as XML
 * attributes before the parameters object writes its child elements; loading reads the attributes
 * first and rebuilds the parameters to match the type. ShallStart turns a start signal into a
 * one-shot trigger on each false-to-true change.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCHwAddress : ICommunicationParameters
    {
        public string DefaultName => "mPCHwAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Member names are written by ToString and read back with Enum.Parse, so renaming one
        /// makes saved configurations fail to load.
        /// </summary>
        public enum MPCHwAddressType
        {
            ApplicatonStart,
            IsApplicationRunning,
            ExitCode 
        }

        private string m_Identification = "Unknown plant";
        public string Identification
        {
            get { return m_Identification; }
            set { m_Identification = value; }
        }

        private MPCHwAddressType m_Type;
        public MPCHwAddressType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private IMPCHwAddressParameters m_Parameters;
        public IMPCHwAddressParameters Parameters
        {
            get { return m_Parameters; }
            set { m_Parameters = value; }
        }

        private MPCDriverImplementation m_ParentDriver;
        public MPCDriverImplementation ParentDriver
        {
            get { return m_ParentDriver; }
            set { m_ParentDriver = value; }
        }

        public MPCHwAddress(MPCHwAddressType type, MPCDriverImplementation driver)
        {
            m_ParentDriver = driver;
            m_Type = type;
            switch (m_Type)
            {
                case MPCHwAddressType.ApplicatonStart:
                    m_Parameters = new MPCHwAddrParametersMain(driver);
                    break;
                case MPCHwAddressType.IsApplicationRunning:
                case MPCHwAddressType.ExitCode:
                    m_Parameters = new MPCHwAddrParametersAuxiliary();
                    break;
            }              
            
        }

        private bool m_StartingCondition = false;
        /// <summary>
        /// Returns true only on a rising edge and always stores the latest input: for inputs true,
        /// true, false, true it returns true, false, false, true, since the stored condition starts
        /// false.
        /// </summary>
        public bool ShallStart(bool taskStartState)
        {
            Console.WriteLine("{0}/{1}/{2}", m_Identification, taskStartState, m_StartingCondition);
            if (!m_StartingCondition)
                if (taskStartState) // wait for changing from FALSE to TRUE
                {
                    m_StartingCondition = taskStartState;
                    return true;
                }

            m_StartingCondition = taskStartState;
            return false;
        }

        public bool GetLastStartCondition()
        {
            return m_StartingCondition;
        }

        public Guid DriverGuid
        {
            get { return MPCDriverImplementation.DriverGUID; }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = this.ReadAddressString;
            write_address = this.WriteAddressString;
        }

        /// <summary>
        /// XmlWriter accepts attributes only before any child content, so the two attributes go
        /// first; the caller must call this right after opening the element.
        /// </summary>
        public void SaveCommunicationParametersToXML(System.Xml.XmlWriter text_writer)
        {
            text_writer.WriteAttributeString("Type", m_Type.ToString());
            text_writer.WriteAttributeString("Identification", m_Identification);
            m_Parameters.SaveCommunicationParametersToXMLImplementation(text_writer);            
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            // Attributes are read while the reader still sits on the element, before the
            // parameters object moves it. A missing Type attribute makes Enum.Parse throw, and a
            // missing Identification leaves the field null.
            m_Identification = comm_params_reader.GetAttribute("Identification");
            m_Type = (MPCHwAddressType)Enum.Parse(typeof(MPCHwAddressType), comm_params_reader.GetAttribute("Type"));
            // A new parameters object replaces the old one, so loading starts again from the
            // constructor's sample entries.
            switch (m_Type)
            {
                case MPCHwAddressType.ApplicatonStart:
                    m_Parameters = new MPCHwAddrParametersMain(m_ParentDriver);
                    break;
                case MPCHwAddressType.IsApplicationRunning:
                case MPCHwAddressType.ExitCode:
                    m_Parameters = new MPCHwAddrParametersAuxiliary();
                    break;
            }      
            m_Parameters.LoadCommunicationParametersFromXMLImplementation(comm_params_reader, m_ParentDriver);           
        }

        /// <summary>
        /// The constructor's parameters object is replaced by a clone of this one's; the ShallStart
        /// state is not copied, so the clone starts at false.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            MPCHwAddress ret = new MPCHwAddress(m_Type, m_ParentDriver);
            ret.Identification = m_Identification;
            ret.m_Parameters = this.Parameters.CloneCommunicationParameters();
            return ret;
        }

        /// <summary>
        /// Read and write addresses are identical, for example 'Unknown plant ApplicatonStart' for
        /// a new start address.
        /// </summary>
        public string ReadAddressString
        {
            get { return string.Format("{0} {1}", m_Identification, m_Type.ToString()); }
        }

        public string WriteAddressString
        {
            get { return string.Format("{0} {1}", m_Identification, m_Type.ToString()); }
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }
    }
}
