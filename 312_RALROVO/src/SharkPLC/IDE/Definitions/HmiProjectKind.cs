/*
 * Tells whether an HMI item is a full project or a library.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public enum HmiProjectKind
	{
		Project,
		Library
	}
}
