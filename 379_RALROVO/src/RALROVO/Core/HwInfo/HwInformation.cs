using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.HwInfo
{
    /// <summary>
    /// Klasse zum Lesen und serialisieren von Hardware-Informationen unter Windows.
    /// </summary>
    [SerializationGuid("CA408D92-7C30-4B93-B6AA-D2B4F98409DB")]
    public class HwInformation : IRalrovoSerializable
    {
        #region Internal Constants

        // Namespace für die Serialisierung.
        internal const string HwInfoNamespace = "http://dev.vendor.example/hwinfo";
        #endregion

        #region Public Fields

        /// <summary>
        /// Die Management-Klasse für Netzwerkadapter.
        /// </summary>
        public const string Win32_NetworkAdapterConfiguration = "Win32_NetworkAdapterConfiguration";

        /// <summary>
        /// Die Management-Klasse für Hardware-Prozessoren.
        /// </summary>
        public const string Win32_Processor = "Win32_Processor";

        /// <summary>
        /// Die Management-Klasse für Festplatten.
        /// </summary>
        public const string Win32_DiskDrive = "Win32_DiskDrive";

        /// <summary>
        /// Die Management-Klasse für das Motherboard.
        /// </summary>
        public const string Win32_BaseBoard = "Win32_BaseBoard";

        /// <summary>
        /// Die Management-Klasse für das Motherboard.
        /// </summary>
        public const string Win32_MotherboardDevice = "Win32_MotherboardDevice";

        /// <summary>
        /// Stored in upper case because ValidMac upper-cases its argument before the lookup. A
        /// lower-case entry would never match. The list is public and mutable, so callers can add
        /// entries at run time.
        /// </summary>
        public static readonly List<string> m_InvalidMacs = new List<string>(new string[] { "50:50:54:50:30:30", "33:50:6F:45:30:30", "02:00:54:55:4E:01", "20:41:53:59:4E:FF", "02:00:4C:4F:4F:50", "FF:FF:FF:FF:FF:FF", "00:00:00:00:00:00" });
        #endregion

        #region Private Fields

        // Referenz auf die gefüllten Hardware-Werte-Objektcollections;
        // Dictionarytyp, key=Management-Klassenname des Sammelobjektes, value=Liste von HwInfoObjCollection:
        private Dictionary<string, List<HwInfoObjCollection>> m_Values;
        #endregion

        #region Public Methods

        /// <summary>
        /// Initialisiert eine neue Instanz der HwInformation-Klasse.
        /// </summary>
        public HwInformation() { }

        /// <summary>
        /// Füllt diese Instanz der HwInformation-Klasse mit den Werten 
        /// der Management-Klassen Hardware-Prozessoren, Festplatten,
        /// Motherboard und Netzwerkadapter mit MAC-Adressen.
        /// </summary>
        public void Fill()
        {
            // A new dictionary on every call, so a second Fill discards earlier values instead of
            // merging them.
            m_Values = new Dictionary<string, List<HwInfoObjCollection>>();

            // The management class name becomes the dictionary key and the category that FindAll
            // looks up.
            Fill(Win32_NetworkAdapterConfiguration);
            Fill(Win32_Processor);
            Fill(Win32_DiskDrive);
            Fill(Win32_BaseBoard);
            Fill(Win32_MotherboardDevice);
        }

        /// <summary>
        /// Füllt diese Instanz der HwInformation-Klasse mit Werten
        /// der Management-Klasse managementClassName.
        /// </summary>
        /// <param name="managementClassName">Name der Management-Klasse</param>
        private void Fill(string managementClassName)
        {
            List<HwInfoObjCollection> values = new List<HwInfoObjCollection>();
            // The list is registered before querying, so a class with no instances still gets an
            // empty entry.
            m_Values[managementClassName] = values;

            using (System.Management.ManagementClass mc = new System.Management.ManagementClass(managementClassName))
            using (System.Management.ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (System.Management.ManagementObject mo in moc)
                {
                    // Added before its properties are read, so if reading throws, the object stays
                    // in the list, partly filled.
                    HwInfoObjCollection oc = new HwInfoObjCollection(mo.ToString());
                    values.Add(oc);

                    try
                    {
                        foreach (System.Management.PropertyData pd in mo.Properties)
                        {
                            // Properties without a value are skipped, so a collection may hold
                            // fewer values than the class defines.
                            if (pd.Name != null && pd.Value != null)
                            {
                                oc.Values.Add(new HwInfoValue(pd));
                            }
                        }
                    }
                    finally
                    {
                        // Each instance is disposed even if reading its properties throws.
                        mo.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gibt alle Hardware-Werte, die der Kategorisierung category entsprechen
        /// und deren HwItemIdentification der angegebenen hwItemIdentification
        /// entsprechen, zurück.
        /// </summary>
        /// <param name="category">Kategorie</param>
        /// <param name="hwItemIdentification">
        /// Item-Identifikation in Hardware-Werten</param>
        /// <param name="ignoreCaseForHwItemIdentification">
        /// true, wenn Groß- und Kleinschreibung ignoriert werden soll,
        /// ansonsten false</param>
        /// <returns>die gefundenen Hardware-Werte</returns>
        public IEnumerable<HwInfoValue> FindAll(string category, string hwItemIdentification, bool ignoreCaseForHwItemIdentification)
        {
            List<HwInfoValue> result = new List<HwInfoValue>();

            List<HwInfoObjCollection> list;
            // An unknown category returns an empty sequence, not an exception. If neither Fill nor
            // ReadFrom has run, m_Values is null and this call throws.
            if (m_Values.TryGetValue(category, out list))
            {
                foreach (HwInfoObjCollection item in list)
                {
                    item.FindAll(result, hwItemIdentification, ignoreCaseForHwItemIdentification);
                }
            }

            return result;
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Gibt an, ob die als Zeichenfolge angegebene Hardware-Eigenschaft 
        /// bekannte ungültige Werte enthält.
        /// </summary>
        /// <param name="macAddress">MAC-Adresse</param>
        /// <returns>false wenn die Eigenschaft ungültig ist, je nach Typ<br/>
        /// 00:00:00:00:00:00<br/>
        /// { 0x50, 0x50, 0x54, 0x50, 0x30, 0x30 }       //PPTP00 (V.3.0.0 & 3.0.1) - VMWare<br/>
        /// { 0x33, 0x50, 0x6F, 0x45, 0x30, 0x30 }       //3PoE00 (V.3.0.3)<br/>
        /// { 0x02, 0x00, 0x54, 0x55, 0x4E, 0x01 }       //..TUN. (V.3.0.3) - Available as soon as OpenSSL or CiscoVPN is installed<br/>
        /// { 0x20, 0x41, 0x53, 0x59, 0x4E, 0xFF }       //.ASYN. (V.3.0.3) - Verified as an MS Virtual PC<br/>
        /// { 0x02, 0x00, 0x4C, 0x4F, 0x4F, 0x50 }       //..LOOP. (V.3.0.3) - Verified on an MS VMWare Damn Small Linux<br/>
        /// { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }       //....... (V.X.X.X) - Verified on VMWare
        /// </returns>
        public static bool ValidMac(string macAddress)
        {
            // The lookup is case-insensitive only because the stored entries are upper case. A
            // null address throws here. Other separators, such as dashes, never match and count as
            // valid.
            return !m_InvalidMacs.Contains(macAddress.ToUpper());
        }
        #endregion

        #region IRalrovoSerializable Members

        /// <summary>
        /// Der Standardname dieser Instanz für die Serialisierung.
        /// </summary>
        public string DefaultName { get { return "hwInfo"; } }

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
            // One storage item per category. A category with no instances is written as an empty
            // list, so ReadFrom restores it.
            List<HwInfoStorageItem> hwItemColl =
                new List<HwInfoStorageItem>(m_Values.Count);
            foreach (KeyValuePair<string, List<HwInfoObjCollection>> item in m_Values)
            {
                hwItemColl.Add(new HwInfoStorageItem(item.Key, item.Value));
            }

            writer.WriteListOfObjects<HwInfoStorageItem>(
                HwInfoNamespace, "vals", hwItemColl);
        }

        /// <summary>
        /// Liest die entprechenden Daten mit Hilfe des angegebenen Readers.
        /// </summary>
        /// <param name="reader">Reader, aus dem die entsprechenden Daten
        /// gelesen werden sollen.</param>
        public void ReadFrom(IReader reader)
        {
            m_Values = new Dictionary<string, List<HwInfoObjCollection>>();

            IList<HwInfoStorageItem> hwItemColl =
                reader.ReadListOfObjects<HwInfoStorageItem>(
                    HwInfoNamespace, "vals");
            foreach (HwInfoStorageItem item in hwItemColl)
            {
                // Add throws on a repeated category name in the input, so the stored data must
                // hold each category once.
                m_Values.Add(item.CategoryName, item.HwObjectInfos);
            }
        }
        #endregion
    }
}
