/*
 * Finds and rewrites terminalAssignedController elements in a solution XML document. Both methods
 * walk the same path: every terminal element at any depth, its first items child, each
 * terminalChannel in it, and that channel's first items child. All names are matched by local name
 * only, ignoring case and namespace. DetectIssue sets IssueDetected and a message when any
 * terminalAssignedController sits there. FixIssue renames each one to terminalAssignedDevice and
 * renames its ControllerReference child. Instances come only from Create.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class TerminalAssignedControllerRefactorFix : SolutionValidatorTask
    {
        /// <summary>
        /// Private so that Create is the only way to obtain an instance.
        /// </summary>
        private TerminalAssignedControllerRefactorFix()
        {

        }

        public static SolutionValidatorTask Create()
        {
            return new TerminalAssignedControllerRefactorFix();
        }


        public override void DetectIssue(XDocument solutionDocument, String fileName)
        {
            // Both results are reset first, so a reused instance never carries over the outcome of
            // an earlier document.
            IssueDetected = false;
            Message = null;
            // Local-name matching means "Terminal" or a terminal in any namespace counts too;
            // ToArray takes the list of terminals before the inner loops run.
            foreach (XElement terminal in solutionDocument.Descendants().Where(d => d.Name.LocalName.Equals("terminal", StringComparison.InvariantCultureIgnoreCase)).ToArray())
            {
                // Only the first items child is looked at; any later items element under the same
                // terminal is ignored.
                XElement terminalItems = terminal.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("items", StringComparison.InvariantCultureIgnoreCase));
                if (terminalItems != null)
                {
                    foreach (var terminalChannel in terminalItems.Elements().Where(el => el.Name.LocalName.Equals("terminalChannel", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        XElement terminalChannelItems = terminalChannel.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("items", StringComparison.InvariantCultureIgnoreCase));
                        if (terminalChannelItems != null)
                        {
                            // The scan continues after a hit, but later hits only set the same
                            // flag again, so the outcome is unchanged.
                            bool anyDepractedTerminalAssignedDevices = terminalChannelItems.Elements().Any(el => el.Name.LocalName.Equals("terminalAssignedController", StringComparison.InvariantCultureIgnoreCase));
                            if (anyDepractedTerminalAssignedDevices)
                            {
                                IssueDetected = true;
                            }
                        }
                    }
                }
            }

            if (IssueDetected)
            {
                // The message is set only after the whole document has been scanned, and only when
                // at least one element was found; otherwise it stays null.
                Message = "Depracted 'TerminalAssignedController' item was detected, IDE will convert it to the new 'TerminalAssignedDevice' item.".GT();
            }
        }

        /// <summary>
        /// Renamed elements and children are placed in this namespace, whatever namespace the
        /// original element had.
        /// </summary>
        static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        /// <summary>
        /// Does not read IssueDetected; on a document with no terminalAssignedController elements
        /// it walks the tree and changes nothing.
        /// </summary>
        public override void FixIssue(XDocument solutionDocument, String fileName)
        {
            foreach (XElement terminal in solutionDocument.Descendants().Where(d => d.Name.LocalName.Equals("terminal", StringComparison.InvariantCultureIgnoreCase)).ToArray())
            {
                XElement terminalItems = terminal.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("items", StringComparison.InvariantCultureIgnoreCase));
                if (terminalItems != null)
                {
                    foreach (var terminalChannel in terminalItems.Elements().Where(el => el.Name.LocalName.Equals("terminalChannel", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        XElement terminalChannelItems = terminalChannel.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("items", StringComparison.InvariantCultureIgnoreCase));
                        if (terminalChannelItems != null)
                        {
                            // ToList collects every match before the first rename. Because
                            // renaming changes the name that the filter tests, the matches must be
                            // taken up front.
                            foreach (var terminalAssignedController in terminalChannelItems.Elements().Where(el => el.Name.LocalName.Equals("terminalAssignedController", StringComparison.InvariantCultureIgnoreCase)).ToList())
                            {
                                // A type attribute, if present, is overwritten with the new name;
                                // an element without one gets none added.
                                var type = terminalAssignedController.Attribute("type");
                                if (type != null)
                                {
                                    type.Value = "terminalAssignedDevice";
                                }

                                terminalAssignedController.Name = DefaultNamespace + "terminalAssignedDevice";

                                // The ControllerReference child gets the short name of the
                                // DeviceReference property, in the same namespace. The reference
                                // is then stored under the name that property uses.
                                XElement controllerReferenceElement = terminalAssignedController.Elements().FirstOrDefault(el => el.Name.LocalName.Equals("ControllerReference", StringComparison.InvariantCultureIgnoreCase));
                                if (controllerReferenceElement != null)
                                {
                                    controllerReferenceElement.Name = DefaultNamespace + TerminalAssignedDeviceProperties.DeviceReference.ShortName;
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
