/*
 * List view over replicate targets. It holds an observable Targets list and a settable editable
 * flag, and offers calls to enable selection and to reset the children's status.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    interface IReplicateTargetsListView : INotifyPropertyChanged, IChild<object>, ILocallyCommandable, ICommandable
    {
        bool IsEditable { get; set; }

        IObservableList<IReplicateTargetView> Targets { get; }

        void SelectionSetEnabled(bool value);

        void ResetChildrenStatus();
    }
}
