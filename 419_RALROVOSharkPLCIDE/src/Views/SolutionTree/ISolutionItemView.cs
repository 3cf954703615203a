/*
 * Describes one node of the solution tree as a view model that combines many capability
 * interfaces. These cover hierarchy, ordering, selection, copy and paste, deletion, hiding,
 * expansion and commands, along with a display name, icons and an inline rename state.
 */
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    public interface ISolutionItemView : IViewModel, IChild<object>, ITreeOrder<object>,
        IFlatViewItem<ISolutionItemView, SolutionDocumentView>,
        ICommandable, ISelectable, ICopyPaste, IDeletable, IGuiContextProvider, IHiddeable,  ILocallyCommandable,
        IExpandable, IFocusSelectOnLoad, IAutomationIdentifiable
    {
        string Name { get; }
        string EditName { get; set; }
        BitmapSource Icon { get; }
        BitmapSource OverlayIcon { get; }

        SolidColorBrush IconColorOverlay { get; }

        bool EditNameMode { get; }

        /// <summary>
        /// Returns the children as general IViewModel instances rather than as ISolutionItemView.
        /// </summary>
        System.Collections.Generic.IEnumerable<IViewModel> GetChildrenViews();
    }
}
