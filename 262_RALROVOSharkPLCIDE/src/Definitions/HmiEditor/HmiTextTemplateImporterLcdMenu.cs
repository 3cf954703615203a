/*
 * Reads an LCD menu XML export and rebuilds it as a tree of HMI text gadgets under a template's
 * root menu entry. Each public import method checks the template type and builds per-connection
 * data: declared variables, a program image and a target device. It stores that data and the
 * template in instance fields, then walks the menu's displayItem elements recursively. Each item's
 * mType picks a parser, which creates the gadget, resolves its variable link through that data,
 * the image or the global VariableManager, and copies texts, formats, limits and state mappings as
 * direct values. The parsers read the shared fields, so they run only inside an import and under
 * the lock.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Refactor;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    using RALROVO.SharkPLC.Compiler.Utilities;
    using static RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers;

    /// <summary>
    /// Keeps the working state of one import in instance fields, so an instance can be reused for
    /// several imports, and calls on the same instance run one after the other.
    /// </summary>
    public class HmiTextTemplateImporterLcdMenu
    {
        /// <summary>
        /// Holds one connection from the file's alvoTixVariables section: its declared variables
        /// keyed by sId, and the program image used to resolve variable names. The image is given
        /// either as a ready Image or as a file path that is loaded when first read.
        /// </summary>
        private class ConnectionInfo
        {
            private string          m_ConnectionName;
            private string          m_ImageFilePath;
            private Image           m_Image;
            /// <summary>
            /// Maps an sId attribute value to its v element; GetVariableModelReferenceFromXElement
            /// reads the sharkVariableName attribute from these entries.
            /// </summary>
            private Dictionary<string, XElement> m_KnownVariables;
            
            public ConnectionInfo(string connectionName, XElement variablesElement)
            {
                m_ConnectionName = connectionName;
                m_KnownVariables = new Dictionary<string, XElement>();

                // A connection without a variables child passes null here, which leaves the
                // dictionary empty, so every lookup then falls back to attributes on the display
                // item itself.
                if (variablesElement != null)
                {
                    foreach (XElement variable in variablesElement.Elements())
                    {
                        // Children are matched on local name only, in any case and any namespace.
                        // A later v element with the same sId overwrites an earlier one.
                        if (variable.Name.LocalName.Equals("v", StringComparison.InvariantCultureIgnoreCase))
                        {
                            XAttribute sIdAttr = variable.Attribute(RalrovoId + "sId");
                            if (sIdAttr != null)
                            {
                                m_KnownVariables[sIdAttr.Value] = variable;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Each SetImage overload clears the other source, so at most one of the path and the
            /// ready image is set at a time.
            /// </summary>
            public void SetImage(string imagePath)
            {
                m_ImageFilePath = imagePath;
                m_Image         = null;
            }

            public void SetImage(Image image)
            {
                m_ImageFilePath = null;
                m_Image         = image;
            }

            /// <summary>
            /// Returns the ready image when one was set, otherwise loads one through
            /// ExternalImageCache from the path, and returns null when neither is set. A loaded
            /// image is not stored in m_Image, so every read goes back through the cache.
            /// </summary>
            public Image Image
            {
                get
                {
                    Image image = m_Image;
                    if (image == null)
                    {
                        string imageFilePath = m_ImageFilePath;
                        if (imageFilePath != null)
                        {
                            try
                            {
                                image = ExternalImageCache.GetLoadImage(imageFilePath).VmImageSection.ParsedImage;
                            }
                            catch
                            {
                                // After a failed load the path is dropped, so later reads return
                                // null at once without trying the file again, and the exception
                                // does not leave the getter.
                                m_ImageFilePath = null;
                            }
                        }
                    }
                    return image;
                }
            }

            public Dictionary<string, XElement> KnownVariables => m_KnownVariables;
        }



        /// <summary>
        /// RalrovoId qualifies the cId and sId attributes, RalrovoHmi qualifies mType,
        /// sharkVariableName and sharkVarId, and Xmlns qualifies every element name read in this
        /// class. The value and text attributes of a mapping are read without a namespace.
        /// </summary>
        private static readonly XNamespace RalrovoId  = "http://dev.jalmedor.net/xml/esgid";
        private static readonly XNamespace RalrovoHmi = "http://dev.jalmedor.net/xml/esghmi";
        private static readonly XNamespace Xmlns  = "http://dev.jalmedor.net/xml/esglcd";

        /// <summary>
        /// Connection id to the device ItemReference that PlcVariableLink and DeviceLink wrap. It
        /// is filled at the start of each import and set to null at its end.
        /// </summary>
        private Dictionary<string, ItemReference> m_Connections;
        /// <summary>
        /// Connection data of the file being imported. It is replaced by each import but not
        /// cleared afterwards.
        /// </summary>
        private Dictionary<string, ConnectionInfo> m_ConnectionInfos;
        /// <summary>
        /// Template being filled. The parsers read its TemplateType to choose between
        /// per-connection LCD menu handling and single-PLC handling.
        /// </summary>
        private HmiTextTemplate m_CurrentTemplate;

        /// <summary>
        /// Guards the three fields above, which the parsers read while an import runs.
        /// </summary>
        private object locker = new object();

        public HmiTextTemplateImporterLcdMenu()
        {
        }

        /// <summary>
        /// Returns the cId of each connection; a missing file gives an empty list, while an
        /// unreadable one lets the XDocument.Load exception reach the caller.
        /// </summary>
        public static List<string> GetConnections(string path)
        {
            if (File.Exists(path))
            {
                return GetConnections(XDocument.Load(path));
            }
            return Enumerable.Empty<string>().ToList();
        }

        /// <summary>
        /// Turns either decimal character into the current culture's separator before parsing, so
        /// both 12.5 and 12,5 give 12.5 under a comma culture or a dot culture. Under any other
        /// separator the input is left as is. A value holding both characters, such as 1,234.5,
        /// ends up with two separators and does not parse.
        /// </summary>
        public static bool TryParseDouble(string input, out double res)
        {
            string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (numberDecimalSeparator == ".")

            {
                input = input.Replace(",", ".");
            }
            else if (numberDecimalSeparator == ",")
            {
                input = input.Replace(".", ",");
            }

            // double.TryParse without a format provider uses the current culture, which is why the
            // separator was matched to it above.
            return double.TryParse(input, out res);
        }

        /// <summary>
        /// Walks lcd-splc-menu, then alvoTixVariables, then each connection element. A missing
        /// level gives an empty list, connections without cId are skipped, and repeated ids appear
        /// once per occurrence, in document order.
        /// </summary>
        public static List<string> GetConnections(XDocument doc)
        {
            var res = new List<string>();

            var eLcdSplcMenu = doc.Element(Xmlns + "lcd-splc-menu");
            if (eLcdSplcMenu != null)
            {
                var eAlvoTixVariables = eLcdSplcMenu.Element(Xmlns + "alvoTixVariables");
                if (eAlvoTixVariables != null)
                {
                    var connections = eAlvoTixVariables.Elements(Xmlns + "connection");
                    if (connections.Any())
                    {
                        foreach (var connection in connections)
                        {
                            var cIdAttr = connection.Attribute(RalrovoId + "cId");
                            if (cIdAttr != null)
                            {
                                res.Add(cIdAttr.Value);
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Same walk as GetConnections, but it builds a ConnectionInfo for each cId. For a repeated
        /// id the last connection wins, and its variables child may be null.
        /// </summary>
        private static Dictionary<string, ConnectionInfo> GetConnectionInformations(XDocument doc)
        {
            var res = new Dictionary<string,ConnectionInfo>();

            var eLcdSplcMenu = doc.Element(Xmlns + "lcd-splc-menu");
            if (eLcdSplcMenu != null)
            {
                var eAlvoTixVariables = eLcdSplcMenu.Element(Xmlns + "alvoTixVariables");
                if (eAlvoTixVariables != null)
                {
                    var connections = eAlvoTixVariables.Elements(Xmlns + "connection");
                    if (connections.Any())
                    {
                        foreach (var connection in connections)
                        {
                            var cIdAttr = connection.Attribute(RalrovoId + "cId");
                            if (cIdAttr != null)
                            {
                                res[cIdAttr.Value] = new ConnectionInfo(cIdAttr.Value, connection.Element(Xmlns + "variables"));
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Imports a menu for an LcdMenuGenerator template, where connections maps each cId to its
        /// device and image. The import does nothing unless the file exists, the template is
        /// non-null and the document root is lcd-splc-menu.
        /// </summary>
        public void ImportTerminalTemplate(string path, HmiTextTemplate template, Dictionary<string, Tuple<ItemReference, Image>> connections)
        {
            try
            {
                lock (locker)
                {
                    if (File.Exists(path))
                    {
                        if (template != null)
                        {
                            m_CurrentTemplate = template;

                            var doc = XDocument.Load(path);

                            var eLcdSplcMenu = doc.Element(Xmlns + "lcd-splc-menu");
                            if (eLcdSplcMenu != null)
                            {
                                if (template.TemplateType == HmiTemplateType.LcdMenuGenerator)
                                {
                                    // The connections map is required only once the template type
                                    // is confirmed.
                                    if (connections == null) { throw new ArgumentNullException("connections"); }

                                    Dictionary<string, ConnectionInfo> conInfos = GetConnectionInformations(doc);
                                    // Every connection declared in the file needs an entry in the
                                    // caller's map, while extra entries are allowed. The check
                                    // runs before the connection fields are replaced.
                                    if (conInfos.Any(connection => !connections.ContainsKey(connection.Key)))
                                    {
                                        throw new KeyNotFoundException("connections");
                                    }

                                    m_ConnectionInfos = conInfos;
                                    // Only the device reference is kept here; the link and
                                    // date-time parsers read it by connection id.
                                    m_Connections = connections.ToDictionary(c => c.Key, c => c.Value.Item1);

                                    // The images are assigned after the check above; entries
                                    // without a matching ConnectionInfo are skipped.
                                    foreach (var keyValuePair in connections)
                                    {
                                        ConnectionInfo conInfo;
                                        if (m_ConnectionInfos.TryGetValue(keyValuePair.Key, out conInfo))
                                        {
                                            conInfo.SetImage(keyValuePair.Value.Item2);
                                        }
                                    }
                                }
                                else { throw new ArgumentException($"Invalid template type {Enum.GetName(typeof(HmiTemplateType), template.TemplateType)}"); }

                                // Top-level displayItem elements go straight under the template's
                                // root entry, and nested ones are reached through subItems in
                                // ParseDisplayItemRecursively.
                                var eMenu = eLcdSplcMenu.Element(Xmlns + "menu");
                                foreach (var elem in eMenu.Elements(Xmlns + "displayItem"))
                                {
                                    ParseDisplayItemRecursively(elem, template.RootMenuEntry);
                                }
                            }
                        }
                    }

                    // The template and the device map are cleared so that they do not outlive the
                    // call, while m_ConnectionInfos keeps the data of the last file.
                    m_CurrentTemplate = null;
                    m_Connections = null;
                }
            }
            catch
            {
            }

            return;
        }

        /// <summary>
        /// Imports a menu for a Plc template. The file is treated as describing one PLC: its first
        /// connection is bound to template.AssociatedPlc and given the image, and variable links
        /// are built later without a device wrapper.
        /// </summary>
        public void ImportPlcTemplate(string path, HmiTextTemplate template, Image image)
        {
            try
            {
                lock (locker)
                {
                    if (File.Exists(path))
                    {
                        if (template != null)
                        {
                            m_CurrentTemplate = template;

                            var doc = XDocument.Load(path);

                            var eLcdSplcMenu = doc.Element(Xmlns + "lcd-splc-menu");
                            if (eLcdSplcMenu != null)
                            {
                                if (template.TemplateType == HmiTemplateType.Plc)
                                {
                                    m_ConnectionInfos = GetConnectionInformations(doc);
                                    m_Connections     = new Dictionary<string,ItemReference>();
                                    // The file must declare at least one connection with a cId.
                                    // Both lines take the first entry the dictionary enumerates,
                                    // and any other connection gets no device and no image.
                                    m_Connections[m_ConnectionInfos.FirstOrDefault().Key] = template.AssociatedPlc;
                                    m_ConnectionInfos.First().Value.SetImage(image);
                                }
                                else { throw new ArgumentException($"Invalid template type {Enum.GetName(typeof(HmiTemplateType), template.TemplateType)}"); }

                                var eMenu = eLcdSplcMenu.Element(Xmlns + "menu");
                                foreach (var elem in eMenu.Elements(Xmlns + "displayItem"))
                                {
                                    ParseDisplayItemRecursively(elem, template.RootMenuEntry);
                                }
                            }
                        }
                    }

                    m_CurrentTemplate = null;
                    m_Connections = null;
                }
            }
            catch
            {
            }

            return;
        }

        /// <summary>
        /// Builds one menu entry for a displayItem and then recurses into its subItems, depth first
        /// and in document order. A null element or a null parent produces nothing.
        /// </summary>
        private void ParseDisplayItemRecursively(XElement element, HmiTextMenuEntry parentEntry)
        {
            if (element == null || parentEntry == null)
            {
                return;
            }

            IHmiTextGadget lcdItem = null;

            // Without an mType attribute the item and all of its subItems are skipped.
            var mTypeAttr = element.Attribute(RalrovoHmi + "mType");
            if (mTypeAttr == null)
            {
                Console.WriteLine("unable to retrieve displayType for:");
                return;
            }

            var mType = mTypeAttr.Value;

            // The comparison is case-sensitive. An unknown type skips the item and its whole
            // subtree; doubleTPG builds the RealTPG gadget.
            switch (mType)
            {
                case "staticText":
                    lcdItem = ParseStaticTextGadget(element);
                    break;
                case "login":
                    lcdItem = ParseLoginGadget(element);
                    break;
                case "dateTime":
                    lcdItem = ParseSystemDateTimeGadget(element);
                    break;
                case "alarmStatus":
                    lcdItem = ParseAlarmStatusGadget(element);
                    break;
                case "alarmPoint":
                    lcdItem = ParseAlarmPointGadget(element);
                    break;
                case "digitalSetter":
                    lcdItem = ParseDigitalSetterGadget(element);
                    break;
                case "digitalIndicator":
                    lcdItem = ParseDigitalIndicatoGadget(element);
                    break;
                case "analogSetter":
                    lcdItem = ParseAnalogSetterGadget(element);
                    break;
                case "analogIndicator":
                    lcdItem = ParseAnalogIndicatorGadget(element);
                    break;
                case "boolTPG":
                    lcdItem = ParseBoolTpgGadget(element);
                    break;
                case "doubleTPG":
                    lcdItem = ParseRealTpgGadget(element);
                    break;
                case "intTPG":
                    lcdItem = ParseIntTpgGadget(element);
                    break;
                default:
                    Console.WriteLine("Unknown displayType: {0}", mType);
                    return;
            }

            // A parser that yields no gadget also drops the item's subtree.
            if (lcdItem == null)
            {
                return;
            }

            var menu = new HmiTextMenuEntry(parentEntry, lcdItem);
            var eSubItems = element.Element(Xmlns + "subItems");
            if (eSubItems != null)
            {
                var subItemList = eSubItems.Elements(Xmlns + "displayItem");
                if (subItemList.Any())
                {
                    HmiTextMenuEntry targetParent = null;

                    // Children go under the new entry only when its gadget accepts them. Otherwise
                    // a static text copy of the gadget becomes a second entry under the same
                    // parent, and the children go under that copy. For example, three subItems of
                    // a gadget that cannot hold children end up beneath a static text sibling that
                    // was initialised from it.
                    if (lcdItem.CanAddChildren)
                    {
                        targetParent = menu;
                    }
                    else
                    {
                        var staticTextGadget = Activator.CreateInstance(HmiTextGadgetDefinitions.StaticTextGadget.Type) as IHmiTextGadget;
                        HmiTextGadgetManager.Current.InitHmiTextGadgetFromOtherGadget(staticTextGadget, lcdItem, true);
                        targetParent = new HmiTextMenuEntry(parentEntry, staticTextGadget);
                    }

                    foreach (var elem in subItemList)
                    {
                        ParseDisplayItemRecursively(elem, targetParent);
                    }
                }
            }


        }

        /// <summary>
        /// Shortcut for the overload below when the caller does not need to know whether the text
        /// was found.
        /// </summary>
        private string ParseTextFromElement(XElement element, XName textElementName, XName attributeName = null)
        {
            bool targetFound;
            return ParseTextFromElement(element, textElementName, out targetFound, attributeName);
        }

        /// <summary>
        /// Returns the named attribute of the child element when attributeName is given, otherwise
        /// the child's text, and returns null when either is missing. Only a direct child is
        /// searched. targetFound is true even for an empty value, which lets callers tell empty
        /// from absent. Doubled percent signs are collapsed, so "50 %%" becomes "50 %".
        /// </summary>
        private string ParseTextFromElement(XElement element, XName textElementName, out bool targetFound, XName attributeName = null)
        {
            targetFound    = false;
            string retText = null;

            var textElement = element.Element(textElementName);
            if (textElement != null)
            {
                if (attributeName != null)
                {
                    var attr = textElement.Attribute(attributeName);
                    if (attr != null)
                    {
                        retText = attr.Value;
                        targetFound = true;
                    }
                }
                else
                {
                    retText = textElement.Value;
                    targetFound = true;
                }
            }

            if (retText != null)
            {
                retText = retText.Replace("%%", "%");
            }

            return retText;
        }

        /// <summary>
        /// Splits a label such as "Temp ##.# C" into a display name, a '#' pattern and a unit. It
        /// returns true only when the text element has a source attribute; the plain-text path
        /// fills the outputs but returns false. All three outputs start as empty strings and are
        /// never null on return.
        /// </summary>
        private bool GetDisplayNameFormattingStringAndUnit(XElement element, XName textElementName, out string displayName, out string formattingString, out string unit)
        {
            displayName       = string.Empty;
            formattingString  = string.Empty;
            unit              = string.Empty;


            bool    sourceFound;
            string  sourceText = ParseTextFromElement(element, textElementName, out sourceFound, "source");
            if (sourceText != null)
            {
                // The first match wins: for "Temp ##.# C" the lazy #+? grows until a dot can
                // follow, so the match is "##.#", the name is "Temp" and the unit is "C".
                var match = Regex.Match(sourceText, @"#+?[.]#+");
                if (match.Success)
                {
                    //doubleTPG
                    displayName      = sourceText.Substring(0, match.Index).TrimEnd();
                    formattingString = match.Value;
                    unit             = sourceText.Substring(match.Index + match.Length).TrimStart();
                }
                else
                {
                    // With no dot, a run of '#' is taken: "Count ### pcs" gives the pattern "###",
                    // the name "Count" and the unit "pcs".
                    match = Regex.Match(sourceText, @"#+#?");
                    if (match.Success)
                    {
                        //intTPG
                        displayName      = sourceText.Substring(0, match.Index).TrimEnd();
                        formattingString = match.Value;
                        unit             = sourceText.Substring(match.Index + match.Length).TrimStart();
                    }
                    else
                    {
                        // A source without any '#' becomes the whole display name with the default
                        // format and an empty unit. An empty source attribute also ends here and
                        // returns true with an empty name.
                        displayName = sourceText;
                        formattingString = HmiTextGadgetProperties.FormattingString.DefaultValue;
                    }
                }

                return true;
            }

            // The plain text of the element is read only when no source attribute exists.
            if (!sourceFound)
            {
                bool    targetFound;
                string  textValue = ParseTextFromElement(element, textElementName, out targetFound, null);

                if (textValue != null)
                {
                    // A string placeholder such as "Motor %8s" keeps only the text before it,
                    // "Motor", as the name; the format and the unit stay empty.
                    Match match = Regex.Match(textValue, @"%[1-9]s");
                    if (match.Success)
                    {
                        //staticText
                        displayName = textValue.Substring(0, match.Index).TrimEnd();
                    }
                    else
                    {
                        // The dot in this pattern is not escaped, so it matches any single
                        // character. For "Speed %6.1f rpm" the name is "Speed", the match is
                        // "%6.1f" and the unit is "rpm".
                        match = Regex.Match(textValue, @"%[1-9].[0-9]f");
                        if (match.Success)
                        {
                            //analog_setter_indicator
                            displayName      = textValue.Substring(0, match.Index).TrimEnd();
                            formattingString = match.Value;

                            var formatStrSplit = formattingString.SplitByDot();
                            try
                            {
                                if (formatStrSplit.Length == 1)
                                {
                                    // Only one digit is read after the percent sign, so "%6..."
                                    // gives "######".
                                    formattingString = new string('#', Convert.ToInt32(formattingString[1].ToString()));
                                }
                                else
                                {
                                    // When the split yields parts such as "%6" and "1f", the width
                                    // is 6 and the decimals 1, which gives "####.#": four '#' (6 -
                                    // 1 - 1) before the dot and one after.
                                    int prefix = Convert.ToInt32(formatStrSplit[0][1].ToString());
                                    int suffix = Convert.ToInt32(formatStrSplit[1][0].ToString());
                                    formattingString = string.Format("{0}.{1}", new string('#', prefix - suffix - 1), new string('#', suffix));
                                }
                            }
                            catch
                            {
                                // Any failure falls back to the default format; for "%1.2f" the
                                // count 1 - 2 - 1 is negative, so new string throws and the
                                // default is used.
                                formattingString = HmiTextGadgetProperties.FormattingString.DefaultValue;
                            }

                            unit             = textValue.Substring(match.Index + match.Length).TrimStart();
                        }
                        else
                        {            
                            //digitalSetter,digitalIndicator
                            displayName = textValue;
                        }
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Same link lookup as below, with the model reference, the program reference and the
        /// connection id left unused.
        /// </summary>
        private HmiLinkBase GetVariableLinkFromXElement(XElement element)
        {
            VariableModelReference vmReference;
            LibraryElementReference programRefer;
            string cId;

            return GetVariableLinkAndModelReferFromXElement(element, out vmReference, out programRefer, out cId);
        }

        /// <summary>
        /// Resolves the element's variable and builds its link, returning the resolved references
        /// as well so the alarm parser can compare and merge them.
        /// </summary>
        private HmiLinkBase GetVariableLinkAndModelReferFromXElement(XElement element, out VariableModelReference modelRef, out LibraryElementReference programRef, out string cId)
        {
            modelRef = GetVariableModelReferenceFromXElement(element, out programRef, out cId);

            return GetVariableLinkFromVariableModel(modelRef, programRef, cId);
        }

        /// <summary>
        /// A null model gives no link. The program reference, when present, is carried in the base
        /// link. In LcdMenuGenerator mode the link is wrapped in a PlcVariableLink for the
        /// connection's device, and a cId that is not in m_Connections, such as the empty default,
        /// gives null, so the gadget gets no link. For a Plc template the base link is returned as
        /// is.
        /// </summary>
        private HmiLinkBase GetVariableLinkFromVariableModel(VariableModelReference modelRef, LibraryElementReference programRef, string cId)
        {
            if (modelRef == null)
            {
                return null;
            }

            VariableModelLink baseLink;
            if (programRef != null)
            {
                baseLink = new VariableModelLink(modelRef, programRef);
            }
            else
            {
                baseLink = new VariableModelLink(modelRef);
            }

            if (m_CurrentTemplate.TemplateType == HmiTemplateType.LcdMenuGenerator)
            {
                ItemReference itemRef = null;
                if (m_Connections.TryGetValue(cId, out itemRef))
                {
                    return new PlcVariableLink(itemRef, baseLink);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return baseLink;
            }
        }


        /// <summary>
        /// Climbs the parent sections until it reaches a NamespaceSection with no parent and
        /// returns that section's name. A nested namespace keeps climbing, and a chain without a
        /// top-level namespace yields an empty string.
        /// </summary>
        private string GetModuleName(ProgramPartSection section)
        {
            if (section == null)         { return string.Empty; }
            if (section is NamespaceSection && section.ParentSection == null) {  return section.Name; }

            return GetModuleName(section.ParentSection);
        }

        /// <summary>
        /// Searches for the longest prefix of sId that names a known variable. Candidates are built
        /// from the full token list down to one token, and only prefixes that end in a non-operator
        /// token are used.
        /// </summary>
        private IIdentifier ResolveSharkVar(Image img, string sId)
        {
            List<Token> tokens = IdentifierHelpers.Tokenize(sId.GetEscaped(), false);

            List<IIdentifier> options = new List<IIdentifier>();
            for (int endIndex = tokens.Count - 1; endIndex >= 0; --endIndex)
            {
                if (tokens[endIndex].Type != TokenType.Operator)
                {
                    string option = string.Empty;
                    for (int index = 0; index <= endIndex; ++index)
                    {
                        if (tokens[index].Type == TokenType.Operator)
                        {
                            // Each operator token is wrapped in '$', and so is the whole
                            // candidate, so for tokens A, ".", B the candidates are "$A$.$B$" and
                            // then "$A$".
                            option += "$";
                        }

                        option += tokens[index].Text;

                        if (tokens[index].Type == TokenType.Operator)
                        {
                            option += "$";
                        }
                    }

                    options.Add(IdentifierHelpers.Parse("$" + option + "$"));
                }
            }

            // The first candidate found wins, which prefers the longest prefix. Without an image
            // the global VariableManager is searched, and no match gives null.
            foreach (IIdentifier option in options)
            {
                if (img == null)
                {
                    if (VariableManager.Current.Get(option) != null)
                    {
                        return option;
                    }
                }
                else
                {
                    if (img.Variables.Any(v => v.GetFullNameIdentifier().Equals(option)))
                    {
                        return option;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the part of sId after the variable identifier's text: with sId "Motor.Speed" and
        /// the identifier "Motor" the result is ".Speed", the part after the dot being escaped. A
        /// remainder that does not start with a dot, including an empty one, is returned unchanged.
        /// </summary>
        private string GetFieldPath(string sId, IIdentifier sharkVarIdent)
        {
            string fieldPath = sId.Substring(sharkVarIdent.Value.Length);
            if (fieldPath.Length > 0 && fieldPath[0] == '.')
            {
                fieldPath = "." + fieldPath.Substring(1).GetEscaped();
            }

            return fieldPath;
        }

        /// <summary>
        /// Turns a display item's attributes into a variable reference in this order: connection,
        /// variable identifier, field path, then module and program from the image, from
        /// VariableManager, or neither. It returns null when sId, the connection or the identifier
        /// cannot be found.
        /// </summary>
        private VariableModelReference GetVariableModelReferenceFromXElement(XElement element, out LibraryElementReference programRefer, out string cId)
        {
            programRefer  = null;
            // Without a cId attribute the id stays empty, which in LcdMenuGenerator mode matches
            // only a connection declared with an empty cId.
            cId           = string.Empty;

            var cIdAttr = element.Attribute(RalrovoId + "cId");
            if (cIdAttr != null)
            {
                cId = cIdAttr.Value;
            }


            var sIdAttr   = element.Attribute(RalrovoId + "sId");
            if (sIdAttr == null)
            {
                return null;
            }

            var sId = sIdAttr.Value;


            ConnectionInfo connectionInfo;
            // An LCD menu item uses its own connection, while a Plc template uses the first
            // ConnectionInfo whatever the item's cId is.
            if (m_CurrentTemplate.TemplateType == HmiTemplateType.LcdMenuGenerator)
            {
                if (!m_ConnectionInfos.TryGetValue(cId, out connectionInfo))
                {
                    return null;
                }
            }
            else
            {
                connectionInfo = m_ConnectionInfos.Values.FirstOrDefault();
            }


            if (connectionInfo == null)
            {
                return null;
            }

            var variableLookup  = connectionInfo.KnownVariables;


            IIdentifier sharkVarIdent = null;
            XElement lcdVar;
            // A variable declared under the connection takes precedence. If such an entry lacks
            // sharkVariableName, the result is null and the item's sharkVarId is not consulted.
            if (variableLookup.TryGetValue(sId, out lcdVar))
            {
                var sharkVarNameAttr = lcdVar.Attribute(RalrovoHmi + "sharkVariableName");
                if (sharkVarNameAttr == null)
                {
                    return null;
                }

                sharkVarIdent = IdentifierHelpers.Parse(sharkVarNameAttr.Value.GetEscaped());
            }
            else
            {
                var sharkVarIdAttr = element.Attribute(RalrovoHmi + "sharkVarId");
                if (sharkVarIdAttr == null)
                {
                    return null;
                }

                // An empty sharkVarId leaves the identifier null, so it is then resolved from sId
                // by prefix search.
                if (!string.IsNullOrEmpty(sharkVarIdAttr.Value))
                {
                    sharkVarIdent = IdentifierHelpers.Parse(sharkVarIdAttr.Value.GetEscaped());
                }
            }

            // Reading Image may load the image file through the cache.
            var image = connectionInfo.Image;

            if (sharkVarIdent == null)
            {
                sharkVarIdent = ResolveSharkVar(image, sId);
                if (sharkVarIdent == null)
                {
                    return null;
                }
            }

            var fieldPath = GetFieldPath(sId, sharkVarIdent);

            // In the image the module comes from the section tree, and a program reference is
            // added only for variables declared directly in an ExecSection. A variable the image
            // does not contain falls through to VariableManager.
            if (image != null)
            {
                var sharkVariable = image.Variables.FirstOrDefault(v => v.GetFullNameIdentifier().Equals(sharkVarIdent));
                if (sharkVariable != null)
                {
                    var moduleName = GetModuleName(sharkVariable);
                    if (sharkVariable.ParentSection is ExecSection)
                    {
                        programRefer = LibraryElementReference.Create((ICompoundIdentifier)sharkVariable.ParentSection.GetFullNameIdentifier(), moduleName);
                    }
                    return VariableModelReference.Create(sharkVarIdent.AsCompound(), fieldPath, moduleName);
                }
            }

            var vmData = VariableManager.Current.Get(sharkVarIdent);
            if (vmData != null)
            {
                // A program reference is set only when the variable's parent element is an ST
                // program.
                if (vmData.Variable != null && vmData.Variable.ParentElement is Compiler.STLib.Program)
                {
                    programRefer = ((Compiler.STLib.Program)(vmData.Variable.ParentElement)).GetRef();
                }
                return VariableModelReference.Create(sharkVarIdent.AsCompound(), fieldPath, vmData.ModuleName);
            }


            // As a last resort a reference with an empty module name and no program reference is
            // still returned, so a link is built even for a variable that neither source knows.
            return VariableModelReference.Create(sharkVarIdent.AsCompound(), fieldPath, string.Empty);
        }

        /// <summary>
        /// Reads value/text mapping pairs from the named child. It returns null when the child or
        /// its mapping elements are missing. Pairs with a missing attribute or a non-numeric value
        /// are dropped, which can leave an empty, non-null list. decimal.TryParse uses the current
        /// culture without the separator handling that TryParseDouble applies.
        /// </summary>
        private StateMappings ParseHmiStateMappings(XElement element, XName valueStateMappingsName)
        {
            var stateMappingList = new List<StateMapping>();

            var mappings = element.Element(valueStateMappingsName);
            if (mappings != null)
            {
                var eMappings = mappings.Elements(Xmlns + "mapping");
                if (eMappings.Any())
                {
                    foreach (var mapping in eMappings)
                    {
                        var valueAttr = mapping.Attribute("value");
                        var textAttr = mapping.Attribute("text");

                        if (valueAttr != null && textAttr != null)
                        {
                            var text = textAttr.Value;

                            decimal value;
                            if (decimal.TryParse(valueAttr.Value, out value))
                            {
                                stateMappingList.Add(new StateMapping() { MappingType = StateMappingType.Value, Value = value, Text = text });
                            }
                        }
                    }

                    return new StateMappings(StateMappingType.Value, stateMappingList);
                }
                else
                {
                    // no states available
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private IHmiTextGadget ParseSystemDateTimeGadget(XElement element)
        {
            // Despite its name this reads an editable child element; only the text "true", in any
            // case, picks the setter gadget.
            var editableAttr = element.Element(Xmlns + "editable");
            bool editable = false;
            if (editableAttr != null)
            {
                editable = string.Equals(editableAttr.Value, "true", StringComparison.InvariantCultureIgnoreCase);
            }

            IHmiTextGadget gadget;

            if (editable)
            {
                gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.SystemDateTimeSetterGadget.Type) as IHmiTextGadget;
            }
            else
            {
                gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.SystemDateTimeIndicatorGadget.Type) as IHmiTextGadget;
            }

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            // Only LCD menu imports bind a device. The connectionId text is looked up in
            // m_Connections, and an unknown id leaves the property unset.
            if (m_CurrentTemplate.TemplateType == HmiTemplateType.LcdMenuGenerator)
            {
                var connectionIdElem = element.Element(Xmlns + "connectionId");
                if (connectionIdElem != null)
                {
                    ItemReference itemRef;
                    if (m_Connections.TryGetValue(connectionIdElem.Value, out itemRef))
                    {
                        SetAsDirectValue(HmiTextGadgetProperties.SystemDateTimeConnection, gadget, new DeviceLink(itemRef));
                    }
                }
            }

            return gadget;
        }

        /// <summary>
        /// Every property this importer writes goes through here, so that each value is both set on
        /// the gadget and marked as a direct value in its inheritance info.
        /// </summary>
        private static void SetAsDirectValue(PropertyDefinitionBase prop, IHmiTextGadget gadget, object value)
        {
            prop.Set(gadget, value);
            gadget.InheritanceInfo.SetInheritance(prop, HmiInheritance.DirectValue);
        }

        /// <summary>
        /// Only the display name from the label is applied; the parsed format and unit are not
        /// written to the gadget.
        /// </summary>
        private IHmiTextGadget ParseIntTpgGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.IntTPGGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, unit, formattingString;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "text", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
            }

            //retrieve StateMappings
            StateMappings mappings = ParseHmiStateMappings(element, Xmlns + "valueStateMappings");
            if (mappings != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.StatesMapping, gadget, mappings);
            }

            return gadget;
        }

        /// <summary>
        /// Label, limits and step are each written only when present and valid. A min or max that
        /// does not parse is skipped, and the gadget keeps the value set by InitHmiTextGadget.
        /// </summary>
        private IHmiTextGadget ParseRealTpgGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.RealTPGGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "text", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
                SetAsDirectValue(HmiTextGadgetProperties.FormattingString, gadget, formattingString);
                SetAsDirectValue(HmiTextGadgetProperties.Unit, gadget, unit);
            }

            string minString = ParseTextFromElement(element, Xmlns + "min");
            if (minString != null)
            {
                double min;
                if (TryParseDouble(minString, out min))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Min, gadget, min);
                }
            }

            string maxString = ParseTextFromElement(element, Xmlns + "max");
            if (maxString != null)
            {
                double max;
                if (TryParseDouble(maxString, out max))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Max, gadget, max);
                }
            }

            string applyMin = ParseTextFromElement(element, Xmlns + "applyMin");
            if (applyMin != null)
            {
                // Any text other than "true", in any case, turns the limit off, while a missing
                // element leaves the initialised value.
                bool minEnabled = applyMin.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                SetAsDirectValue(HmiTextGadgetProperties.ApplyMin, gadget, minEnabled);
            }

            string applyMax = ParseTextFromElement(element, Xmlns + "applyMax");
            if (applyMax != null)
            {
                bool maxEnabled = applyMax.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? true : false;
                SetAsDirectValue(HmiTextGadgetProperties.ApplyMax, gadget, maxEnabled);
            }

            string stepString = ParseTextFromElement(element, Xmlns + "step");
            if (stepString != null)
            {
                double step;
                if (TryParseDouble(stepString, out step))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Step, gadget, step);
                }
            }

            return gadget;
        }

        /// <summary>
        /// The label supplies only the display name, and the true and false texts are taken as raw
        /// element text without the doubled-percent handling of ParseTextFromElement.
        /// </summary>
        private IHmiTextGadget ParseBoolTpgGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.BoolTPGGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit = null;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "text", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
            }

            var trueTextElem = element.Element(Xmlns + "trueText");
            if (trueTextElem != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.TrueText, gadget, trueTextElem.Value);
            }

            var falseTextElem = element.Element(Xmlns + "falseText");
            if (falseTextElem != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.FalseText, gadget, falseTextElem.Value);
            }

            return gadget;
        }

        /// <summary>
        /// Unlike the TPG gadgets, the label is read from the formatString element. Name, format
        /// and unit are applied only when that element has a source attribute.
        /// </summary>
        private IHmiTextGadget ParseAnalogSetterGadget(XElement element)
        {

            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.AnalogSetterGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "formatString", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
                SetAsDirectValue(HmiTextGadgetProperties.FormattingString, gadget, formattingString);
                SetAsDirectValue(HmiTextGadgetProperties.Unit, gadget, unit);
            }

            string minString = ParseTextFromElement(element, Xmlns + "min");
            if (minString != null)
            {
                double min;
                if (TryParseDouble(minString, out min))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Min, gadget, min);
                }
            }

            string maxString = ParseTextFromElement(element, Xmlns + "max");
            if (maxString != null)
            {
                double max;
                if (TryParseDouble(maxString, out max))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Max, gadget, max);
                }
            }

            string stepString = ParseTextFromElement(element, Xmlns + "step");
            if (stepString != null)
            {
                double step;
                if (TryParseDouble(stepString, out step))
                {
                    SetAsDirectValue(HmiTextGadgetProperties.Step, gadget, step);
                }
            }

            return gadget;
        }

        /// <summary>
        /// Same label handling as the analog setter, with no limits and no step.
        /// </summary>
        private IHmiTextGadget ParseAnalogIndicatorGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.AnalogIndicatorGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "formatString", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
                SetAsDirectValue(HmiTextGadgetProperties.FormattingString, gadget, formattingString);
                SetAsDirectValue(HmiTextGadgetProperties.Unit, gadget, unit);
            }

            return gadget;
        }

        /// <summary>
        /// Only the display name from the formatString label is applied, together with any
        /// value-to-text state mappings.
        /// </summary>
        private IHmiTextGadget ParseDigitalIndicatoGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.DigitalIndicatorGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "formatString", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
            }

            StateMappings mappings = ParseHmiStateMappings(element, Xmlns + "valueStateMappings");
            if (mappings != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.StatesMapping, gadget, mappings);
            }


            return gadget;
        }

        /// <summary>
        /// Same reading as the digital indicator, producing a setter gadget.
        /// </summary>
        private IHmiTextGadget ParseDigitalSetterGadget(XElement element)
        {
            
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.DigitalSetterGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase link = GetVariableLinkFromXElement(element);
            if (link != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, link);
            }

            string displayName, formattingString, unit;
            if (GetDisplayNameFormattingStringAndUnit(element, Xmlns + "formatString", out displayName, out formattingString, out unit))
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
            }

            var mappings = ParseHmiStateMappings(element, Xmlns + "valueStateMappings");
            if (mappings != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.StatesMapping, gadget, mappings);
            }

            return gadget;
        }

        /// <summary>
        /// Resolves up to three variables: the alarm status from the item itself and the
        /// acknowledge and reset variables from child elements. It then tries to find one alarm
        /// variable that covers all three, for the gadget's main Link.
        /// </summary>
        private IHmiTextGadget ParseAlarmStatusGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.AlarmStatusGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            HmiLinkBase[] links = new HmiLinkBase[3];
            VariableModelReference[] vmReferences = new VariableModelReference[3];
            LibraryElementReference[] libRefs = new LibraryElementReference[3];
            // Each lookup overwrites cId, so the merged link below uses the id from the last
            // lookup that ran.
            string cId = null;

            links[0] = GetVariableLinkAndModelReferFromXElement(element, out vmReferences[0], out libRefs[0], out cId);

            var acknowledgeElem = element.Element(Xmlns + "acknowledgeVariable");
            if (acknowledgeElem != null)
            {
                links[1] = GetVariableLinkAndModelReferFromXElement(acknowledgeElem, out vmReferences[1], out libRefs[1], out cId);
            }
            var resetElem = element.Element(Xmlns + "resetVariable");
            if (resetElem != null)
            {
                links[2] = GetVariableLinkAndModelReferFromXElement(resetElem, out vmReferences[2], out libRefs[2], out cId);
            }

            if (links[0] != null || links[1] != null || links[2] != null)
            {
                //check if we can/are able to merge the alarm variables into just a single alarm variable
                if (links[0] != null && links[1] != null && links[2] != null && object.Equals(libRefs[0], libRefs[1]) && object.Equals(libRefs[0], libRefs[2]))
                {
                    // A non-null link implies a non-null model reference, so Element can be read
                    // for all three.
                    List<VariableModel> variableModels = vmReferences.Select(vr => vr.Element).ToList();
                    if (variableModels.All(v => v != null))
                    {
                        // For each variable this takes the last entry of GetParents whose type is
                        // an alarm type. The main link is set only when all three give the same
                        // alarm variable.
                        List<VariableModel> alarmVariables = variableModels
                                                                .Select(v => Enumerable.Reverse(VariableModel.GetParents(v).ToArray())
                                                                                .FirstOrDefault(p => (p.Type as Compiler.STLib.Type).IsAlarm()))
                                                                .ToList();
                        if (alarmVariables[0] != null && alarmVariables[0].Equals(alarmVariables[1]) && alarmVariables[0].Equals(alarmVariables[2]))
                        {
                            SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, GetVariableLinkFromVariableModel(alarmVariables[0].GetRef(), libRefs[0], cId));
                        }
                    }
                    else
                    {
                        // When some model did not resolve, the references are compared by text
                        // instead: same enclosing variable and same module.
                        ICompoundIdentifier varIdent = vmReferences[0].EnclosingGlobalOrSelfIdentifier;
                        string              moduleName = vmReferences[0].ModuleName;
                        if (vmReferences.Skip(1).All(vr => varIdent.Equals(vr.EnclosingGlobalOrSelfIdentifier) && string.Equals(moduleName, vr.ModuleName)))
                        {
                            // Keeps the longest run of tokens, matched by type and text, that
                            // begins all three field paths.
                            var alarmIdents = vmReferences.Select(vr => IdentifierHelpers.Tokenize(vr.FieldPath, true)).ToList();
                            var rootTokens  = alarmIdents[0];
                            for (int i = 1; i < alarmIdents.Count; ++i)
                            {
                                List<Token> commonTokens = new List<Token>();
                                for (int tokenIndex = 0, tokenCount = Math.Min(rootTokens.Count, alarmIdents[i].Count); tokenIndex < tokenCount; ++tokenIndex)
                                {
                                    if (!rootTokens[tokenIndex].Type.Equals(alarmIdents[i][tokenIndex].Type) || !string.Equals(alarmIdents[i][tokenIndex].Text, rootTokens[tokenIndex].Text))
                                    {
                                        break;
                                    }

                                    commonTokens.Add(rootTokens[tokenIndex]);
                                }
                                rootTokens = commonTokens;
                            }

                            // A shared prefix that ends in an operator, such as a trailing dot,
                            // has it removed so the path ends on a name.
                            if (rootTokens.Count > 0 && rootTokens[rootTokens.Count - 1].Type == TokenType.Operator)
                            {
                                rootTokens.RemoveAt(rootTokens.Count - 1);
                            }

                            VariableModelReference targetRef;
                            // With no shared tokens the main link points at the enclosing variable
                            // itself.
                            if (rootTokens.Count > 0)
                            {
                                targetRef = VariableModelReference.Create(varIdent, "." + string.Join("", rootTokens.Select(p => p.Text)), moduleName);
                            }
                            else
                            {
                                targetRef = VariableModelReference.Create(varIdent, string.Empty, moduleName);
                            }

                            SetAsDirectValue(HmiTextGadgetProperties.Link, gadget, GetVariableLinkFromVariableModel(targetRef, libRefs[0], cId));
                        }
                    }
                }

                // The three individual links are set whenever they resolved, whether or not a
                // merged link was found.
                if (links[0] != null)
                {
                    SetAsDirectValue(HmiTextGadgetProperties.AlarmStatusVariable, gadget, links[0]);
                }

                if (links[1] != null)
                {
                    SetAsDirectValue(HmiTextGadgetProperties.AcknowledgeVariable, gadget, links[1]);
                }

                if (links[2] != null)
                {
                    SetAsDirectValue(HmiTextGadgetProperties.ResetVariable, gadget, links[2]);
                }
            }

            string displayName     = null;
            string unit            = null;
            string formattingTexts = null;

            // The return value is ignored here. displayName is never null after the call, so
            // DisplayNameLcd is always set, possibly to an empty string.
            GetDisplayNameFormattingStringAndUnit(element, Xmlns + "formatString", out displayName, out formattingTexts, out unit);
            if (displayName != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayName);
            }

            // Both action texts come from the element text and are applied only when their
            // elements exist.
            string alarmAck = ParseTextFromElement(element, Xmlns + "actionAlarmAcknowledge", null);
            if (alarmAck != null) { SetAsDirectValue(HmiTextGadgetProperties.ActionAlarmAcknowledge, gadget, alarmAck); }

            string alarmReset = ParseTextFromElement(element, Xmlns + "actionAlarmMemoryReset", null);
            if (alarmReset != null) { SetAsDirectValue(HmiTextGadgetProperties.ActionAlarmMemoryReset, gadget, alarmReset); }


            return gadget;
        }

        private IHmiTextGadget ParseAlarmPointGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.AlarmPointGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            throw new Exception("!!! CHECK THIS EXPORT !!!");
        }

        private IHmiTextGadget ParseLoginGadget(XElement element)
        {
            IHmiTextGadget gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.LoginGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            bool    textSourceFound;
            // The source attribute is preferred, and the element text is used only when that
            // attribute is missing.
            string  displayText = ParseTextFromElement(element, Xmlns + "text", out textSourceFound, "source");
            
            if (!textSourceFound)
            {
                displayText = ParseTextFromElement(element, (Xmlns + "text"), null);
            }
            //fetching old name for previous display types, and fallback solution 
            if (displayText != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayText);
            }

            string pin = ParseTextFromElement(element, Xmlns + "pin", null);
            // A PIN shorter than four characters is ignored and a longer one is cut, so "123456"
            // becomes "1234".
            if (pin != null && pin.Length >= 4)
            {
                SetAsDirectValue(HmiTextGadgetProperties.Pin, gadget, pin.Substring(0, 4));
            }

            // The number is split into whole sixties, used as the TimeSpan hours, and a remainder,
            // used as its minutes, with fractions dropped: 135 gives 2:15:00 and 59.9 gives
            // 0:59:00.
            string timeoutString = ParseTextFromElement(element, Xmlns + "timeout", null);
            if (timeoutString != null)
            {
                double timeout;
                if (TryParseDouble(timeoutString, out timeout))
                {
                    int minutes = 0;
                    if (timeout >= 60)
                    {
                        minutes = (int)(timeout/60);
                    }
                    timeout -= minutes * 60;
                    SetAsDirectValue(HmiTextGadgetProperties.Timeout, gadget, new TimeSpan(minutes, (int)timeout, 0));
                }
            }

            return gadget;
        }

        /// <summary>
        /// Uses the text's source attribute when present, otherwise the element text, as the
        /// display name; without either the name stays as initialised.
        /// </summary>
        private IHmiTextGadget ParseStaticTextGadget(XElement element)
        {
            var gadget = Activator.CreateInstance(HmiTextGadgetDefinitions.StaticTextGadget.Type) as IHmiTextGadget;

            HmiTextGadgetManager.Current.InitHmiTextGadget(gadget);

            bool    textSourceFound;
            string  displayText = ParseTextFromElement(element, (Xmlns + "text"), out textSourceFound, "source");
            if (!textSourceFound)
            {
                displayText = ParseTextFromElement(element, (Xmlns + "text"), null);
            }

            if (displayText != null)
            {
                SetAsDirectValue(HmiTextGadgetProperties.DisplayNameLcd, gadget, displayText);
            }

            return gadget;
        }
    }
}
