/*
 * View model of one replicate target. It can be activated, selected and commanded, and it carries
 * a settable value status and communication flag. IsEditable has only a getter.
 */
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    interface IReplicateTargetView : IViewModel, IActivable, INotifyPropertyChanged, ISelectable, IGuiContextProvider, IChild<object>, ILocallyCommandable, ICommandable
    {
        ValueStatus Status { get; set; }

        bool IsEditable { get; }

        bool CommEnabled { get; set; }
    }
}
