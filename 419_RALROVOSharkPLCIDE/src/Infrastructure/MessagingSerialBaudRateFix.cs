/*
 * Finds GSM alarm channel parameter blocks in a solution document whose baud rate is a bare number
 * rather than a CBR_-prefixed name, and rewrites those values. DetectIssue collects the baudrate
 * elements into m_ChangesNeeded and sets IssueDetected and Message. FixIssue then edits only those
 * collected elements, so it must follow a DetectIssue call on the same document. Standard numbers
 * gain the CBR_ prefix, and any other value becomes CBR_9600.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    /// <summary>
    /// This solution validator task detects usage of GSM channel configuration with not standard baudrate.
    /// </summary>
    public class MessagingSerialBaudRateFix : SolutionValidatorTask
    {
		public static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

		/// <summary>
		/// Baudrate elements found by the latest DetectIssue run. The list is replaced on each run,
		/// so FixIssue acts only on the last detection.
		/// </summary>
		private List<XElement> m_ChangesNeeded = new();

        private MessagingSerialBaudRateFix() : base() { }

        public static SolutionValidatorTask Create()
        {
            return new MessagingSerialBaudRateFix();
        }

        /// <summary>
        /// Matches the exact text against ten common rates. "9600" passes, but " 9600" or "9600.0"
        /// does not, so such values are treated as non-standard.
        /// </summary>
        private bool IsStandardBaudRate(string value)
        {
            switch (value)
            {
                case "300":
                case "600":
                case "1200":
                case "2400":
                case "4800":
                case "9600":
                case "19200":
                case "38400":
                case "57600":
                case "115200":
                    return true;
                default:
                    return false;
            }
        }

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
			this.IssueDetected = false;
            this.Message = null;
			this.m_ChangesNeeded = new();

			var nonStandard = false;

            // Element and attribute names are matched by local name, ignoring case and namespace,
            // while the type and asm values below must match exactly.
            var configs = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "channelparameters");
            foreach (var config in configs)
            {
                var type = config.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "type");
                if (type != null)
                {
                    var asm = config.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "asm");
                    if (asm != null && type.Value == "RALROVO.SharkPLC.IDE.Definitions.SolutionModel.AlarmChannelGsmParameters" && asm.Value == "RALROVO.SharkPLC.IDE.Solution")
                    {
                        // Only the first baudrate descendant of each parameter block is inspected.
                        var baudRateElement = config.Descendants().FirstOrDefault(d => d.Name.LocalName.ToLowerInvariant() == "baudrate");
                        if (baudRateElement != null)
                        {
                            var baudRate = baudRateElement.Value;

                            // Values that already start with CBR_ count as converted and are left
                            // out, which keeps a second run from finding them again.
                            if (!baudRate.StartsWith("CBR_"))
                            {
                                // Once any non-standard value is seen the flag stays true, and it
                                // only changes which message is shown; for example "14400" sets it
                                // and "19200" does not.
                                nonStandard |= !IsStandardBaudRate(baudRate);
                                this.m_ChangesNeeded.Add(baudRateElement);
                            }
                        }
                    }
                }
            }

            this.IssueDetected = this.m_ChangesNeeded.Count > 0;

            if (this.IssueDetected)
			{
                if (nonStandard)
			    {
                    this.Message = GT._("Baudrate definition for GSM channel will be automatically corrected. Some channels have set non-standard baudrate and will be reseted to default value.");
                }
                else 
			    {
                    this.Message = GT._("Baudrate definition for GSM channel will be automatically corrected.");
                }
			}
            else
            {
                this.Message = "";
            }
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            for (var i = 0; i < this.m_ChangesNeeded.Count; i++)
            {
                var baudrateElement = this.m_ChangesNeeded[i];
                var value = baudrateElement.Value;

                // Try to evaluate to BaudRate enum
                if (!value.StartsWith("CBR_"))
                {
                    // For example "19200" becomes "CBR_19200", while "14400" is replaced by
                    // "CBR_9600".
                    if (IsStandardBaudRate(value))
                    {
                        baudrateElement.Value = "CBR_" + value;
                    }
                    else
                    {
                        // If default enum value is fetched, it would use non-standard value and set this baud-rate to default
                        baudrateElement.Value = "CBR_9600";
                    }
                }
            }
        }
    }
}
