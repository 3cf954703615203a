/*
 * Carries the sequence of project views returned by a project read.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
	public interface IReadProjectsViewOutput
	{
		IEnumerable<IProjectMessageView> Projects { get; }
	}
}
