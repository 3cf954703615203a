/*
 * Extends the shared Telecontrol driver parameters with an integer WritePeriode, which defaults to
 * 0. Reading and writing handle WritePeriode here and hand every other element to the base class,
 * and writing emits WritePeriode before the base parameters.
 */
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    public class TelecontrolClientDriverParameters : TelecontrolSharedDriverParameters
    {
        int m_WritePeriode;

        public int WritePeriode { get { return m_WritePeriode; }
                                  set { m_WritePeriode = value; }
                                }


        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TelecontrolClientDriverParameters()
        {
            DefaultValues();
        }
        #endregion

        protected void DefaultValues()
        {
            // Sets WritePeriode to 0 and then applies the base class defaults.
            m_WritePeriode = 0;
            base.DefaultValues();
        }

        public void ReadParameter(string paramName, XmlReader reader)
        {
            switch (paramName)
            {
                case "WritePeriode":
                    try
                    {
                        // XmlConvert.ToInt32 throws for text that is not an Int32, such as "abc"
                        // or a value past 2147483647. The catch then leaves the previous value,
                        // which is 0 after construction.
                        this.WritePeriode = XmlConvert.ToInt32(reader.ReadString()); // check if the value is valid number
                    }
                    catch
                    {
                        // swallow exception and leave the possible defualt settings of the property

                    }

                break;
                default:
                    // Names not handled here, including unknown ones, are left to the base class.
                    base.ReadParameter(paramName, reader);
                break;
            }


        }

        public void WriteParameters(XmlWriter writer)
        {
            writer.WriteElementString("WritePeriode", m_WritePeriode.ToString());

            base.WriteParameters(writer);
        } 

    } // TelecontrolClientDriverParameters

} // Namespace
