/*
 * Holds the alarm notification setup: shared mail server, GSM modem, mail/SMS/sound defaults and
 * messaging user texts, plus one ReactionDefinition per alarm variable. Saving writes all of this
 * as a single XML document. Loading reads the root's child sections by element name into the
 * sub-objects the constructor created. The Items section is reconciled against a VariablesStorage,
 * matching saved variables by GUID and optionally by name, and alarm variables missing from the
 * file get default definitions. Any exception during stream loading yields an empty configuration
 * instead of propagating.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.DataAccess.Client;
using System.Runtime.InteropServices;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
  
    /// <summary>
    /// Represents configuration of the alarm notification 
    /// objects
    /// </summary>
    public class ReactionConfiguration
    {
        /// <summary>
        /// The loader reads a Variable's cId attribute by local name in this namespace, so the
        /// prefix used in the file does not matter; SaveToXML declares it on the root under the
        /// esgid prefix.
        /// </summary>
        public const string RALROVO_ID_NAMESPACE = "http://dev.jalmedor.net/xml/esgid";

        /// <summary>
        /// Common mail server settings
        /// </summary>
        private CommonMailParameters m_common_mail_server_settings;

        /// <summary>
        /// Common GSM modem parameters
        /// </summary>
        private CommonGsmModemParameters m_common_gsm_modem_settings;

        /// <summary>
        /// Common mail settings
        /// </summary>
        private MailSettings m_common_mail_settings;

        /// <summary>
        /// Common SMS settings
        /// </summary>
        private SMSSettings m_common_sms_settings;

        /// <summary>
        /// Common sound settings
        /// </summary>
        private SoundSettings m_common_sound_settings;

        /// <summary>
        /// User-defined texts for SMS and email messages
        /// </summary>
        private UserTexts mUserTexts;

        /// <summary>
        /// All items for alarms
        /// </summary>
        private ArrayList m_reaction_items;

        /// <summary>
        /// Gets common mail server settings
        /// </summary>
        public CommonMailParameters CommonMailServerSettings
        {
            get 
            {
                return m_common_mail_server_settings;
            }
        }

        /// <summary>
        /// Gets common GSM modem settings
        /// </summary>
        public CommonGsmModemParameters CommonGsmModemSettings
        {
            get
            {
                return m_common_gsm_modem_settings;
            }
        }

        /// <summary>
        /// Gets common mail settings
        /// </summary>
        public MailSettings CommonMailSettings
        {
            get
            {
                return m_common_mail_settings;
            }
        }

        /// <summary>
        /// Gets common SMS settings
        /// </summary>
        public SMSSettings CommonSMSSettings
        {
            get
            {
                return m_common_sms_settings;
            }
        }

        /// <summary>
        /// Gets common sound settings
        /// </summary>
        public SoundSettings CommonSoundSettings
        {
            get
            {
                return m_common_sound_settings;
            }
        }

        /// <summary>
        /// Gets user-defined messaging texts
        /// </summary>
        public UserTexts MessagingUserTexts
        {
            get
            {
                return mUserTexts;
            }
        }

        /// <summary>
        /// Gets alarm items
        /// </summary>
        public ArrayList Items
        {
            get
            {
                return m_reaction_items;
            }
        }

        /// <summary>
        /// Gets number of the reaction items inside
        /// </summary>
        public int Count
        {
            get
            {
                return m_reaction_items.Count;
            }
        } 
      
        /// <summary>
        /// Gets item of this reaction configuration
        /// </summary>
        public ReactionDefinition this[int index]
        {
            get
            {
                // An index at or past Count returns null instead of throwing, and the 'as' cast
                // also gives null if the stored object is not a ReactionDefinition.
                if( index < m_reaction_items.Count ) 
                    return m_reaction_items[ index ] as ReactionDefinition;
                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of ReactionConfiguration class
        /// </summary>
        public ReactionConfiguration()
        {
            // Every sub-object is created here, so the getters never return null and LoadFromXML
            // can load directly into them.
            m_common_mail_server_settings = new CommonMailParameters();
            m_common_gsm_modem_settings = new CommonGsmModemParameters();
            m_common_mail_settings = new MailSettings();
            m_common_sms_settings = new SMSSettings();
            m_common_sound_settings = new SoundSettings();
            mUserTexts = new UserTexts();            
            m_reaction_items = new ArrayList();
        }

        /// <summary>
        /// Adds required reaction item into list
        /// </summary>
        public void AddItem( ReactionDefinition item )
        {
            // No duplicate check is made; callers can use ContainsVariable first if a variable
            // must appear only once.
            m_reaction_items.Add( item );
        }

        /// <summary>
        /// Saves the alarm notifications to the XML file
        /// </summary>
        public void SaveToXML(Stream stream, ClientConfig optionalConnections)
        {
            // The writer takes the caller's stream, and Close at the end closes that stream too,
            // so it cannot be written to after this call.
            XmlTextWriter xtw = new XmlTextWriter( stream, System.Text.Encoding.UTF8 );
            xtw.Formatting = Formatting.Indented;

            xtw.WriteStartDocument();
            xtw.WriteStartElement( 
                "AlvoTixAlarmNotification", 
                "http://dev.jalmedor.net/xml/hmi/alarms1.0" );
            xtw.WriteAttributeString( "Version", "1.0" );
            // Declaring the prefix on the root lets any attribute written later in this namespace
            // reuse it instead of redeclaring it on each element.
            xtw.WriteAttributeString("xmlns", "esgid",
                "http://www.w3.org/2000/xmlns/", RALROVO_ID_NAMESPACE);

            //ak su tam dodane remote konektoe, tak sa zapisu
            if (optionalConnections != null)
            {
                // The loader's switch has cases only for MailSettings, GsmSmsSettings,
                // MessagingUserTexts, Common and Items, so this class skips any other element
                // written here when loading.
                optionalConnections.SaveToXML(xtw);
            }

            // Section order is not significant to the loader, which dispatches each root child by
            // its name.
            m_common_mail_server_settings.SaveToXML( xtw );
            m_common_gsm_modem_settings.SaveToXML( xtw );

            // messaging user texts
            mUserTexts.SaveToXML(xtw);

            // The loader reads the children of Common by LocalName, expecting Mail, SMS and Sound.
            xtw.WriteStartElement( "Common" );
                m_common_mail_settings.SaveToXML( xtw );
                m_common_sms_settings.SaveToXML( xtw );
                m_common_sound_settings.SaveToXML( xtw );
            xtw.WriteEndElement();

            xtw.WriteStartElement( "Items" );
            foreach( ReactionDefinition item in m_reaction_items )
            {
                // Items with ShouldSave false are left out; on the next load, if their variable is
                // still an alarm variable in the storage, a default definition is recreated for
                // it.
                if( !item.ShouldSave ) 
                    continue;
                item.SaveToXML( xtw );
            }
            xtw.WriteEndElement();
            xtw.WriteEndElement();
            xtw.WriteEndDocument();
            // Close flushes the indented output and closes the underlying stream.
            xtw.Close();
        }


        public void SaveToXML(String file_name)
        {
            // Passing null writes no connections section.
            SaveToXML(file_name, null);
        }

        /// <summary>
        /// Saves the alarm notifications to the XML file
        /// </summary>
        public void SaveToXML( String file_name, ClientConfig optionalConnections)
        {
            // FileMode.Create truncates an existing file, so a failure during writing can leave it
            // partly written.
            using( FileStream fs 
                = new FileStream( file_name, FileMode.Create ) )
            {
                SaveToXML( fs, optionalConnections );
            }
        }

        /// <summary>
        /// Loads the alarm notifications from the XML file
        /// </summary>
        public static ReactionConfiguration LoadFromXML( Stream stream, 
            VariablesStorage variables, bool tryNameMatch )
        {   
            // Any parse or load exception lands in the catch below and returns an empty
            // configuration, so a corrupt stream looks the same to the caller as one with no
            // alarms.
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched.
                xdoc.XmlResolver = null;
                xdoc.Load( stream );

                ReactionConfiguration rc = new ReactionConfiguration();

                // Unknown element names fall through the switch and are ignored; a repeated
                // section loads again into the same objects, and repeated Items append more
                // definitions.
                foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case ("MailSettings"):
                            rc.CommonMailServerSettings.LoadFromXML(node);
                            break;
                        case ("GsmSmsSettings"):
                            rc.CommonGsmModemSettings.LoadFromXML(node);
                            break;
                        case ("MessagingUserTexts"):
                            rc.MessagingUserTexts.LoadFromXML(node);
                            break;
                        case ("Common"):

                            foreach( XmlNode xon in node.ChildNodes )
                            {
                                switch( xon.LocalName )
                                {
                                    case "Mail":
                                        rc.CommonMailSettings.LoadFromXML( xon );
                                        break;
                                    case "SMS":
                                        rc.CommonSMSSettings.LoadFromXML( xon );
                                        break;
                                    case "Sound":
                                        rc.CommonSoundSettings.LoadFromXML( xon );
                                        break;
                                }
                            }

                            break;
                        case
                            ("Items"):

                            rc.LoadItemsFromXML( node, variables, tryNameMatch );
                            break;
                    }
                } // foreach( XmlNode node in xdoc.DocumentElement.ChildNodes )

                // With just_add_new true this only adds alarm variables not yet contained; it
                // matters mainly when there was no Items section or LoadItemsFromXML stopped early
                // in its own catch, since otherwise the leftover pass there already covered them.
                rc.FillFromVariables( variables, true );
                return rc;
            }
            catch
            {
                return new ReactionConfiguration();
            }
        }

        /// <summary>
        /// Loads ReactionConfiguration items from XML data
        /// </summary>
        private void LoadItemsFromXML( XmlNode items, VariablesStorage variables, bool tryNameMatch )
        {
            // This catch returns silently, keeping the definitions added before the failure. For
            // example, two variables with the same AccessGUID make Hashtable.Add throw before any
            // Item is read, and then only the caller's FillFromVariables fills the list.
            try
            {
                // Alarm variables keyed by AccessGUID; each entry is removed when a loaded Item
                // claims it, and the entries left at the end get default definitions.
                Hashtable allAlarmVariables = new Hashtable();

                if (variables != null)
                {
                    // prejst cez variables, nacitat len alarm type a alarm message typy
                    foreach (DictionaryEntry de in variables)
                    {
                        VariableItem vi = de.Value as VariableItem;
                        // pridat do hashtable alarm variables
                        if (vi.EngineVariable is AlarmStateVariable)
                        {
                            // pridana zavislost na GUID, nie! na name!
                            allAlarmVariables.Add(vi.AccessGUID, vi);
                        }
                    }
                }

                foreach (XmlNode xn in items.ChildNodes)
                {
                    // Reset for each Item element; it stays null for non-Item nodes and for Items
                    // whose variable cannot be resolved, so nothing is added for them.
                    ReactionDefinition ai = null;
                    string userDescription = String.Empty;

                    if (xn.Name == "Item")
                    {
                        userDescription = Auxiliary.StringFromXMLAttribute(
                            xn.Attributes["UserDescription"]);

                        // Mail, SMS and Sound are applied only once ai exists, so they must follow
                        // the Variable element inside the Item to be loaded.
                        foreach (XmlNode xon in xn.ChildNodes)
                        {
                            string variableConnectionId = string.Empty;
                            switch (xon.Name)
                            {
                                case "Variable":
                                    // A missing or malformed GUID makes XmlConvert throw; the
                                    // catch of this method then ends loading of all remaining
                                    // Items.
                                    Guid gu = XmlConvert.ToGuid(
                                        Auxiliary.StringFromXMLAttribute(
                                        xon.Attributes["GUID"]));
                                    string varName = Auxiliary.StringFromXMLAttribute(
                                        xon.Attributes["Name"]);

                                    // If cId is absent the variable belongs to the default
                                    // connection, the same value GetVariableConnectionId falls
                                    // back to.
                                    if (xon.Attributes["cId", RALROVO_ID_NAMESPACE] != null)
                                    {
                                        // variable is on designated cId vcs connection
                                        variableConnectionId = Auxiliary.StringFromXMLAttribute(
                                           xon.Attributes["cId", RALROVO_ID_NAMESPACE]);
                                    }
                                    else
                                    {
                                        // variable is on default vcs connection
                                        variableConnectionId = "DefaultConnection";
                                    }

                                    if (variables != null)
                                    {
                                        // Lookup by the saved GUID first; the name is only a
                                        // fallback.
                                        VariableItem vi = variables[gu];
                                        if (vi == null)
                                        {
                                            // GUID went missing

                                            // name match
                                            if (tryNameMatch)
                                            {
                                                // The saved name must equal prefix, dot and engine
                                                // name; for example prefix "Plant" and name "Alarm1"
                                                // match "Plant.Alarm1". The first hit wins, and
                                                // Hashtable order is unspecified.
                                                foreach (DictionaryEntry de in allAlarmVariables)
                                                {
                                                    VariableItem licVI = de.Value as VariableItem;
                                                    if (licVI != null && varName == licVI.VariableNamePrefix
                                                        + "." + licVI.EngineVariable.Name)
                                                    {
                                                        vi = licVI;
                                                        break;
                                                    }
                                                }
                                            }
                                        }


                                        if (vi == null)
                                        {
                                            // Skips to the next child of the Item with ai still
                                            // unset, so this Item's Mail, SMS and Sound are
                                            // ignored and the Item is dropped.
                                            continue;
                                        }

                                        // alarm nasiel svoju variable

                                        ai = new ReactionDefinition();
                                        ai.ConnectionID = variableConnectionId;
                                        // For a name match this is the matched variable, whose
                                        // AccessGUID may differ from the saved GUID.
                                        ai.Variable = vi;
                                    }
                                    else
                                    {
                                        // variables == null
                                        // nacitavaju sa ReactionConfiguration pri startupe
                                        // alvoTix

                                        // zalozena StateVariable len z GUID a Name

                                        ai = new ReactionDefinition();
                                        // ConnectionID is taken from the saved cId on both paths.
                                        ai.ConnectionID = variableConnectionId;
                                        // Without a storage, a long variable with value 0 is built
                                        // from only the saved name and GUID, so definitions can be
                                        // loaded before any variables exist.
                                        ai.Variable = new VariableItem(
                                            IVariable.CreateVariable(
                                            varName, "", gu, typeof(long), (object)0));

                                        // zalozenie VariableItem
                                        ai.Variable.VariableNamePrefix = "";
                                        // AccessGUID is set from the engine variable's GUID so
                                        // ContainsVariable and GetVariableConnectionId can find
                                        // this definition.
                                        ai.Variable.AccessGUID = ai.Variable.EngineVariable.GUID;
                                    }

                                    break;
                                case "Mail":
                                    if (ai != null)
                                        ai.MailSettings.LoadFromXML(xon);
                                    break;
                                case "SMS":
                                    if (ai != null)
                                        ai.SMSSettings.LoadFromXML(xon);
                                    break;
                                case "Sound":
                                    if (ai != null)
                                        ai.SoundSettings.LoadFromXML(xon);
                                    break;
                            }
                        }
                    }

                    if (ai != null)
                    {
                        ai.VariableDescription = userDescription;
                        m_reaction_items.Add(ai);
                        // Removing the claimed variable keeps the leftover pass below from adding
                        // a second definition for it; when variables is null the table is empty
                        // and this does nothing.
                        allAlarmVariables.Remove(ai.Variable.AccessGUID);
                    }
                } // foreach( XmlNode xn in items.ChildNodes )

                // Alarm variables no Item claimed get a default definition with no settings loaded
                // from the file.
                foreach (DictionaryEntry de in allAlarmVariables)
                {
                    VariableItem vi = de.Value as VariableItem;
                    if (vi != null)
                    {
                        // vytvorenie noveho ReactionDefinition
                        ReactionDefinition ai = new ReactionDefinition();
                        ai.Variable = vi;
                        m_reaction_items.Add(ai);
                    }
                }

            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Loads the alarm notifications from the XML file
        /// </summary>
        public static ReactionConfiguration LoadFromXML(String file_name, 
            VariablesStorage variables, bool tryNameMatch)
        {
            // FileMode.Open throws for a missing file here, outside the stream overload's try, so
            // that error reaches the caller while malformed content does not.
            using( FileStream fs = new FileStream( file_name, 
                       FileMode.Open, FileAccess.Read ) )
            {
                return LoadFromXML( fs, variables, tryNameMatch );
            }
        }

        /// <summary>
        /// Fills the content of the object from the data
        /// of variables
        /// </summary>
        public void FillFromVariables( VariablesStorage variables, bool just_add_new )
        {
            // A null storage adds nothing.
            if( variables != null )
            {
                foreach( DictionaryEntry de in variables )
                {
                    VariableItem vi = de.Value as VariableItem;
                    if( (null!=vi) 
                        && ( vi.EngineVariable is AlarmStateVariable ) ) 
                    {
                        // With just_add_new false a definition is added for every alarm variable,
                        // even those already present; with true only for GUIDs ContainsVariable
                        // finds under no connection.
                        if (!just_add_new || !this.ContainsVariable(vi.AccessGUID))
                        {
                            ReactionDefinition ai = new ReactionDefinition();
                            ai.Variable = vi;
                            m_reaction_items.Add(ai);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Checks if all variables exist. Kazda alarm reaction definition by mal 
        /// obsahovat alarm variable. Ak kazda nenajde svoju variable we return FALSE.
        /// Umoznuje odstranit nenajdene Alarm Reaction Definitions zo storage. 
        /// </summary>
        public bool CheckVariablesExist(VariablesStorage variables, bool force_remove)
        {
            bool ret_val = true;
            ArrayList items_to_remove = new ArrayList();

            foreach (ReactionDefinition ai in m_reaction_items)
            {
                // Definitions with no Variable are never counted as missing.
                if (null != ai.Variable && variables[ai.Variable.AccessGUID] == null)
                {
                    if (true == force_remove)
                    {
                        // Removal is deferred because removing from an ArrayList while enumerating
                        // it throws InvalidOperationException.
                        items_to_remove.Add(ai);
                    }
                    // Stays false even when the missing items are removed, so the result reports
                    // that something was missing.
                    ret_val = false;
                }
            }

            if (force_remove)
            {
                foreach (ReactionDefinition ai in items_to_remove)
                {
                    m_reaction_items.Remove(ai);
                }
            }

            return ret_val;
        }

  
        /// <summary>
        /// Checks if this reaction configuration contains 
        /// reaction variable for variable with the guid
        /// specified, regardless of its connection.
        /// </summary>
        public bool ContainsVariable(System.Guid guid)
        {
            // An empty connection id acts as a wildcard in the overload below.
            return ContainsVariable(string.Empty, guid);
        }

        /// <summary>
        /// Checks if this reaction configuration contains 
        /// reaction variable for variable with the guid
        /// specified. The variables are matched by variable vcs connection id string
        /// </summary>
        public bool ContainsVariable(string connectionId, System.Guid guid)
        {
            foreach( ReactionDefinition aa in m_reaction_items )
            {
                if( (null!=aa.Variable) 
                    && ( aa.Variable.AccessGUID == guid ) )
                {
                    // For example, ContainsVariable("A", g) is true only for a definition with
                    // GUID g and ConnectionID "A", while an empty id matches g on any connection.
                    if (connectionId == string.Empty || aa.ConnectionID == connectionId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Vrati connection ID asociovane s danou varialble
        /// </summary>
        public string GetVariableConnectionId(System.Guid guid)
        {
            foreach (ReactionDefinition aa in m_reaction_items)
            {
                if ((null != aa.Variable)
                    && (aa.Variable.AccessGUID == guid))
                {
                    // The first definition in list order wins when several share the GUID on
                    // different connections.
                    return aa.ConnectionID;
                }
            }

            // The same default the loader assigns when a Variable has no cId attribute.
            return "DefaultConnection";
        }
    }

}
