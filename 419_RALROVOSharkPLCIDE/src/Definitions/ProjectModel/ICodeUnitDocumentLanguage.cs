using System.ComponentModel.Composition;
using System.IO;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	/// <summary>
	/// Each implementation is exported through MEF automatically by way of InheritedExport.
	/// </summary>
	[InheritedExport]
	public interface ICodeUnitDocumentLanguage
	{
		string Name { get; }
		/// <summary>
		/// Creates document
		/// </summary>
		ICodeUnitDocument CreateDocument(Item codeUnit);
		/// <summary>
		/// Detects, whether specified data can hold code written in this language.
		/// </summary>
		bool GetCanBeCreatedFrom(StreamReader text);
		/// <summary>
		/// Reads the stream, so the caller may need to reset it before reading it again.
		/// </summary>
		CodeUnitKind GetKind(StreamReader text);
	}
}
