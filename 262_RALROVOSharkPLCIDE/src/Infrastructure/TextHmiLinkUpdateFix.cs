/*
 * Finds text HMI templates whose text gadgets still store certain link properties with a Url child
 * element, and rewrites those properties as new link elements. CheckForIssue and FixIssue both
 * take (document, file, element) tuples from ExtractHmiTemplates, filtered by AffectedItems. Each
 * template document is scanned for every HmiTextMenuEntry element, and each gadget's
 * AffectedProperties are checked. FixIssue reads the template's Type from its solution element so
 * Terminal templates can take a separate path, then overwrites the template file only when some
 * entry changed. All matching uses local names compared case-insensitively, so XML namespaces and
 * letter case do not affect it.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class TextHmiLinkUpdateFix : HmiLinkUpdateFix
    {
        /// <summary>
        /// Passed to ExtractHmiTemplates in both the check and the fix to pick which solution items
        /// are examined.
        /// </summary>
        public static readonly string[] AffectedItems = new string[] { "hmi_text_template" };

        /// <summary>
        /// Short names of the gadget properties whose XML may carry a Url child. Both check and fix
        /// walk them in this order for each gadget, and a property not listed here is neither
        /// reported nor rewritten.
        /// </summary>
        public static readonly string[] AffectedProperties = new string[]
        {
            HmiTextGadgetProperties.AcknowledgeVariable.ShortName,
            HmiTextGadgetProperties.ResetVariable.ShortName,
            HmiTextGadgetProperties.AlarmStatusVariable.ShortName,
            HmiTextGadgetProperties.Link.ShortName,
            HmiTextGadgetProperties.SystemDateTimeConnection.ShortName
        };

        /// <summary>
        /// Stops at the first template document that reports an issue, so later templates are not
        /// scanned.
        /// </summary>
        protected override bool CheckForIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var el in ExtractHmiTemplates(solutionDocument, fileName, AffectedItems))
            {
                XDocument hmiTemplateDocument = el.Item1;

                if (CheckTemplateDocument(hmiTemplateDocument))
                    return true;
            }

            return false;
        }

        public bool CheckTemplateDocument(XDocument hmiTemplateDocument)
        {
            // Descendants already yields nested entries at every depth, which is why each entry is
            // checked with recursion off. Turning it on would visit children twice.
            List<XElement> hmiTextMenuEntries = hmiTemplateDocument.Descendants().Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (hmiTextMenuEntries.Count == 0)
                return false;

            foreach (var entry in hmiTextMenuEntries)
            {
                if (CheckTextMenuEntry(entry, false))
                    return true;
            }

            return false;
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            foreach (var el in ExtractHmiTemplates(solutionDocument, fileName, AffectedItems))
            {
                XDocument hmiTemplateDocument = el.Item1;
                FileInfo hmiTemplateFile = el.Item2;
                XElement hmiTemplateElement = el.Item3;

                // Stays 0 when there is no Type child or its text matches none of the four names.
                // Comparisons ignore case, so 'terminal' and 'TERMINAL' both give Terminal.
                HmiTemplateType type = 0;
                XElement typeXml = hmiTemplateElement.Elements().FirstOrDefault(el1 => el1.Name.LocalName.Equals("Type", StringComparison.InvariantCultureIgnoreCase));
                if (typeXml != null)
                {
                    string value = typeXml.Value;
                    if (value.Equals("Terminal", StringComparison.InvariantCultureIgnoreCase))
                        type = HmiTemplateType.Terminal;
                    else if (value.Equals("PLC", StringComparison.InvariantCultureIgnoreCase))
                        type = HmiTemplateType.Plc;
                    else if (value.Equals("Program", StringComparison.InvariantCultureIgnoreCase))
                        type = HmiTemplateType.Program;
                    else if (value.Equals("FunctionBlock", StringComparison.InvariantCultureIgnoreCase))
                        type = HmiTemplateType.FunctionBlock;
                }

                // The file is written only when FixTemplate reports a change, so unaffected
                // templates keep their files untouched.
                if (FixTemplate(hmiTemplateDocument, type))
                {
                    // FileMode.Create truncates the existing file before the whole document is
                    // written. The callback skips saving when it receives a null stream.
                    FileAccessLock.PerformActionSafe(hmiTemplateFile, (fs) =>
                    {
                        if (fs != null)
                            hmiTemplateDocument.Save(fs);
                    }, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Inheritable, null);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one affected property of this entry's TextGadget has a Url
        /// child. With recursively set, it also descends into the HmiTextMenuEntry elements under
        /// Children, ignoring other child elements.
        /// </summary>
        public bool CheckTextMenuEntry(XElement root, bool recursively)
        {
            // find gadget child element
            XElement gadget = root.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("TextGadget", StringComparison.InvariantCultureIgnoreCase));
            if (gadget != null)
            {
                foreach (string property in AffectedProperties)
                {
                    // find each possibly affected property child element
                    XElement propXml = gadget.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(property, StringComparison.InvariantCultureIgnoreCase));
                    if (propXml != null)
                    {
                        // find any "Url" node inside the property
                        if (propXml.Elements().FirstOrDefault(attr => attr.Name.LocalName.Equals("Url", StringComparison.InvariantCultureIgnoreCase)) != null)
                            return true;
                    }
                }
            }

            if (recursively)
            {
                XElement children = root.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Children", StringComparison.InvariantCultureIgnoreCase));
                if (children != null)
                {
                    foreach (XElement childEntry in children.Elements())
                    {
                        if (childEntry.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (CheckTextMenuEntry(childEntry, recursively))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool FixTemplate(XDocument document, HmiTemplateType templateType)
        {
            // Same flat Descendants scan as CheckTemplateDocument, so each entry is fixed exactly
            // once with recursion off.
            List<XElement> hmiTextMenuEntries = document.Descendants().Where(el => el.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (hmiTextMenuEntries.Count == 0)
                return false;

            bool isFixed = false;
            foreach (var entry in hmiTextMenuEntries)
            {
                bool fixEntryReturn = FixTextMenuEntry(entry, templateType, false);
                // Using |= keeps the loop going after a changed entry, so every entry in the
                // document is rewritten, not only the first.
                isFixed |= fixEntryReturn;
            }

            return isFixed;
        }

        /// <summary>
        /// Every affected property holding a Url child is removed from the gadget even when no
        /// new link can be built, and it still counts as fixed, so such a property disappears from
        /// the saved file.
        /// </summary>
        public bool FixTextMenuEntry(XElement entryElement, HmiTemplateType templateType, bool recursively)
        {
            bool isFixed = false;
            // find gadget child element
            XElement gadget = entryElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("TextGadget", StringComparison.InvariantCultureIgnoreCase));
            if (gadget != null)
            {
                foreach (string property in AffectedProperties)
                {
                    // find each possibly affected property child element
                    XElement propXml = gadget.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(property, StringComparison.InvariantCultureIgnoreCase));
                    if (propXml != null && propXml.Elements().Any(el => el.Name.LocalName.Equals("Url", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        isFixed = true;
                        // Remove only detaches the element from the gadget; it keeps its own
                        // children, so the Url and ModuleName reads below still work on the
                        // detached element.
                        propXml.Remove();

                        XElement link = propXml.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Url", StringComparison.InvariantCultureIgnoreCase));
                        if (link != null)
                        {
                            string linkText = link.Value;

                            // ModuleName is optional; without it, null is passed to the link
                            // builders.
                            string moduleName = null;
                            XElement mod = propXml.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("ModuleName", StringComparison.InvariantCultureIgnoreCase));
                            if (mod != null)
                                moduleName = mod.Value;

                            HmiLinkBase newLink;
                            // try and extract DS links from Terminals
                            if (templateType == HmiTemplateType.Terminal && m_ExternalVariableLink.IsMatch(linkText))
                                newLink = TryCreateNewDsLink(linkText, moduleName, propXml);
                            else
                                newLink = TryCreateNewLink(linkText, moduleName, templateType);

                            // When no link can be built, nothing replaces the removed property. A
                            // built element is appended after the gadget's other children, not at
                            // the old position.
                            if (newLink != null)
                            {
                                XElement xml = CreateLinkElement(gadget, property, newLink, true);
                                if (xml != null)
                                    gadget.Add(xml);
                            }
                        }
                    }
                }
            }

            // FixTemplate calls this with recursion off. When it is on, a changed child makes this
            // entry's result true as well.
            if (recursively)
            {
                XElement children = entryElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Children", StringComparison.InvariantCultureIgnoreCase));
                if (children != null)
                {
                    foreach (XElement childEntry in children.Elements())
                    {
                        if (childEntry.Name.LocalName.Equals("HmiTextMenuEntry", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (FixTextMenuEntry(childEntry, templateType, recursively))
                                isFixed = true;
                        }
                    }
                }
            }

            return isFixed;
        }

        /// <summary>
        /// The new modifier hides the base class's static Create, so calling it through this type
        /// yields a TextHmiLinkUpdateFix.
        /// </summary>
        public new static TextHmiLinkUpdateFix Create()
        {
            TextHmiLinkUpdateFix fix = new TextHmiLinkUpdateFix();
            return fix;
        }
    }
}
