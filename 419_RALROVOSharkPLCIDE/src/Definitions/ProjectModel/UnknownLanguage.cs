/*
 * Fallback language named "unknown": it accepts any text without reading the stream, classifies it
 * as Mixed, and creates an UnknownDocument for the given code unit.
 */
using System.IO;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	class UnknownLanguage : ICodeUnitDocumentLanguage
	{
		#region ICodeUnitDocumentLanguage Members
		public string Name
		{
			get { return "unknown"; }
		}

		public ICodeUnitDocument CreateDocument(Item codeUnit)
		{
			return new UnknownDocument(codeUnit);
		}

		public bool GetCanBeCreatedFrom(StreamReader text)
		{
			return true;
		}

		public CodeUnitKind GetKind(StreamReader text)
		{
			return CodeUnitKind.Mixed;
		}
		#endregion
	}
}
