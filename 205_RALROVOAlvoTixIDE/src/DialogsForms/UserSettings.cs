/*
 * Holds the IDE's per-user preferences as one object graph that XmlSerializer writes to and reads
 * from a single file. UserSettings owns one instance of each section class. LoadFromXML
 * deserializes the file, replaces any null section with a fresh default and updates both visual
 * attribute sets; on any failure it falls back to a new default object. StringHistory keeps
 * capped, most-recent-first lists of strings, and FillCombo copies one into a combo box.
 * FUPLAGlobalPrintingSettings is separate static state and is not part of the saved graph.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using System.Collections;
using System.Xml.Serialization;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

namespace RALROVO.AlvoTix.IDE.DialogsForms
{
    [XmlRoot("AlvoTixUserSettings", Namespace = "http://www.jalmedor.net", IsNullable = false)]
    public class UserSettings
    {
        /// <summary>
        /// Starts as the running assembly's version. When the loaded file has a Version element,
        /// deserialization overwrites it with the saved value, and a later save writes back
        /// whatever the field then holds.
        /// </summary>
        public string Version = MainForm.AssemblyVersion.ToString();
        public Recent RecentSettings;
        public Desktop DesktopSettings;
        public FUPLA FUPLASettings;
        public string FUPLAColorScheme;
        public PLCSchemaVisualAttributes FUPLAVisualAttributes;
        public PLCSchemaVisualAttributes FUPLAPrintVisualAttributes;
        public VariablePrinting VariablePrintingSettings;
        public RemoteConnection RemoteConnectionSettings;
        public PortMonitorSettings PortMonitorSettings;

        /// <summary>
        /// Every section starts non-null, so code using a fresh instance needs no null checks.
        /// XmlSerializer also runs this constructor before it fills fields from the file.
        /// </summary>
        public UserSettings()
        {
            RecentSettings = new Recent();
            DesktopSettings = new Desktop();
            FUPLASettings = new FUPLA();
            RemoteConnectionSettings = new RemoteConnection();
            VariablePrintingSettings = new VariablePrinting();
            FUPLAVisualAttributes = new PLCSchemaVisualAttributes();
            FUPLAPrintVisualAttributes = new PLCSchemaVisualAttributes();
            this.PortMonitorSettings = new PortMonitorSettings();

            this.FUPLAColorScheme = "default";
        }

        /// <summary>
        /// Never returns null. A missing file, or any exception while opening or deserializing,
        /// yields a new default UserSettings, so an unreadable file silently resets the
        /// preferences.
        /// </summary>
        public static UserSettings LoadFromXML(string filename)
        {
            if( File.Exists( filename ) ) 
            { 
                try
                {
                    using (FileStream s = new FileStream(filename, FileMode.Open))
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(UserSettings));
                        UserSettings settings = (UserSettings)ser.Deserialize(s);

                        // The null checks below restore the constructor's guarantee that every
                        // section exists, for any section that deserialization left null.
                        if (settings.FUPLAColorScheme == null)
                        {
                            settings.FUPLAColorScheme = "default";
                        }

                        if (settings.RecentSettings == null)
                        {
                            settings.RecentSettings = new Recent();
                        }

                        if (settings.DesktopSettings == null)
                        {
                            settings.DesktopSettings = new Desktop();
                        }

                        if (settings.FUPLASettings == null)
                        {
                            settings.FUPLASettings = new FUPLA();
                        }

                        if (settings.RemoteConnectionSettings == null)
                        {
                            settings.RemoteConnectionSettings = new RemoteConnection();
                        }

                        if (settings.VariablePrintingSettings == null)
                        {
                            settings.VariablePrintingSettings = new VariablePrinting();
                        }

                        if (settings.FUPLAVisualAttributes == null)
                        {
                            settings.FUPLAVisualAttributes = new PLCSchemaVisualAttributes();
                        }
                        if (settings.PortMonitorSettings == null)
                        {
                            settings.PortMonitorSettings = new PortMonitorSettings();
                        }
                        if (settings.FUPLAPrintVisualAttributes == null)
                        {
                            settings.FUPLAPrintVisualAttributes = new PLCSchemaVisualAttributes();
                        }


                        // Runs after the null checks, so both attribute sets are non-null when
                        // their pens and brushes are updated.
                        settings.FUPLAVisualAttributes.UpdatePens();
                        settings.FUPLAVisualAttributes.UpdateBrushes();
                        settings.FUPLAPrintVisualAttributes.UpdatePens();
                        settings.FUPLAPrintVisualAttributes.UpdateBrushes();

                        return settings;
                    }
                }
                catch (Exception ) { }
            }

            return new UserSettings();
        }

        /// <summary>
        /// The directory is created outside the try, so a failure there propagates to the caller,
        /// while exceptions during writing are swallowed. FileMode.Create truncates an existing
        /// file before it is written.
        /// </summary>
        public void SaveToXML(string filename)
        {

            if (!Directory.Exists(Path.GetDirectoryName(filename)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
            }

            try
            {
                using (FileStream s = new FileStream(filename, FileMode.Create))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(UserSettings));
                    ser.Serialize(s, this);
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Rebuilds the combo's items in the history's stored order and skips null and empty
        /// entries. When set_combo_text is true and LastItem is non-empty, the edit text becomes
        /// LastItem; otherwise the current text stays as it is.
        /// </summary>
        public static void FillCombo( ComboBox combo, StringHistory history, bool set_combo_text )
        {
            combo.Items.Clear();
            foreach (string entry in history)
            {
                if (entry != null && entry != "")
                    combo.Items.Add(entry);
            }
            if (set_combo_text)
            {
                if ( history.LastItem != null && history.LastItem != "" )
                    combo.Text = history.LastItem;
            }
        }
    }

    public class Recent
    {
        public SolutionDescription LastOpenedSolution = new SolutionDescription();
        /// <summary>
        /// Both histories start with a cap of 8 entries.
        /// </summary>
        public StringHistory LastOpenedSolutions = new StringHistory(8);
        public StringHistory LastAttachedDevices = new StringHistory(8);
        public string LastCreatedSolutionPath = "C:\\";
    }

    public class Desktop
    {
        public string MenuLayout;
        public string PanelsLayout;
    }
    
    /// <summary>
    /// Because this type implements IEnumerable, XmlSerializer treats it as a collection. It writes
    /// only the enumerated History strings, and when reading it builds the object with the
    /// parameterless constructor and calls Add for each string, so MaxItems and LastItem are not
    /// restored from the file.
    /// </summary>
    public class StringHistory : IEnumerable
    {
        public int MaxItems;
        [XmlElement("LastItem")]
        public string LastItem;
        [XmlArrayItem(typeof(string))]
        public List<string> History;

        /// <summary>
        /// XmlSerializer uses this constructor, so every deserialized history has a cap of 8.
        /// </summary>
        public StringHistory()
            : this(8)
        {
        }

        public StringHistory(int max_items)
        {
            MaxItems = max_items;
            History = new List<String>();
        }

        /// <summary>
        /// Deserialization calls this method. Appending keeps the saved order, and LastItem is then
        /// reset to History[0], the first saved entry, rather than to the string just added. A
        /// non-string argument becomes null and is ignored.
        /// </summary>
        public void Add( Object o )
        {
            AddString( o as string, true );
            if (History.Count > 0)
                LastItem = History[0];
        }

        /// <summary>
        /// LastItem is set before the duplicate check, so it names the string just passed in. An
        /// equal existing entry is moved to index 0 and the method returns, whatever addAtTheEnd
        /// says, so no string is stored twice.
        /// </summary>
        internal void AddString( string new_history_string,     bool addAtTheEnd )
        {

            if (new_history_string == null)
            {
                return;
            }
            LastItem = new_history_string;

            for (int i = 0; i < History.Count; ++i)
            {
                string history_string = History[i];
                if (history_string == new_history_string)
                {
                    History.RemoveAt(i);
                    History.Insert(0, history_string);
                    return;
                }
            }
            if( addAtTheEnd )
                History.Add(new_history_string);
            else
                History.Insert(0, new_history_string);

            // Entries are trimmed from index MaxItems onward. For example, with MaxItems 8, eight
            // entries and addAtTheEnd false, the new string goes to index 0, Count becomes 9, and
            // the oldest entry at index 8 is removed.
            if (History.Count > MaxItems)
            {
                while (History.Count > MaxItems)
                {
                    History.RemoveAt(MaxItems);
                }
            }
        }

        public int Count
        {
            get
            {
                return History.Count;
            }
        }
        /// <summary>
        /// An index at or past Count returns an empty string instead of throwing.
        /// </summary>
        public string this[int index]
        {
            get
            {
                if (index >= History.Count)
                    return "";
                return History[index];
            }

        }

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return History.GetEnumerator();
        }

        #endregion
    }

    public class SolutionDescription
    {
        public string Path = "";
    }

    public class FUPLA
    {
        public bool ShowBubbleTips = true;

        public bool ShowMidLabels;
        public bool LockSchema;
        public bool ShowAddresses;
        public bool ShowPrintPages;
        public bool ShowLinksValues = true;
        public bool ShowTextUnderBox = true;
    }

    public class VariablePrinting
    {
        public String[] DefaultVariablesColumnsSet;
    }
    /// <summary>
    /// Static printing state shared across the application. XmlSerializer ignores static fields, so
    /// these values are not saved with UserSettings.
    /// </summary>
    public class FUPLAGlobalPrintingSettings
    {
        public static Margins PrintingMargins;
        public static PaperSize PrintingPaperSize;
        static FUPLAGlobalPrintingSettings()
        {
            PrintingMargins = new Margins();
            // PaperSize dimensions are in hundredths of an inch, so this default page is 10 by 10
            // inches.
            PrintingPaperSize = new PaperSize("custom size", 1000, 1000);
        }
    }

    public class PriorityRefreshSettings
    {
        public int TimeToLive;
        public bool SWVariable;
        public bool HWVariable;
        public bool FBAutomatic;
        public bool FBParameter;
        public bool FBManual;
        public bool FBManualMode;
    }

    public class RemoteConnection
    {
        public PriorityRefreshSettings PriorityRefresh = new PriorityRefreshSettings();
    }

    public class PortMonitorSettings
    {
        public bool NewLineOnDataDirectionChange = true;
        public bool NewLineAfterTimeout;
        public int Timeout = 1;
        public bool ShowTimeOnEachLine;
        public int MaxLines;
        public string Encoding = "ASCII";
        public bool ShowRawData = true;
        public bool ShowFormattedData = true;
        public bool ShowComment = true;
        public string FontName = "Microsoft Sans Serif";
        public double FontSize = 9;
        public System.Drawing.FontStyle FontStyle;
        public bool SaveToFile;
        public string FileName;
    }
}
