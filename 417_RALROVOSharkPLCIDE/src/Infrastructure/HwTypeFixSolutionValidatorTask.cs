/*
 * Scans a solution XML document for devices still using two listed internal-bus prototypes and
 * sets an issue flag and a translated message. DetectIssue resets both outputs, then walks each
 * controller element and, inside it, each device element that has a prototyperef descendant. It
 * compares the text of the first such prototyperef with the two names. Message is set only after
 * the scan has found at least one match.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class HwTypeFixSolutionValidatorTask : SolutionValidatorTask
    {
        private HwTypeFixSolutionValidatorTask()
        { }

        public static SolutionValidatorTask Create()
        {
            return new HwTypeFixSolutionValidatorTask();
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            // Both outputs are reset on every call, so a result left over from an earlier document
            // cannot carry into this one.
            IssueDetected = false;

            Message = null;

            // Elements are matched by local name in lower case, so namespace prefixes and letter
            // case are ignored; for example, <Controller> and <CONTROLLER> both match.
            var controllers = (from d in solutionDocument.Descendants() where d.Name.LocalName.ToLowerInvariant() == "controller" select d).ToArray();
            foreach (var controller in controllers)
            {
                var corruptDevices = (from d in controller.Descendants() where d.Name.LocalName.ToLowerInvariant() == "device" && d.Descendants().Any(d2 => d2.Name.LocalName.ToLowerInvariant() == "prototyperef") select d).ToArray();
                foreach (var device in corruptDevices)
                {
                    // Only the first prototyperef under the device is read, and it is compared in
                    // lower case; for example, "UplcInternalBus.Generic..0" matches the second
                    // name.
                    var prototypeRef = (from d in device.Descendants() where d.Name.LocalName.ToLowerInvariant() == "prototyperef" select d).FirstOrDefault();
                    if (prototypeRef != null)
                    {
                        string value = prototypeRef.Value.ToLowerInvariant();
                        if (value == "uplcinternalbus.uplc-bus.mark150.1" || value == "uplcinternalbus.generic..0")
                        {
                            IssueDetected = true;
                        }
                    }
                }
            }
            if (IssueDetected)
            {
                Message = GT._("Unsupported versions of device prototypes are used in the solution. Such devices must be manually replaced by suitable devices from the current HW library.");
            }
        }


        public override void FixIssue(XDocument solutionDocument, string fileName)
        {

        }
    }
}
