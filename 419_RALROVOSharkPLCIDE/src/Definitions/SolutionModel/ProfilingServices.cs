/*
 * Reads modem profiles from XML files with the .modem extension and offers them through a shared
 * manager. Each ModemProfile opens its file for reading and takes its name from the name attribute
 * of a top-level modem element, falling back to the file name. It adds one AlarmChannelGsmCommand
 * for each command element found under a commands child. ModemProfileManager builds the profiles
 * for all .modem files in the profiles folder on the first read of Profiles and reuses that array
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;
using PathNames = RALROVO.SharkPLC.IDE.Definitions.PathNames;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Describes a modem profile of the communication channel
    /// </summary>
    public class ModemProfile
    {
        private XmlDocument m_XmlDoc;

        /// <summary>
        /// Gets information about the profile file
        /// </summary>
        public FileInfo File { get; private set; }

        /// <summary>
        /// Gets or sets the profile name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the collection of AT-commands defined for the profile
        /// </summary>
        public IEnumerable<AlarmChannelGsmCommand> Commands { get { return m_Commands; } }

        /// <summary>
        /// Returns defaultValue whenever the lookup throws, for example when the element has no
        /// attribute of that name, so a missing attribute gives the default instead of an error.
        /// </summary>
        private string GetAttributeValueSafe(XmlNode node, string attribute, string defaultValue)
        {
            try
            {
                return node.Attributes[attribute].Value;
            }
            catch { }
            return defaultValue;
        }

        private void LoadAtCommandsDefinition(XmlNode parent)
        {
            if (parent == null)
                return;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == "command")
                {
                    AlarmChannelGsmCommand cmd = new AlarmChannelGsmCommand();
                    // The type defaults to "Initialization". A type name that is not an enum
                    // member makes Enum.Parse throw; the exception reaches the constructor's catch
                    // and ends loading, keeping only the commands already added.
                    cmd.Type = (RALROVO.SharkPLC.ExecutableImage.AlarmGsmChannelCommandType)Enum.Parse(typeof(RALROVO.SharkPLC.ExecutableImage.AlarmGsmChannelCommandType), GetAttributeValueSafe(node, "type", "Initialization"));
                    // The order defaults to "0"; text that is not an integer throws in the same
                    // way as an unknown type name.
                    cmd.Order = System.Xml.XmlConvert.ToInt32(GetAttributeValueSafe(node, "order", "0"));
                    cmd.Command = GetAttributeValueSafe(node, "command", "");
                    cmd.ExpectedResponse = GetAttributeValueSafe(node, "expectedResponse", "");
                    m_Commands.Add(cmd);
                }
            }
        }

        internal ModemProfile(FileInfo modemProfileFile)
        {
            this.File = modemProfileFile;
            this.Name = modemProfileFile.Name;

            modemProfileFile.PerformActionSafe(fs =>
            {
                if (null != fs)
                {
                    m_XmlDoc = new XmlDocument();
                    // With no resolver set, Load fetches no external DTDs or entities that the
                    // file refers to.
                    m_XmlDoc.XmlResolver = null;
                    m_XmlDoc.Load(fs);
                }
            }
            , FileMode.Open, FileAccess.Read, null, null);

            if (m_XmlDoc != null)
            {
                try
                {
                    // Only direct children of the document are checked, so the modem element must
                    // be the root.
                    foreach (XmlNode node in m_XmlDoc.ChildNodes)
                    {
                        if (node.NodeType == XmlNodeType.Element && node.Name == "modem")
                        {
                            try
                            {
                                this.Name = node.Attributes["name"].Value;
                            }
                            catch { }

                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                if (childNode.NodeType == XmlNodeType.Element && childNode.Name == "commands")
                                {
                                    LoadAtCommandsDefinition(childNode);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary/>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// This initializer runs before the constructor body, so the list already exists when
        /// loading adds commands to it.
        /// </summary>
        private List<AlarmChannelGsmCommand> m_Commands = new List<AlarmChannelGsmCommand>();
    }

    /// <summary>
    /// Manage the SharkPLC communication channels profiles
    /// </summary>
    [Export()]
    public class ModemProfileManager
    {
        /// <summary>
        /// The array is filled once, when the type is first used, from every ModemProfileManager
        /// export in the global container; Current returns the first entry.
        /// </summary>
        static ModemProfileManager[] m_DefinedManagers = GlobalContext.Container.GetExportedValues<ModemProfileManager>().ToArray();

        /// <summary>
        /// Gets currectly existed ModemProfileManager instance
        /// </summary>
        public static ModemProfileManager Current
        {
            get { return m_DefinedManagers[0]; }
        }

        /// <summary>
        /// The constructor is protected, so other code cannot create instances with new.
        /// </summary>
        protected ModemProfileManager() { }

        /// <summary>
        /// Gets a collection of profiles
        /// </summary>
        public IEnumerable<ModemProfile> Profiles
        {
            get { return m_Profiles.Value; }
        }

        /// <summary>
        /// The true argument makes creation thread-safe and ensures it runs only once. ToArray
        /// parses every file at that moment, so later reads reuse the same profiles and files added
        /// afterwards are not seen.
        /// </summary>
        private Lazy<IEnumerable<ModemProfile>> m_Profiles = new Lazy<IEnumerable<ModemProfile>>(() =>
                        PathNames.ModemProfilesPath.Exists
                      ? PathNames.ModemProfilesPath.EnumerateFiles("*.modem").Select(file => new ModemProfile(file)).ToArray()
                      : new ModemProfile[0]
                      , true);

    }
}
