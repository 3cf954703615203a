using System;

using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views
{
  /// <summary>
  /// This interface will be implemented by document views (e.g. 'Watch Window')
  /// </summary>
  public interface IAddToWatch
  {
    /// <summary>
    /// If active view and target are valid, the variable is returned with the plc,
    /// otherwise false is returned.
    /// </summary>
    /// <param name="variableModel">The variable </param>
    /// <param name="plc">The plc</param>
    /// <returns>True if the active view and target are valid(result is usable) <br/>
    /// otherwise false (result is unusable)</returns>
    Boolean TryGetVariableWithPlc(
      out VariableModel variableModel,
      out Item plc);
  }
}
