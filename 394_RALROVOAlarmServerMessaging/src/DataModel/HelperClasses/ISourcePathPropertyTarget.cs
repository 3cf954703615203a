/*
 * Marks a data model that holds a tree id and a path.
 */
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.HelperClasses
{
  /// <summary>
  /// ISourcePathPropertyTarget
  /// </summary>
  interface ISourcePathPropertyTarget : IDataModel
  {
    string TreeId { get; set; }
    string Path { get; set; }
  }
}
