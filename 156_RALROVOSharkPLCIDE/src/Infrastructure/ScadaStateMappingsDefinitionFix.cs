/*
 * Converts state-mapping blocks in DpTable template files to the typed format. Each StateMappings
 * element lacking both type and asm attributes gets them. Its m child and that child's s entries
 * are moved out of the basic-props namespace, and entry values held as child elements become
 * attributes. The templates come from the solution's .hmiproj sub-items through GetTemplateFiles
 * with the dp_table_template kind. DetectIssue stops at the first file that CheckDpTableTemplate
 * flags, and FixIssue rewrites each file that FixDpTableTemplate changed. The two type-name values
 * are computed once, on first use, and shared by all instances.
 */
using RALROVO.Core.Gettext;
using RALROVO.Core.Text.RegularExpressions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class ScadaStateMappingsDefinitionFix : SolutionValidatorTask
    {
        public const string BasicPropsNamespace = "http://dev.jalmedor.eu/scada/basic-props";

        /// <summary>
        /// Simple name of the assembly that defines StateMappings&lt;ScadaStateMapping&gt;. It is
        /// parsed from the assembly's full display name, so version, culture and key token are
        /// dropped. It becomes the asm attribute value.
        /// </summary>
        public static readonly Lazy<string> ScadaStateMappingsAssemblyName = new Lazy<string>(() => (new AssemblyName(typeof(StateMappings<ScadaStateMapping>).Assembly.FullName)).Name);
        /// <summary>
        /// Full name of the same closed generic type after RemoveTypeNameOptionalParameters has
        /// processed it. It becomes the type attribute value.
        /// </summary>
        public static readonly Lazy<string> ScadaStateMappingsFullName = new Lazy<string>(() => TypeNameRegularExpressions.RemoveTypeNameOptionalParameters(typeof(StateMappings<ScadaStateMapping>).FullName));

        private ScadaStateMappingsDefinitionFix() { }

        public static ScadaStateMappingsDefinitionFix Create()
        {
            return new ScadaStateMappingsDefinitionFix();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Reset before scanning so no earlier result carries over.
            IssueDetected = false;

            // The .hmiproj extension is matched case-sensitively, and each project expands to its
            // dp_table_template files.
            var dpTableTemplates = (from fileInfo in SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                                    where fileInfo.Extension == ".hmiproj"
                                    from hmiProjFileInfo in SolutionValidatorHelpers.GetTemplateFiles(fileInfo, "dp_table_template")
                                    select hmiProjFileInfo).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                // Templates that fail to load are skipped rather than reported.
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out XDocument dpTableTemplateDocument)) continue;

                if (CheckDpTableTemplate(dpTableTemplateDocument))
                {
                    /*
                        <StateMappings type="RALROVO.SharkPLC.IDE.Definitions.LibraryModel.StateMappings[[RALROVO.SharkPLC.IDE.Definitions.LibraryModel.ScadaStateMapping]], RALROVO.SharkPLC.IDE.Definitions.Hw.Base, Version = 1.0.0.0, Culture = neutral, PublicKeyToken = null" asm="RALROVO.SharkPLC.IDE.Definitions.Hw.Base">
                            <m xmlns="http://dev.jalmedor.eu/scada/basic-props">
                                <s and="12" out="1" set="" text="panel_brightness__Max__stable" />
                            </m>
                        </StateMappings>
                     */

                    /*
                        <StateMappings>
                            <m xmlns="http://dev.jalmedor.eu/scada/basic-props">
                                <s and="12" out="1" set="" text="panel_brightness__Max__stable" />
                            </m>
                        </StateMappings>
                     */

                    IssueDetected = true;
                    Message = GT._("Solution contains DpTable Templates with obsolete State Mapping definitions and needs to be converted.");
                    break;
                }
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            var dpTableTemplates = (from fileInfo in SolutionValidatorHelpers.GetSolutionSubItems(solutionDocument, fileName)
                                    where fileInfo.Extension == ".hmiproj"
                                    from hmiProjFileInfo in SolutionValidatorHelpers.GetTemplateFiles(fileInfo, "dp_table_template")
                                    select hmiProjFileInfo).ToArray();

            foreach (var dpTableTemplateFileInfo in dpTableTemplates)
            {
                if (!XDocumentHelpers.TryLoad(dpTableTemplateFileInfo.FullName, out XDocument dpTableTemplateDocument)) continue;

                if (FixDpTableTemplate(dpTableTemplateDocument))
                {
                    // Only changed templates are saved, overwritten in place from offset 0.
                    FileAccessLock.PerformActionSafe(dpTableTemplateFileInfo, (fileStream) =>
                    {
                        fileStream.Position = 0;
                        dpTableTemplateDocument.Save(fileStream);
                        fileStream.Flush();

                        //truncate the rest of the file, if the documents length is smaller than the previous one
                        if (fileStream.Length > fileStream.Position) fileStream.SetLength(fileStream.Position);
                    });
                }
            }
        }

        /// <summary>
        /// Flags a StateMappings element only when both type and asm are absent. An element that
        /// carries just one of them is not treated as obsolete, by this method or by the fix.
        /// </summary>
        public static bool CheckDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            /*
                <StateMappings>
                    <m xmlns="http://dev.jalmedor.eu/scada/basic-props">
                        <s and="12" out="1" set="" text="panel_brightness__Max__stable" />
                    </m>
                </StateMappings>
             */

            var hasObsoleteTags = dpTableTemplateDocument.Descendants().Where(element => element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase) &&
                                                                                         SolutionValidatorHelpers.GetAttributeByInvariantName(element, "type") == null &&
                                                                                         SolutionValidatorHelpers.GetAttributeByInvariantName(element, "asm") == null).Any();

            return hasObsoleteTags;
        }

        public static bool FixDpTableTemplate(XDocument dpTableTemplateDocument)
        {
            var result = false;

            /*
                <StateMappings>
                    <m xmlns="http://dev.jalmedor.eu/scada/basic-props">
                        <s and="12" out="1" set="" text="panel_brightness__Max__stable" />
                    </m>
                </StateMappings>
             */

            var resultElements = (from element in dpTableTemplateDocument.Descendants()
                                  where element.Name.LocalName.Equals("StateMappings", StringComparison.InvariantCultureIgnoreCase) &&
                                        SolutionValidatorHelpers.GetAttributeByInvariantName(element, "type") == null &&
                                        SolutionValidatorHelpers.GetAttributeByInvariantName(element, "asm") == null
                                  select element).ToArray();

            foreach (var resultElement in resultElements)
            {
                // Adding an attribute that already exists would throw InvalidOperationException.
                // The filter above guarantees that neither is present.
                resultElement.Add(new XAttribute("type", ScadaStateMappingsFullName.Value));
                resultElement.Add(new XAttribute("asm", ScadaStateMappingsAssemblyName.Value));

                // Set for every selected StateMappings element, even one without an m child.
                result = true;

                // Only the element the helper returns under the name m is converted. The namespace
                // change is applied to it first, then to each of its direct s children.
                var stateMappingsElements = SolutionValidatorHelpers.GetElementByInvariantName(resultElement, "m");

                if (stateMappingsElements != null)
                {
                    SolutionValidatorHelpers.FixXElementNameNamespace(stateMappingsElements, BasicPropsNamespace, "http://dev.jalmedor.eu/shark-ide-2");

                    // Unlike the other name checks here, s is compared exactly, so an entry named
                    // S is not converted.
                    var entryElements = stateMappingsElements.Elements().Where(element => element.Name.LocalName == "s").ToArray();

                    foreach (var entryElement in entryElements)
                    {
                        SolutionValidatorHelpers.FixXElementNameNamespace(entryElement, BasicPropsNamespace, "http://dev.jalmedor.eu/shark-ide-2");

                        // When the helper finds an element named and for this entry, its value is
                        // copied into an attribute of the same name, replacing any existing and
                        // attribute. nop and text below follow the same rule.
                        var andAttribute = SolutionValidatorHelpers.GetElementByInvariantName(entryElement, "and");
                        if (andAttribute != null)
                        {
                            entryElement.SetAttributeValue("and", andAttribute.Value);
                        }

                        var nopAttribute = SolutionValidatorHelpers.GetElementByInvariantName(entryElement, "nop");
                        if (nopAttribute != null)
                        {
                            entryElement.SetAttributeValue("nop", nopAttribute.Value);
                        }

                        var textAttribute = SolutionValidatorHelpers.GetElementByInvariantName(entryElement, "text");
                        if (textAttribute != null)
                        {
                            entryElement.SetAttributeValue("text", textAttribute.Value);
                        }

                        // Runs only after the three values have been read, since removing the
                        // child nodes first would discard them. It also removes any text content
                        // of the entry, while its attributes remain.
                        entryElement.RemoveNodes();
                    }
                }
            }

            // True whenever at least one StateMappings element was selected.
            return result;
        }
    }
}
