/*
 * Migrates variable bindings on gadgets in graphic HMI templates to a newer link form.
 * CheckForIssue and FixIssue both get (document, file, template element) triples from the
 * inherited ExtractHmiTemplates for items of type hmi_graphic_template. The check reports an issue
 * as soon as any gadget holds an affected property element with a Url child. The fix reads the
 * template's Type element into an HmiTemplateType, walks pages, gadgets and properties with the
 * same case-insensitive local-name search, and replaces each old property element with one built
 * by CreateLinkElement. It saves the template file only if something changed, and
 * FixGadgetSerializer applies the same gadget step to a serializer's current element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class GraphicHmiLinkUpdateFix : HmiLinkUpdateFix
    {
        /// <summary>
        /// Namespace for the Gadgets and GadgetBase names in FixGadgetSerializer, which matches by
        /// full qualified name rather than by local name ignoring case as the other methods do.
        /// </summary>
        private const string GadgetNamespace = "http://dev.vendor.example/shark-ide-2";

        /// <summary>
        /// Hides the inherited Create with new, so a call made through this type returns this
        /// subclass.
        /// </summary>
        public static new GraphicHmiLinkUpdateFix Create()
        {
            return new GraphicHmiLinkUpdateFix();
        }

        #region Affected Types

        /// <summary>
        /// Template item types passed to ExtractHmiTemplates; only graphic templates are scanned.
        /// </summary>
        public static readonly string[] AffectedItems = new[]
        {
            "hmi_graphic_template",
        };

        /// <summary>
        /// Short names of gadget properties that can hold an old-style variable binding; child
        /// elements with these local names are looked up ignoring case.
        /// </summary>
        public static readonly string[] AffectedProperties = new[]
        {
            GadgetProperties.AcknowledgeVariableProperty.ShortName,
            GadgetProperties.ResetVariableProperty.ShortName,
            GadgetProperties.AlarmStatusVariableProperty.ShortName,
            GadgetProperties.VariableProperty.ShortName,
        };

        #endregion

        #region Check

        /// <summary>
        /// Returns true at the first extracted template whose document passes
        /// CheckTemplateDocument, and false when no templates are extracted or none needs a change.
        /// </summary>
        protected override bool CheckForIssue(XDocument solutionDocument, string fileName)
        {
            var fails = ExtractHmiTemplates(solutionDocument, fileName, AffectedItems);

            foreach (var templateData in fails)
            {
                var templateDocument = templateData.Item1;
                if (CheckTemplateDocument(templateDocument))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CheckTemplateDocument(XDocument hmiTemplateDocument)
        {
            // Descendants finds the first pages element at any depth; a template without one is
            // reported as needing no fix.
            var pagesElement = hmiTemplateDocument.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("pages", StringComparison.InvariantCultureIgnoreCase));

            if (pagesElement == null)
            {
                return false;
            }

            var pageElements = pagesElement.Elements().Where(el => el.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase)).ToList();

            if (pageElements.Count == 0)
            {
                return false;
            }

            foreach (var pageElement in pageElements)
            {
                var gadgetsElement = pageElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Gadgets", StringComparison.InvariantCultureIgnoreCase));

                if (gadgetsElement == null)
                {
                    continue;
                }

                var gadgetElements = gadgetsElement.Elements().Where(el => el.Name.LocalName.Equals("GadgetBase", StringComparison.InvariantCultureIgnoreCase)).ToList();

                if (gadgetElements.Count == 0)
                {
                    continue;
                }

                foreach (var gadgetElement in gadgetElements)
                {
                    foreach (var property in AffectedProperties)
                    {
                        // Only the first child matching each property name is examined.
                        var propertyElement = gadgetElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(property, StringComparison.InvariantCultureIgnoreCase));

                        if (propertyElement != null)
                        {
                            var urlElement = propertyElement.Elements().FirstOrDefault(attr => attr.Name.LocalName.Equals("Url", StringComparison.InvariantCultureIgnoreCase));

                            if (urlElement != null)
                            {
                                // A Url child marks the old binding form; a single hit is enough,
                                // so the rest of the document is not scanned.
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region Fix

        /// <summary>
        /// For each extracted template, derive the template type, migrate the document, and rewrite
        /// the file only when the migration reported a change.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var fails = ExtractHmiTemplates(solutionDocument, fileName, AffectedItems);

            foreach (var templateData in fails)
            {
                var hmiTemplateDocument = templateData.Item1;
                var graphicTemplateFile = templateData.Item2;
                var templateElement = templateData.Item3;

                // A missing Type element, or a value that is none of the four known names, leaves
                // the type Undefined, which sends every link through TryCreateNewLink. Example: a
                // Type of "plc" still selects PLC because the comparison ignores case.
                var templateType = HmiTemplateType.Undefined;
                var typeElement = templateElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Type", StringComparison.InvariantCultureIgnoreCase));
                if (typeElement != null)
                {
                    var typeValue = typeElement.Value;
                    if (typeValue.Equals("Terminal", StringComparison.InvariantCultureIgnoreCase))
                    {
                        templateType = HmiTemplateType.Terminal;
                    }
                    else if (typeValue.Equals("PLC", StringComparison.InvariantCultureIgnoreCase))
                    {
                        templateType = HmiTemplateType.PLC;
                    }
                    else if (typeValue.Equals("Program", StringComparison.InvariantCultureIgnoreCase))
                    {
                        templateType = HmiTemplateType.Program;
                    }
                    else if (typeValue.Equals("FunctionBlock", StringComparison.InvariantCultureIgnoreCase))
                    {
                        templateType = HmiTemplateType.FunctionBlock;
                    }
                }

                if (FixGraphicalTemplateDocument(hmiTemplateDocument, templateType))
                {
                    // FileMode.Create truncates the existing file, so the saved document replaces
                    // the old content entirely; when the stream passed in is null, nothing is
                    // written.
                    FileAccessLock.PerformActionSafe(graphicTemplateFile, fs =>
                    {
                        if (fs != null)
                        {
                            hmiTemplateDocument.Save(fs);
                        }
                    }, System.IO.FileMode.Create);
                }
            }
        }

        /// <summary>
        /// Returns false for a null document or one without pages or GraphicEditorPage elements;
        /// otherwise returns true if FixGadget changed at least one gadget.
        /// </summary>
        public bool FixGraphicalTemplateDocument(XDocument document, HmiTemplateType templateType)
        {
            if (document == null)
            {
                return false;
            }

            var pagesElement = document.Descendants().FirstOrDefault(el => el.Name.LocalName.Equals("pages", StringComparison.InvariantCultureIgnoreCase));

            if (pagesElement == null)
            {
                return false;
            }

            var pageElements = pagesElement.Elements().Where(el => el.Name.LocalName.Equals("GraphicEditorPage", StringComparison.InvariantCultureIgnoreCase)).ToList();

            if (pageElements.Count == 0)
            {
                return false;
            }

            bool isFixed = false;

            foreach (var pageElement in pageElements)
            {
                var gadgetsElement = pageElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("Gadgets", StringComparison.InvariantCultureIgnoreCase));

                if (gadgetsElement == null)
                {
                    continue;
                }

                var gadgetElements = gadgetsElement.Elements().Where(el => el.Name.LocalName.Equals("GadgetBase", StringComparison.InvariantCultureIgnoreCase)).ToList();

                if (gadgetElements.Count == 0)
                {
                    continue;
                }

                foreach (var gadgetElement in gadgetElements)
                {
                    // checkUrl is true here, so property elements without a Url child are left in
                    // place.
                    var fixedGadget = FixGadget(gadgetElement, templateType, true);

                    // Using |= keeps an earlier change reported while still visiting every
                    // remaining gadget.
                    isFixed |= fixedGadget;
                }
            }

            return isFixed;
        }

        /// <summary>
        /// For each affected property, a Url child marks an old binding. That element is removed,
        /// and if a new link can be built from the Url text and the optional ModuleName, an element
        /// from CreateLinkElement is appended to the gadget. With checkUrl false, property elements
        /// that have no Url are removed too and count as a change. Returns true if any element was
        /// removed.
        /// </summary>
        public bool FixGadget(XElement gadgetElement, HmiTemplateType templateType, bool checkUrl = false)
        {
            bool isFixed = false;

            foreach (var property in AffectedProperties)
            {
                var propertyElement = gadgetElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals(property, StringComparison.InvariantCultureIgnoreCase));

                if (propertyElement != null)
                {
                    var urlElement = propertyElement.Elements().FirstOrDefault(attr => attr.Name.LocalName.Equals("Url", StringComparison.InvariantCultureIgnoreCase));

                    if (urlElement == null)
                    {
                        if (!checkUrl)
                        {
                            isFixed = true;
                            propertyElement.Remove();
                        }
                        continue;
                    }

                    isFixed = true;

                    //remove the old element so the new link element can be added to the gadget element later on
                    propertyElement.Remove();

                    var externalVarUri = urlElement.Value;

                    string externalModuleName = null;
                    // The detached element keeps its children, so ModuleName can still be read
                    // after Remove.
                    var externalModuleNameElement = propertyElement.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("ModuleName", StringComparison.InvariantCultureIgnoreCase));
                    if (externalModuleNameElement != null)
                    {
                        externalModuleName = externalModuleNameElement.Value;
                    }

                    HmiLinkBase newLink = null;
                    // Terminal templates whose URL matches m_ExternalVariableLink go through
                    // TryCreateNewDsLink, which also receives the old element; every other case
                    // uses TryCreateNewLink with the template type.
                    if ((templateType == HmiTemplateType.Terminal) && (m_ExternalVariableLink.IsMatch(externalVarUri)))
                    {
                        newLink = TryCreateNewDsLink(externalVarUri, externalModuleName, propertyElement);
                    }
                    else
                    {
                        newLink = TryCreateNewLink(externalVarUri, externalModuleName, templateType);
                    }

                    // If no link is built, the old element stays removed with nothing in its
                    // place, and isFixed is already true.
                    if (newLink != null)
                    {
                        var firstAttributeElement = CreateLinkElement(gadgetElement, property, newLink, true);
                        if (firstAttributeElement != null)
                        {
                            gadgetElement.Add(firstAttributeElement);
                        }
                    }
                }
            }

            return isFixed;

        }

        /// <summary>
        /// Returns without change when there is no current element or no Gadgets child; each
        /// GadgetBase is passed to FixGadget with checkUrl true, and the results are not used.
        /// </summary>
        public void FixGadgetSerializer(RalrovoXmlSerializer serializer, HmiTemplateType templateType = HmiTemplateType.Terminal)
        {
            var currentElement = serializer.CurrentElement;
            if (currentElement == null) return;

            var gadgetsElement = currentElement.Element(XName.Get("Gadgets", GadgetNamespace));
            if (gadgetsElement == null) return;

            var gadgets = gadgetsElement.Elements(XName.Get("GadgetBase", GadgetNamespace));

            foreach (var gadgetElement in gadgets)
            {
                FixGadget(gadgetElement, templateType, true);
            }
        }

        #endregion        
    }
}
