/*
 * Finds DeviceExtension elements declared with the serial port extension type from the Hw
 * definitions assembly and points them at the SolutionModel type in the Solution assembly.
 * DetectIssue collects these elements into m_ChangesNeeded, replacing any earlier list. FixIssue
 * rewrites the type and asm attributes of the collected elements.
 */
using RALROVO.Core.Gettext;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
	public class SerialPortDeviceExtensionFixSolutionValidatorTask : SolutionValidatorTask
	{
		public static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

		private List<XElement> m_ChangesNeeded = new();

		private SerialPortDeviceExtensionFixSolutionValidatorTask()
		{ }

		public static SolutionValidatorTask Create()
		{
			return new SerialPortDeviceExtensionFixSolutionValidatorTask();
		}

		public override void DetectIssue(XDocument solutionDocument, string fileName)
		{
			this.IssueDetected = false;
			this.Message = null;
			this.m_ChangesNeeded = new();

			// Element and attribute names are matched by local name ignoring case, but the type
			// and asm values must match exactly.
			IEnumerable<XElement> xElements = solutionDocument.Descendants().Where(d => d.Name.LocalName.ToLowerInvariant() == "deviceextension");
			foreach (XElement xElement in xElements)
			{
				XAttribute xAttribute = xElement.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "type");
				if (xAttribute != null)
				{
					XAttribute xAttribute2 = xElement.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "asm");
					if (xAttribute2 != null && xAttribute.Value == "RALROVO.SharkPLC.IDE.Definitions.Hw.SerialPortDeviceExtension" && xAttribute2.Value == "RALROVO.SharkPLC.IDE.Definitions.Hw.Base")
					{
						this.m_ChangesNeeded.Add(xElement);
					}
				}
			}
			IssueDetected = this.m_ChangesNeeded.Count > 0;
			// Message is an empty string, not null, when nothing was found.
			this.Message = (this.IssueDetected ? GT._("Devices with serial port extensions have to be automatically fixed.") : "");
		}

		public override void FixIssue(XDocument solutionDocument, string fileName)
		{
			for (var i = 0; i < this.m_ChangesNeeded.Count; i++)
			{
				var xelement = this.m_ChangesNeeded[i];
				// Here the attributes are looked up by exact name with no namespace, unlike the
				// case-insensitive search in DetectIssue, and a missing attribute is simply
				// skipped.
				var xattribute = xelement.Attributes(XName.Get("type")).FirstOrDefault();
				if (xattribute != null)
				{
					xattribute.Value = "RALROVO.SharkPLC.IDE.Definitions.SolutionModel.SerialPortDeviceExtension";
				}
				xattribute = xelement.Attributes(XName.Get("asm")).FirstOrDefault();
				if (xattribute != null)
				{
					xattribute.Value = "RALROVO.SharkPLC.IDE.Solution";
				}
			}
		}
	}
}
