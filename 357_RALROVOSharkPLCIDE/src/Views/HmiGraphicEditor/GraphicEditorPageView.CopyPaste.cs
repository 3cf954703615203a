/*
 * Copy, paste, page-property notification and background-image handling for a graphic editor page
 * view. Copy returns a GadgetCopyPasteHelper when gadgets are selected, or a GraphicPageSerializer
 * for the whole page when none are. Paste accepts a single GadgetBase or a GadgetCopyPasteHelper.
 * It adapts the gadgets, recreates their resources, adds ungrouped gadgets and whole groups, then
 * moves them relative to the cursor and selects them. OnPasted handles a whole-page paste: it
 * adapts gadgets, matches the page size to its parent item, remaps resource references and gives
 * pasted groups fresh ids. Model property changes are forwarded as view notifications, and
 * background changes rebuild a lazily created image element.
 */
using RALROVO.ApplicationModel;
using ActivableActionDisposable = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.ActivableActionDisposable;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using System.Windows.Input;

    public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>, IGraphicEditorPageView
    {
        /// <summary>
        /// Turns model property names into the view's own notifications. A Height change also
        /// raises HeaderHeight, and either background-image property refreshes the background image
        /// element instead of raising a notification.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            if (propertyName.Equals(GraphicEditorPageBaseProperties.TitleProperty.Name))
            {
                RaisePropertyChanged("Title");
            }

            if (propertyName.Equals(GraphicEditorPageProperties.GridSizeProperty.Name))
            {
                RaisePropertyChanged("GridSize");
            }

            if (propertyName.Equals(GraphicEditorPageProperties.BackgroundProperty.Name))
            {
                RaisePropertyChanged("Background");
            }

            if (propertyName.Equals(GraphicEditorPageProperties.BackgroundImageSourceProperty.Name))
            {
                UpdateBackgroundImage();
            }

            if (propertyName.Equals(GraphicEditorPageProperties.BackgroundImageStretchProperty.Name))
            {
                UpdateBackgroundImage();
            }

            if (propertyName.Equals(GraphicEditorPageBaseProperties.HeightProperty.Name))
            {
                RaisePropertyChanged("Height");
                RaisePropertyChanged("HeaderHeight");
            }

            if (propertyName.Equals(GraphicEditorPageBaseProperties.WidthProperty.Name))
            {
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// A change to the parent item's header-height percentage is handled as a Height change, so
        /// both Height and HeaderHeight are raised again.
        /// </summary>
        private void OnParentItemPropertyChanged(RALROVO.ApplicationModel.Infrastructure.Document.Item parentItem, string propertyName)
        {
            if (propertyName.Equals(HmiGraphicTemplateItemProperties.HeaderHeightPctProperty.Name))
            {
                OnWrappedItemPropertyChanged(GraphicEditorPageBaseProperties.HeightProperty.Name);
            }
        }

        /// <summary>
        /// Adds a new gadget of the definition's type at (x, y) and selects it. propsToInitDirectly
        /// may be null; when given, its keys are handed to the initializer and each value is then
        /// written straight onto the gadget.
        /// </summary>
        public void CreateGadgetInstance(HmiGraphicGadgetBaseDefinition definition, 
            int x, int y, 
            Dictionary<PropertyDefinitionBase, object> propsToInitDirectly=null)
        {
            // The editor's current styles are used, or the style manager's defaults when the
            // editor has none. They stay active for the whole creation, including default
            // initialisation.
            using (new HmiGraphicStyleContext(Editor.CurrentStyles ?? GadgetStyleManager.Current.DefaultStyles))
            {
                // Tworzy nowy gadget i dodaje go do edytora
                GadgetBase gadget = new GadgetBase(definition.TypeId);

                if (CanAddGadget(gadget))
                {
                    WrappedItem.Gadgets.Add(gadget);

                    // Ustawia domyślne wartości. W tym kroku nie tworzone są jeszcze proxy dla LibraryPropertyDefinition.
                    HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(gadget, propsToInitDirectly?.Keys, null);

                    if (propsToInitDirectly != null)
                    {
                        foreach (var kvp in propsToInitDirectly)
                        {
                            // Runs after default initialisation, so these values are the ones the
                            // gadget keeps.
                            kvp.Key.Set(gadget, kvp.Value);
                        }
                    }

                    // Ustawia pozycję gadgetu
                    GadgetProperties.LeftProperty.Set(gadget, x);
                    // Position is written before ArrangeGadget so that arranging acts on the
                    // requested coordinates, not on defaults.
                    GadgetProperties.TopProperty.Set(gadget, y);

                    // Blokuje ew. elementy poza obszarem edytora. Wyroównuje do siatki.
                    WrappedItem.ArrangeGadget(gadget);

                    // Zaznacza nowy gadget
                    var gadgetView = Gadgets.FirstOrDefault(g => g.WrappedItem == gadget);
                    if (gadgetView != null)
                    {
                        gadgetView.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only a null gadget is rejected; every other gadget can be added.
        /// </summary>
        public bool CanAddGadget(GadgetBase gadget)
        {
            if (gadget == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the background image element on first use and keeps it in sync afterwards. It is
        /// a non-selectable image gadget at (0,0), sized to the page, with ZIndex 1. The element is
        /// in BackgroundElements only while a source is set. The IndexOf check keeps it from being
        /// added twice.
        /// </summary>
        private void UpdateBackgroundImage()
        {
            if (m_Part_BackgroundImage == null)
            {
                GadgetBase imgG = new GadgetBase("image");
                imgG.ParentPage = WrappedItem;
                GadgetProperties.LeftProperty.Set(imgG, 0);
                GadgetProperties.TopProperty.Set(imgG, 0);
                GadgetProperties.WidthProperty.Set(imgG, Width);
                GadgetProperties.HeightProperty.Set(imgG, Height);
                GadgetProperties.StretchProperty.Set(imgG, BackgroundImageStretch);
                GadgetProperties.SourceProperty.Set(imgG, BackgroundImageSource);
                GadgetProperties.NameProperty.Set(imgG, BACKGROUND_IMAGE_GADGET);
                GadgetProperties.CanBeSelectedProperty.Set(imgG, false);
                GadgetProperties.ZIndexProperty.Set(imgG, 1);

                m_Part_BackgroundImage = new ImageGadgetView(imgG, this);
            }

            var src = BackgroundImageSource;
            if (src != null)
            {
                if (BackgroundElements.IndexOf(m_Part_BackgroundImage) == -1)
                {
                    BackgroundElements.Add(m_Part_BackgroundImage);
                }
            }
            else
            {
                BackgroundElements.Remove(m_Part_BackgroundImage);
            }

            // Size, stretch and source are pushed to the view on every call, because the backing
            // gadget's properties are only set when it is first created.
            m_Part_BackgroundImage.Width = Width;
            m_Part_BackgroundImage.Height = Height;
            m_Part_BackgroundImage.Stretch = BackgroundImageStretch;
            m_Part_BackgroundImage.Source = src;
        }

        private void UpdateBackground()
        {
            UpdateBackgroundImage();
        }

        /// <summary>
        /// Hands out one shared disposable while it exists and captures it again on each call. The
        /// action given to it clears the field, so once that action runs, the next call builds a
        /// new instance.
        /// </summary>
        private IDisposable SupressViewUpdate()
        {
            if (m_SupressViewUpdate == null)
            {
                m_SupressViewUpdate = new ActivableActionDisposable(() => m_SupressViewUpdate = null);
            }

            m_SupressViewUpdate.Capture();
            return m_SupressViewUpdate;
        }

        /// <summary>
        /// Only the two payload kinds that Paste handles are accepted.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
        {
            return ((o is GadgetBase) || (o is GadgetCopyPasteHelper));
        }

        /// <summary>
        /// A single GadgetBase is added, initialised with defaults, arranged and selected. A
        /// GadgetCopyPasteHelper goes through adapt, resources, grouping and repositioning steps,
        /// in that order.
        /// </summary>
        public void Paste(IRalrovoSerializable o)
        {
            if (o is GadgetBase)
            {
                // Clears the old selection so that only the pasted gadget ends up selected.
                SelectAllGadgets(false);

                // Dodanie gadgetu
                using (new HmiGraphicStyleContext(m_Editor.CurrentStyles ?? GadgetStyleManager.Current.DefaultStyles))
                {
                    if (CanAddGadget(o as GadgetBase))
                    {
                        WrappedItem.Gadgets.Add(o as GadgetBase);

                        // Ustawia domyślne wartości. W tym kroku nie tworzone są jeszcze proxy dla LibraryPropertyDefinition.
                        HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(o as GadgetBase, null, null);

                        // Blokuje ew. elementy poza obszarem edytora. Wyroównuje do siatki.
                        WrappedItem.ArrangeGadget(o as GadgetBase);

                        // Zaznacza nowy gadget
                        var gadgetView = Gadgets.FirstOrDefault(g => g.WrappedItem == o);
                        if (gadgetView != null)
                        {
                            gadgetView.IsSelected = true;
                        }
                    }
                }
            }
            else if (o is GadgetCopyPasteHelper)
            {
                var copyPasteHelper = o as GadgetCopyPasteHelper;

                // Dodanie gadgetów

                // Każdy gadget musi być dodany (wykonane AdaptPastedGadget) dokładnie raz.
                foreach (var gadget in copyPasteHelper.Gadgets)
                {
                    // Runs for every gadget in the helper, including group children, before any of
                    // them is added to the page.
                    m_Editor.WrappedItem.AdaptPastedGadget(gadget, copyPasteHelper.AssociatedSourceReference);
                }

                // Odtworzenie resourców
                var resFolder = m_Editor.WrappedItem.ParentItem.ParentsFirstOrDefault("hmi_project")
                    .Children.FirstOrDefault(c => c.IsItem("hmi_resources_root_directory")) as Item;

                // Resources are recreated in the project's resources folder. When the returned map
                // is non-empty, the pasted gadgets' image references are moved to the new ids.
                var guidMap = HmiResourceInfo.RecreateResources(copyPasteHelper.ResourceInfo, resFolder);

                if ((guidMap != null) && (guidMap.Count > 0))
                {
                    HmiResourcesManager.Current.UpdateGadgetImages(guidMap, copyPasteHelper.Gadgets);
                }

                // Identyfikacja grup

                var groups = copyPasteHelper.Gadgets.GroupBy(g => GadgetProperties.ParentGroupIdProperty.Get(g)).ToDictionary(gr => gr.Key, gr => gr.ToList());

                // Gadgets are grouped by ParentGroupId, and Guid.Empty marks top-level ones. With
                // no top-level gadgets nothing is added, although adaptation and resource
                // recreation have already happened.
                if (!groups.ContainsKey(Guid.Empty))
                {
                    // bez >parentGroup=Guid.Empty< nie ma czego wklejać
                    return;
                }

                // wklejanie gadgetów bez parenta = niezgrupowanych
                foreach (var gadget in groups[Guid.Empty])
                {
                    // A grouping is added only if PasteGroupingGadget succeeds. That call first
                    // adds its children, recursively.
                    if (gadget.TypeId == "gadgetGrouping")
                    {
                        if (!PasteGroupingGadget(gadget, groups))
                        {
                            // nie udało się wkleić grupy, to nie wklejam jej dzieci
                            continue;
                        }
                    }

                    // tu wklejenie samego gadgetu
                    if (CanAddGadget(gadget))
                    {
                        WrappedItem.Gadgets.Add(gadget);
                    }
                }

                // (Ustawianie pozycji gadgetów)

                var pasted = Gadgets.Where(g => groups[Guid.Empty].Contains(g.WrappedItem)).ToList();

                if (pasted.Count == 0)
                {
                    return;
                }

                int minLeft = int.MaxValue;
                int minTop = int.MaxValue;

                IGraphicGadgetView minLeftGadget = null;
                IGraphicGadgetView minTopGadget = null;

                // The smallest Left and smallest Top can come from different gadgets. For example,
                // gadgets at (50,80) and (120,30) give minLeft 50 from the first and minTop 30
                // from the second.
                foreach (var g in pasted)
                {
                    int left = g.Left;
                    int top = g.Top;

                    if (left < minLeft)
                    {
                        minLeft = left;
                        minLeftGadget = g;
                    }

                    if (top < minTop)
                    {
                        minTop = top;
                        minTopGadget = g;
                    }
                }

                // Czy to działanie nastąpiło w wyniku komendy Paste lub Duplicate
                bool isPasteOrDupl = IsMouseOver;

                // Czy pozycje obiektów po wklejeniu wymagają update
                bool bDoLayoutUpdate = true;
                // When the workspace holds a true BoolMeta under PasteOnOriginalPositionKey,
                // positions are kept as copied and ArrangeGadget is skipped.
                if (CommandContext.CurrentWorkspace.TryGetValue(PasteOnOriginalPositionKey, out var meta) && meta is BoolMeta)
                {
                    //"Workspace" has to contain not null bool value which indicate is objects should be paste in original position
                    if (((BoolMeta)meta).Value)
                    {
                        bDoLayoutUpdate = false;
                        isPasteOrDupl = false;
                    }
                }

                // With the mouse over the page, the block's top-left corner moves to the cursor.
                // Continuing the example with the cursor at (200,100): (50,80) becomes (200,150)
                // and (120,30) becomes (270,100). Otherwise both offsets are zero and positions
                // are unchanged.
                Point offset = isPasteOrDupl ? CanvasCursorPosition : new Point(0, 0);

                int offsetLeft = minLeftGadget.Left;
                int offsetTop = minTopGadget.Top;

                if (!isPasteOrDupl)
                {
                    offsetLeft = 0;
                    offsetTop = 0;
                }

                SelectAllGadgets(false);

                foreach (var g in pasted)
                {
                    g.Left = (int) offset.X + g.Left - offsetLeft;
                    g.Top = (int) offset.Y + g.Top - offsetTop;

                    if (bDoLayoutUpdate)
                    {
                        WrappedItem.ArrangeGadget(g.WrappedItem);
                    }

                    g.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Finishes a whole-page paste. Gadgets are adapted to the source reference, and the page
        /// size is matched to the parent item's PageWidth/PageHeight. The background image and
        /// gadget image references are remapped through resourceGuidChanges, and grouping ids are
        /// regenerated.
        /// </summary>
        public void OnPasted(GraphicPageSerializer serializer, Dictionary<Guid, ItemReference> resourceGuidChanges)
        {
            var page = m_Editor.WrappedItem;

            // Mirrors are collected here, but the adapt step skips them, while the image and
            // group-id updates below still receive the full list.
            var gadgets = GetAllGadgets().Select(g => g.WrappedItem).ToList();

            foreach (var gadget in gadgets)
            {
                // GraphicGadgetMirror is not included in serializer:GraphicPageSerializer.GraphicGadgets
                if (!(gadget is GraphicGadgetMirror))
                {
                    page.AdaptPastedGadget(gadget, serializer.AssociatedSourceReference);
                }
            }

            // Updating: page dims and background-image
            {
                var parentItem = page.ParentItem;
                if (parentItem != null)
                {
                    var newWidth = WrappedItem.Width;
                    var newHeigth = WrappedItem.HeightWithHeader;

                    int param_PageWidth = HmiGraphicTemplateItemProperties.PageWidth.Get(parentItem);
                    int param_PageHeigth = HmiGraphicTemplateItemProperties.PageHeight.Get(parentItem);

                    // Width and HeightWithHeader are written only when they differ from the
                    // parent's values. The undo/redo suppression keeps these adjustments out of
                    // the undo history.
                    if (newHeigth != param_PageHeigth || newWidth != param_PageWidth)
                    {
                        using (new SuppressUndoRedoContext(GraphicEditorPageBaseProperties.WidthProperty.GetPropertyKey(WrappedItem)))
                        {
                            WrappedItem.Width = param_PageWidth;
                        }

                        using (new SuppressUndoRedoContext(GraphicEditorPageBaseProperties.HeightProperty.GetPropertyKey(WrappedItem)))
                        {
                            WrappedItem.HeightWithHeader = param_PageHeigth;
                        }
                    }
                }
            }


            // Adaptowanie: resource guid's,  background-image
            if (resourceGuidChanges != null && resourceGuidChanges.Count > 0)
            {
                // Adapting: backgroundImage
                ItemReference currBgImage = BackgroundImageSource;
                // The background image is swapped only when its current ItemId appears in the
                // change map. A page without a background image, or with an unmapped one, is left
                // as it is.
                if (currBgImage != null)
                {
                    if (resourceGuidChanges.TryGetValue(currBgImage.ItemId, out var newBgImageRef))
                    {
                        using (new SuppressUndoRedoContext(GraphicEditorPageProperties.BackgroundImageSourceProperty.GetPropertyKey(WrappedItem)))
                        {
                            GraphicEditorPageProperties.BackgroundImageSourceProperty.Set(WrappedItem, newBgImageRef);
                        }
                    }
                }

                //Dwa typy gadgetów erfują "AbstractImageGadgetProperties.Source" -> djpImage, mimicImage 
                HmiResourcesManager.Current.UpdateGadgetImages(resourceGuidChanges, gadgets);
            }

            // Grupy: jeżeli >GadgetGrouping< należy do skopiowanych gadgetów (a nie ma go na bieżącej stronie), trzeba nadać mu nowy Guid,
            // referowany przez >parentGroupId< jego wszystkich dzieci
            // Z uwagi na możliwość grupowania ze sobą gadgetów, zastosuję podejście rekurencyjne
            UpdateGadgetGroupIds(gadgets);
        }

        /// <summary>
        /// Gives every gadgetGrouping in the list a new Guid. Then any ParentGroupId pointing at
        /// one of the old ids is rewritten to the matching new id. Parent ids not found in the map,
        /// such as groups outside the list, are left unchanged. Two groupings with the same old Id
        /// would make Dictionary.Add throw.
        /// </summary>
        private void UpdateGadgetGroupIds(IEnumerable<GadgetBase> gadgets)
        {
            // przetwarzam tylko GadgetGrouping, znajdujące się w 'gadgets'
            Dictionary<Guid, Guid> oldToNewIds = new Dictionary<Guid, Guid>();

            foreach (var gadget in gadgets)
            {
                if (gadget.TypeId == "gadgetGrouping")
                {
                    var oldGrId = GadgetProperties.IdProperty.Get(gadget);
                    Guid newGrId = Guid.NewGuid();
                    oldToNewIds.Add(oldGrId, newGrId);

                    // update gadget grouping Id
                    GadgetProperties.IdProperty.Set(gadget, newGrId);
                }
            }

            if (oldToNewIds.Count >= 0)
            {
                // update parentGroup Id for all gadgets
                foreach (var gadget in gadgets)
                {
                    var oldParentId = GadgetProperties.ParentGroupIdProperty.Get(gadget);

                    // Top-level gadgets have no parent group and need no remapping.
                    if (oldParentId == Guid.Empty)
                    {
                        continue;
                    }
                    
                    if (oldToNewIds.TryGetValue(oldParentId, out var newParentId))
                    {
                        GadgetProperties.ParentGroupIdProperty.Set(gadget, newParentId);
                    }
                }
            }
        }

        // Próbuje wkleić grupę ze wszystkimi dziećmi
        private bool PasteGroupingGadget(GadgetBase gadget, Dictionary<Guid, List<GadgetBase>> groups)
        {
            // The old id is read before it is replaced, because groups is keyed by the old ids and
            // the child lookup below depends on it.
            var gadgetId = GadgetProperties.IdProperty.Get(gadget);

            if (!groups.ContainsKey(gadgetId))
            {
                //oprócz samej grupy oczekuję zawrtości
                return false;
            }

            Guid newGroupId = Guid.NewGuid();
            GadgetProperties.IdProperty.Set(gadget, newGroupId);
            // Each child is re-pointed to the new group id, whether or not it is added. A child
            // grouping without children of its own is skipped. Each other child is added after its
            // own subtree, so contents reach the page before their group.
            foreach (var child in groups[gadgetId])
            {
                // wstawiam nowy identyfikator grupy przodka
                GadgetProperties.ParentGroupIdProperty.Set(child, newGroupId);

                //jeżeli chile jest rownież grupą, rekurencyjnie wstawiam całą zawartość
                if (child.TypeId == "gadgetGrouping")
                {
                    if (!PasteGroupingGadget(child, groups))
                    {
                        //oprócz samej grupy oczekuję zawrtości
                        continue;
                    }
                }

                // tutaj dobrnąłem do zwykłego gadgetu, lub grupy ze swoim wnętrzem
                if (CanAddGadget(child))
                {
                    WrappedItem.Gadgets.Add(child);
                }
            }

            return true;
        }

        public bool CanCopy()
        {
            // Zawsze jest coś na stronie do kopiowania.
            return true;
        }

        /// <summary>
        /// Copies the selected gadgets, or the whole page when nothing is selected. Both results
        /// carry the resource info of their gadgets and the editor's associated reference, which
        /// Paste and OnPasted later pass to AdaptPastedGadget.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            // Wybrane gadgety
            List<IGraphicGadgetView> selectedGadgets = SelectedGadgets.ToList();

            // GetCopyableFlatViews turns the selection into a flat list of views, and their model
            // gadgets are what is copied. The helper also records the source page id.
            if (selectedGadgets.Count > 0)
            {
                // Kopiuje zaznaczone gadgety
                var gadgetsToCopy = GetCopyableFlatViews(selectedGadgets).Select(v => v.WrappedItem).ToList();

                return new GadgetCopyPasteHelper()
                {
                    Gadgets = gadgetsToCopy,
                    ResourceInfo = HmiResourcesManager.Current.ExtractResourceInfo(gadgetsToCopy).ToArray(),
                    SourcePageId = WrappedItem.Id,
                    AssociatedSourceReference = m_Editor.WrappedItem.AssociatedReference
                };
            }
            else
            {
                //kopiuje całą stronę
                return new GraphicPageSerializer
                {
                    Page = WrappedItem,
                    ResourceInfo = HmiResourcesManager.Current.ExtractResourceInfo(WrappedItem.Gadgets).ToArray(),
                    AssociatedSourceReference = m_Editor.WrappedItem.AssociatedReference
                };
            }
        }
    }
}
