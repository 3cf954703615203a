using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Written from its callers: one style of a styles document in its editor, shown by the
    /// preview of its gadget type (<see cref="PreviewGadget"/>); the property grid edits that
    /// gadget's values as the style's.
    /// </summary>
    public class GadgetStylePreviewView : ModelViewModel<GadgetStyle>, IChild<object>
    {
        public GadgetStylePreviewView(GadgetStyle style, object parent)
            : base("editor", style)
        {
            ParentInfo = new ParentInfo<object> { Parent = parent };
            Preview = new DefaultGadgetPreviewView(style.PreviewGadget, this);
        }

        public IParentInfo<object> ParentInfo { get; }

        public GadgetBase PreviewGadget => WrappedItem.PreviewGadget;

        public DefaultGadgetPreviewView Preview { get; }

        public string Name => WrappedItem.Name;
    }

    /// <summary>
    /// Written from its callers: the editor of a styles document. Its children are the previews of
    /// its styles; a dropped gadget type gets a new style (made from the default version of that
    /// type's style) unless the document holds one already, and the rubber band replaces the
    /// selection.
    /// </summary>
    public class GadgetStylesEditorView : ListViewModelBase<GadgetStylePreviewView>, ILocallyCommandable
    {
        private readonly System.IDisposable m_StylesSubscription;
        private ScrollViewer m_PreviewScrollViewer;

        public GadgetStylesEditorView(GadgetStyles styles)
        {
            Styles = styles;
            foreach (var style in styles.Styles)
                Children.Add(new GadgetStylePreviewView(style, this));
            m_StylesSubscription = styles.Styles.AddCollectionChangedHandler(
                added => Children.Add(new GadgetStylePreviewView(added, this)),
                removed => Children.Remove(Children.FirstOrDefault(c => c.WrappedItem == removed)),
                () => { });
            CommandList.AddRange(new[]
            {
                new RoutedCommandModel<IEnumerable>(GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle, AddStyles, CanAddStyles),
                new RoutedCommandModel<IEnumerable>(GadgetStylesEditorCommands.UpdateSelection, UpdateSelection, _ => true),
            });
        }

        public GadgetStyles Styles { get; }

        public string Name => Styles.ParentItem?.GetName();

        public void AttachToPreviewScrollViewer(ScrollViewer scrollViewer) => m_PreviewScrollViewer = scrollViewer;

        private bool CanAddStyles(IEnumerable definitions) =>
            definitions != null && definitions.OfType<HmiGraphicGadgetDefinition>().Any(d => !HasStyleFor(d.TypeId));

        private bool HasStyleFor(string typeId) =>
            Styles.Styles.Any(s => string.Equals(s.GadgetType, typeId, System.StringComparison.InvariantCultureIgnoreCase));

        private void AddStyles(IEnumerable definitions)
        {
            foreach (var definition in definitions.OfType<HmiGraphicGadgetDefinition>().Where(d => !HasStyleFor(d.TypeId)).ToList())
            {
                var style = new GadgetStyle(Styles) { GadgetType = definition.TypeId };
                GadgetStyleManager.Current.InitNewStyleFromDefaultVersion(style);
                Styles.Styles.Add(style);
                var view = Children.FirstOrDefault(c => c.WrappedItem == style);
                if (view != null)
                    view.IsSelected = true;
            }
        }

        /// <summary>Selects exactly the given previews (none for null).</summary>
        private void UpdateSelection(IEnumerable items)
        {
            var selected = new HashSet<object>((items ?? new object[0]).Cast<object>());
            foreach (var child in Children)
                child.IsSelected = selected.Contains(child) || selected.Contains(child.WrappedItem);
        }

        public void Dispose() => m_StylesSubscription?.Dispose();
    }
}
