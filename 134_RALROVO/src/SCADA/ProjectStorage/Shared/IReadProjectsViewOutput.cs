/*
 * Output of a projects read, holding the returned project views as a sequence.
 */
using System.Collections.Generic;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
 public interface IReadProjectsViewOutput
 {
  IEnumerable<IProjectMessageView> Projects { get; }
 }
}
