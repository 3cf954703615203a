using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.Core.HwInfo
{
    /// <summary>
    /// Klasse für eine Lizenzanfrage mit der Lizenznummer.
    /// </summary>
    [SerializationGuid("A21086C6-71A0-4AB1-8D1A-09CCD0EF77BC")]
    public class LicenseRequest : IRalrovoSerializable
	{
		#region Constants

		// Namespace für die Serialisierung.
		private const string XmlSchemaNamespace = "http://dev.vendor.example/licensing";

		// Name des Wurzelelementes.
		private const string XmlSchemaLicenseRequestRoot = "licenseRequest";

		// Name des Attributes für die Lizenznummer.
		private const string XmlAttributeLicenseNumber = "licNr";
		#endregion

		#region Properties

		/// <summary>
		/// Gibt die Lizenznummer zurück.
		/// </summary>
		public string LicenseNumber { get { return m_LicenseNumber; } }
        #endregion

        #region Fields

		/// <summary>
		/// Null when built with the parameterless constructor until ReadFrom runs.
		/// </summary>
		private string m_LicenseNumber;
        #endregion

        #region Constructors

		/// <summary>
        /// Initialisiert eine neue Instanz der LicenseRequest-Klasse.
        /// </summary>
		public LicenseRequest() { }

		/// <summary>
		/// Initialisiert eine neue Instanz der LicenseRequest-Klasse.
		/// </summary>
		public LicenseRequest(string licenseNumber)
		{
			m_LicenseNumber = licenseNumber;
		}
		#endregion

		#region Static Methods

		/// <summary>
		/// Erzeugt eine zufällige, 16-stellige Lizenznummer aus Ziffern
		/// und Großbuchstaben.
		/// Lizenznummernkontrolle:
		/// Das letzte Zeichen wird aus der Summe der Werte (0-35) aller
		/// übrigen Zeichen modulo 36 gebildet.
		/// </summary>
		/// <param name="fixedPrefix">
		/// Werte (0-35), die am Anfang der Nummer stehen sollen</param>
		/// <returns>eine neue, gültige Lizenznummer</returns>
		public static string CreateNewLicenseNumber(byte[] fixedPrefix)
		{
            // The last of the 16 bytes is overwritten with the check digit, so only 15 are used as
            // random values.
            byte[] tmp = new byte[16];
            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                rand.GetBytes(tmp);
            }
            int checkSum = 0;
            for (int i = 0; i < tmp.Length - 1; i++)
            {
                // Taking the byte modulo 36 maps it to a digit value 0 to 35. Because 256 is not a
                // multiple of 36, the values 0 to 3 come up slightly more often.
                tmp[i] = (byte)(tmp[i] % 36);
                // Prefix values are copied unchecked. A value above 35 yields a character outside
                // 0-9 and A-Z, and a prefix longer than 15 is cut off at 15.
                if (fixedPrefix != null && i < fixedPrefix.Length)
                {
                    tmp[i] = fixedPrefix[i];
                }
                // The prefix values are included in the sum, so the check digit covers the whole
                // number.
                checkSum += tmp[i];
            }
            // Example: if the 15 values sum to 400, then 400 % 36 = 4, so the last character is
            // '4'.
            tmp[tmp.Length - 1] = (byte)(checkSum % 36);
            StringBuilder licenseNumber = new StringBuilder();
            for (int i = 0; i < tmp.Length; i++)
            {
                if (tmp[i] < 10)
                {
                    licenseNumber.Append((char)(tmp[i] + (byte)'0'));
                }
                else
                {
                    // Values 10 to 35 map to 'A' to 'Z'. For example, 10 becomes 'A' and 35
                    // becomes 'Z'.
                    licenseNumber.Append((char)(tmp[i] + (byte)'A' - 10));
                }
            }
            return licenseNumber.ToString();
        }


		/// <summary>
		/// Überprüft die Lizenznummer.
		/// </summary>
		/// <param name="licenseNumber">Lizenznummer</param>
		/// <returns>true, wenn die Lizenznummer plausibel ist.</returns>
		public static bool CheckLicenseNumber(string licenseNumber)
		{
            // A null string throws here. Non-ASCII characters become '?', and the length is
            // counted in bytes after encoding.
            byte[] tmp = Encoding.ASCII.GetBytes(licenseNumber);
            if (tmp != null && tmp.Length == 16)
            {
                int checkNum = 0;
                for (int i = 0; i < tmp.Length; i++)
                {
                    // Only upper case is decoded as 10 to 35. Lower case gives values above 35,
                    // which changes the sum, so such numbers are not accepted as written.
                    if (tmp[i] >= (byte)'A')
                    {
                        tmp[i] = (byte)(tmp[i] - (byte)'A' + 10);
                    }
                    else
                    {
                        // Characters below '0' wrap around in the byte cast. They still enter the
                        // sum rather than being rejected.
                        tmp[i] = (byte)(tmp[i] - (byte)'0');
                    }
                    if (i < tmp.Length - 1)
                    {
                        checkNum += tmp[i];
                    }
                    else
                    {
                        // The loop always returns on the 16th character, and this is the only path
                        // that can return true.
                        return tmp[i] == (checkNum % 36);
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Lädt eine Lizenzanfrage von einer Datei.
		/// </summary>
		/// <param name="fileName">Name der Datei</param>
		/// <returns>LicenseRequest</returns>
		public static LicenseRequest LoadFromFile(string fileName)
		{
			// FileMode.Open throws if the file does not exist.
			using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open))
			{
				RalrovoXmlSerializer converter = new RalrovoXmlSerializer(fs, null);
                return converter.ReadRoot<LicenseRequest>(XmlSchemaNamespace, XmlSchemaLicenseRequestRoot);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Speichert diese Lizenzanfrage als Datei im XML-Format.
		/// </summary>
		/// <param name="fileName">Name der zu schreibenden Datei</param>
		public void Save(string fileName)
		{
			// FileMode.Create overwrites an existing file.
			using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
			{
				Save(fs);
			}
		}

        /// <summary>
        /// Speichert diese Lizenzanfrage im XML-Format in stream.
        /// </summary>
        /// <param name="stream">Ziel-Stream, in die die serialisierten
        /// Daten geschrieben werden sollen.</param>
        public void Save(System.IO.Stream stream)
        {
            RalrovoXmlSerializer converter = new RalrovoXmlSerializer(stream, null);
            converter.WriteRoot(XmlSchemaNamespace,
                XmlSchemaLicenseRequestRoot, this);
        }
		#endregion

        #region IRalrovoSerializable Members

        /// <summary>
        /// Der Standardname dieser Instanz für die Serialisierung.
        /// </summary>
        public string DefaultName { get { return "licenseRequest"; } }

        /// <summary>
        /// Die Typ-GUID der implementierten Klasse.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Schreibt die entprechenden Daten mit Hilfe des angegebenen Writers.
        /// </summary>
        /// <param name="writer">Writer, in den die entsprechenden Daten
        /// geschrieben werden sollen.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(
                XmlSchemaNamespace, XmlAttributeLicenseNumber,
                m_LicenseNumber);
        }

        /// <summary>
        /// Liest die entprechenden Daten mit Hilfe des angegebenen Readers.
        /// </summary>
        /// <param name="reader">Reader, aus dem die entsprechenden Daten
        /// gelesen werden sollen.</param>
        public void ReadFrom(IReader reader)
        {
            // A missing attribute yields an empty string, not null. The number is not checked on
            // load.
            m_LicenseNumber = reader.ReadValueAsAttribute<string>(
                XmlSchemaNamespace,
                XmlAttributeLicenseNumber, String.Empty);
        }
        #endregion
    }
}
