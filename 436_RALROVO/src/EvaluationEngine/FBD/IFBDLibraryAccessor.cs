/*
 * Contract for an enumerable block library with a name and Guid that looks up block descriptions
 * and creates nodes by type name.
 */
using System;
using System.Collections;

namespace RALROVO.EvaluationEngine.FBD {
	public interface IFBDLibraryAccessor : IEnumerable {
		string LibraryName { get; }
		Guid LibraryGUID { get; }

		FBDDescription GetFBD (string group, string name);
		FBDDescription GetFBD (FunctionNode node);
		FunctionNode CreateNode (string type_name, Guid guid);
		}
	}
