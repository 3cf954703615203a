/*
 * Describes one node of an alarm tree, with property change notification. Each node has the
 * variable it reflects, its child nodes and the controller item it belongs to.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.ExecutableImage.Variables;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    public interface IAlarmInfoItem : System.ComponentModel.INotifyPropertyChanged
    {
        VariableModel VariableModel { get; }

        /// <summary>
        /// Children share this interface, so nodes nest to any depth.
        /// </summary>
        IObservableList<IAlarmInfoItem> Children { get; }

        Item ParentController { get; }
    }
}
