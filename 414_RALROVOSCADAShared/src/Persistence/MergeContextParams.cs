/*
 * Holds the data part name and source flag passed to a merge.
 */
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Persistence
{
  public class MergeContextParams
  {
    public string DataPartName;
    public bool SourceIsDataPA;
  }
}
