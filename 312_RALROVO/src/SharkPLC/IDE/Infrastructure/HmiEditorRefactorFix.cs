/*
 * Upgrades solution documents saved by IDE revisions up to 56970 for the Hmi Editor 2.0
 * refactoring. DetectIssue finds items typed as GroupsParameters or UserRightsParameters under the
 * HmiEditor namespace, stores them in fields and flags the issue. FixIssue then retargets those
 * same stored items to new type and assembly names. It also strips Hmi project entries, the
 * TextMenuDefinitionPath and GraphicDefinitionPath nodes, and Hmi template export items. Because
 * the fields carry state between the two calls, FixIssue must follow DetectIssue on the same
 * document.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// covers Hmi Editor 2.0 refactoring:
    /// correction of Solution Document
    /// </summary>
    public class HmiEditorRefactorFix : SolutionValidatorTask
    {
        /// <summary>
        /// Arrays of the matching item elements, filled by DetectIssue and read by FixIssue. They
        /// are live nodes of the document, so FixIssue edits it in place.
        /// </summary>
        IEnumerable<XElement> groupsParametersItems;
        IEnumerable<XElement> userRightsParametersItems;

        /// <summary>
        /// Private, so instances are obtained only through Create.
        /// </summary>
        HmiEditorRefactorFix()
        { }

        public static SolutionValidatorTask Create()
        {
            return new HmiEditorRefactorFix();
        }

        /// <summary>
        /// Resets IssueDetected and Message first, so a document that no longer matches reports no
        /// issue.
        /// </summary>
        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            // Documents with a revision above 56970 return here, leaving IssueDetected false.
            int revision = SolutionValidatorHelpers.GetRevision(solutionDocument);
            if (revision > 56970)
                return;

            // save for later for performance
            groupsParametersItems = solutionDocument
                .Descendants(XName.Get("item", XML_NAMESPACE_SHARKIDE2))
                .Where(i =>
                {
                    var typeAttribute = i.Attribute("type");
                    return typeAttribute != null && typeAttribute.Value == "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.GroupsParameters";
                })
                .ToArray();

            // ToArray materializes the matches, so the Count checks and FixIssue's loops do not
            // re-scan the whole tree.
            userRightsParametersItems = solutionDocument
                .Descendants(XName.Get("item", XML_NAMESPACE_SHARKIDE2))
                .Where(i =>
                {
                    var typeAttribute = i.Attribute("type");
                    return typeAttribute != null && typeAttribute.Value == "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.UserRightsParameters";
                })
                .ToArray();

            // Either kind of item alone is enough to flag the issue. The message warns that Hmi
            // projects will be removed, which FixIssue does unconditionally.
            if (groupsParametersItems.Count() > 0 || userRightsParametersItems.Count() > 0)
            {
                IssueDetected = true;
                Message = GT._("The solution was created in IDE revision < 56970 (RALROVO.SharkPLC.IDE.HMIEditor module was refactored). GroupsParameters and UserRigtsParameters were moved to another namespace. Hmi Projects will be removed.");
            }
        }

        /// <summary>
        /// Works on the elements stored by DetectIssue, so it relies on that call having run on
        /// this same document.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            if (groupsParametersItems.Count() > 0)
            {
                foreach (var solutionItem in groupsParametersItems)
                {
                    solutionItem.Attribute("type").Value = "RALROVO.SharkPLC.IDE.Definitions.GroupsParameters";
                    solutionItem.Attribute("asm").Value = "RALROVO.SharkPLC.IDE.Hmi.Base";
                }
            }

            if (userRightsParametersItems.Count() > 0)
            {
                foreach (var solutionItem in userRightsParametersItems)
                {
                    solutionItem.Attribute("type").Value = "RALROVO.SharkPLC.IDE.Definitions.UserRightsParameters";
                    solutionItem.Attribute("asm").Value = "RALROVO.SharkPLC.IDE.Hmi.Base";
                }
            }

            // hmi projects need to be removed!
            var hmiProjectItems = solutionDocument
                .Descendants(XName.Get("item", XML_NAMESPACE_SHARKIDE2))
                .Where(i =>
                {
                    // Matches any item whose value attribute contains ".hmiproj" anywhere, e.g.
                    // "Panels\Main.hmiproj".
                    var typeAttribute = i.Attribute("value");
                    return typeAttribute != null && typeAttribute.Value.Contains(".hmiproj");
                })
                .ToArray();

            // The query was copied with ToArray first, because removing nodes while lazily
            // enumerating Descendants would disturb the enumeration.
            foreach (var solutionItem in hmiProjectItems)
                solutionItem.Remove();

            // remove TextMenuDefinitionPath node...
            var xmlNamespace = XML_NAMESPACE_SHARKIDE2;
            var textMenuDefinitionPathNodes = solutionDocument.Descendants(XName.Get("TextMenuDefinitionPath", xmlNamespace)).ToArray();
            foreach (var textMenuDefinitionPathNode in textMenuDefinitionPathNodes)
                textMenuDefinitionPathNode.Remove();

            // remove GraphicDefinitionPath node...
            var graphicDefinitionPathNodes = solutionDocument.Descendants(XName.Get("GraphicDefinitionPath", xmlNamespace)).ToArray();
            foreach (var graphicDefinitionPathNode in graphicDefinitionPathNodes)
                graphicDefinitionPathNode.Remove();

            // remove list of Hmi Templates...
            var hmiTemplateLst = solutionDocument.Descendants()
                .Where(i =>
                {
                    // Unlike the queries above, this one and the next scan every element in any
                    // namespace, not only item elements in the IDE namespace.
                    var typeAttribute = i.Attribute("type");
                    return typeAttribute != null && typeAttribute.Value == "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiTemplateExportInfo";
                }).ToArray();

            foreach (var hmiTemplateItem in hmiTemplateLst)
                hmiTemplateItem.Remove();

            // remove list of Hmi Graphic Templates...
            var hmiGraphicTemplateLst = solutionDocument.Descendants()
                .Where(i =>
                {
                    var typeAttribute = i.Attribute("type");
                    return typeAttribute != null && typeAttribute.Value == "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiGraphicTemplateExportInfo";
                }).ToArray();

            foreach (var hmiGraphicTemplateItem in hmiGraphicTemplateLst)
                hmiGraphicTemplateItem.Remove();
        }

        /// <summary>
        /// Namespace used to build the item, TextMenuDefinitionPath and GraphicDefinitionPath
        /// element names.
        /// </summary>
        private static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
    }
}
