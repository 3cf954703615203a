/*
 * A persistent document for a code unit, exposing the solution Item that is its parent.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	public interface ICodeUnitDocument : IPersistentDocument
	{
		RALROVO.ApplicationModel.Infrastructure.Document.Item Parent { get; }
	}
}
