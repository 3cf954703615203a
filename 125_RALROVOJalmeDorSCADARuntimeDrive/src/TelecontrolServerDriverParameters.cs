/*
 * Adds two integer settings, with defaults 10 and 5, to the shared telecontrol driver parameters.
 * It extends the base XML read and write so that these two elements are handled here and any other
 * element name is passed to the base class.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolServer
{
    /// <summary>
    /// TelecontrolServerDriver parameters.
    /// </summary>
    public class TelecontrolServerDriverParameters : TelecontrolSharedDriverParameters
    {
        public TelecontrolServerDriverParameters()
        {
            DefaultValues();
        }

        int m_VarCountSpontaneous;
        int m_VarSpontaneousPeriode;

        /// <summary>
        /// Pocet variable ktore je potreba poslat spontanne.
        /// </summary>
        public int VarCountSpontaneous
        {
            get { return m_VarCountSpontaneous; }
            set { m_VarCountSpontaneous = value; }
        }

        /// <summary>
        /// Periode za ktoru sa odosielaju spontanne data.
        /// </summary>
        public int VarSpontaneousPeriode
        {
            get { return m_VarSpontaneousPeriode; }
            set { m_VarSpontaneousPeriode = value; }
        }

        /// <summary>
        /// Declared with new, so it hides the base DefaultValues; the constructor calls this
        /// version, which sets the two local defaults and then the base ones.
        /// </summary>
        protected new void DefaultValues()
        {
            m_VarCountSpontaneous = 10;
            m_VarSpontaneousPeriode = 5;
            base.DefaultValues();
        }

        public void ReadParameter(string paramName, XmlReader reader)
        {
            switch (paramName)
            {
                case "VarCountSpontaneous":
                    try
                    {
                        // A value that is not a valid integer is ignored, and the setting keeps
                        // its previous value.
                        VarCountSpontaneous = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    { 
                    }
                    break;

                case "VarSpontaneousPeriode":
                    try
                    {
                        // Same rule: unparsable text leaves the previous value in place.
                        VarSpontaneousPeriode = XmlConvert.ToInt32(reader.ReadString());
                    }
                    catch
                    { 
                    }
                    break;

                default:
                    // Any other element name is left to the base class.
                    base.ReadParameter(paramName, reader);
                    break;
            }
        }

        public void WriteParameters(XmlWriter writer)
        {
            writer.WriteElementString("VarCountSpontaneous", VarCountSpontaneous.ToString());
            writer.WriteElementString("VarSpontaneousPeriode", VarSpontaneousPeriode.ToString());
            // The two local elements are written before the base ones; ReadParameter picks them
            // out by name, so their position does not matter when they are read back.
            base.WriteParameters(writer);
        }
    }
}
