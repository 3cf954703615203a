/*
 * Marks a data model carrying two State values, one for active bits and one for non-active bits.
 */
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.DataModel;
using RALROVO.Core.Access.Tree;

namespace RALROVO.AlarmServer.Messaging.DataModel.HelperClasses
{
  /// <summary>
  /// IStatePropertyTarget
  /// </summary>
  public interface IStatePropertyTarget : IDataModel
  {
    State ActiveBits { get; set; }
    State NonActiveBits { get; set; }
  }
}
