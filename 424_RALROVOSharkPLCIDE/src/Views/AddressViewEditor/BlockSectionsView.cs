/*
 * Shows the block sections of a channel's data blocks as a list of BlockSectionView children and
 * hands the wrapped sections back on request. RecreateChildren disposes and clears the current
 * children, then flattens every section of every data block into views numbered from 1. Focus
 * changes attach this view's composite lookup to the parent lookup and detach it from the
 * enclosing AddressViewEditor's lookup. Filter and sort changes re-run the default collection view
 * over Children, either at once or after a keyed delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections;

namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor
{
    public partial class BlockSectionsView : ListViewModelBase<BlockSectionView>, IFocusable, ISelectable, IGuiContextProvider, IColumnProvider, IActivable,
                                     ICommandable, IDisposable, IChild<object>
    {
        public const string DataGridSessionKey = "AddressViewEditor_BlockSectionsView";

        /// <summary>
        /// Separate keys keep the pending filter refresh and the pending sort refresh apart, so
        /// scheduling one does not touch the other.
        /// </summary>
        private const string DelayedActionFilterKey = "AddressViewEditor_BlockSections_Refresh_Filter";
        private const string DelayedActionSortKey   = "AddressViewEditor_BlockSections_Refresh_Sort";

        public BlockSectionsView(Item channel)
        {
            Channel = channel;
            ParentInfo = new ParentInfo();
            // The lookup is keyed on this view, and its factory supplies a new CompositeLookup; it
            // is kept in m_Lookup for the focus handlers.
            m_Lookup = GlobalContext.LookupManager.GetLookup<BlockSectionsView, CompositeLookup>(this, x => new CompositeLookup(), true);
            ContextsList.Add(this);
        }

        public Item Channel { get; private set; }

        #region Focus

        protected override void OnFocused()
        {
            var lookup = m_Lookup;
            if (lookup != null)
            {
                // Hooks this view's lookup under the parent's lookup so the parent's lookup also
                // reaches this view's lookup while it has focus.
                ParentInfo.Lookup().AddChild(lookup);
            }
        }

        protected override void OnUnfocused()
        {
            // Removal goes through the nearest AddressViewEditor ancestor; when there is none,
            // nothing is detached.
            var editor = ViewHelpers.GetPredecessor<AddressViewEditor>(this);
            if (editor != null)
            {
                GlobalContext.LookupManager.GetLookup(editor, true).RemoveChild(m_Lookup);
            }
        }

        #endregion Focus

        #region Solution

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        private readonly LookupBase m_Lookup;

        #endregion Solution

        #region IParentInfo<object> Members

        public IParentInfo<object> ParentInfo { get; private set; }

        #endregion IParentInfo<object> Members

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region DataGridSession

        private DataGridSession m_DataGridSession;

        #endregion DataGridSession

        #region Filter

        #region CurrentFilter

        public FilterBase CurrentFilter { get; private set; }

        #endregion CurrentFilter

        #endregion Filter

        #region Sort

        #region CurrentSort

        public SortBase CurrentSort { get; private set; }

        #endregion CurrentSort

        #region UserSort

        public SortUnion UserSort { get; private set; }

        #endregion UserSort

        #endregion Sort

        #region Events handlers

        #region Filter handlers	

        private void OnCurrentFilterPropertyChanged(object sender, object args)
        {
            // With the user commit setting on, the filter refresh runs at once; otherwise it is
            // scheduled with a delay of 200 under the filter key.
            if (SettingsService.Current.Settings.UserCommitContainFilters)
            {
                IssueViewCollRefresh();
                return;
            }

            DelayedAction.Add(DelayedActionFilterKey, 200
                                                    , () => IssueViewCollRefresh()
                             );
        }

        #endregion Filter handlers

        #region Sort handlers

        private void OnCurrentSortPropertyChanged(object sender, object args)
        {
            // Sort changes are always scheduled with the delay, never refreshed at once.
            DelayedAction.Add(DelayedActionSortKey, 200
                                                  , () => IssueViewCollRefresh()
                             );
        }

        #endregion Sort handlers

        #endregion Events handlers

        #region Data Grid handlers

        /// <summary>
        /// Maps a grid row to its wrapped section and its view model; any item that is not a
        /// BlockSectionView yields a pair of nulls.
        /// </summary>
        private Tuple<object, IViewModel> TranslateDataItem(object dataItem)
        {
            if (dataItem is BlockSectionView v)
            {
                return Tuple.Create<object, IViewModel>(v.WrappedItem, v);
            }

            return Tuple.Create<object, IViewModel>(null, null);
        }

        #endregion Data Grid handlers

        private void IssueViewCollRefresh()
        {
            // Refresh re-applies the current filter and sort to the default view over Children;
            // the cast requires that view to be a ListCollectionView.
            try
            {
                ((ListCollectionView)CollectionViewSource.GetDefaultView(Children)).Refresh();
            }
            catch (OperationCanceledException)
            {
                //isso não é um bug.
                //Quando uma propriedade que dispara refresh e o filtro estivesse em uso, sendo alterado...
            }
        }

        /// <summary>
        /// Numbering runs across all blocks, not per block: two blocks with 2 and 3 sections give
        /// ids 1 to 5. A null or empty input leaves the list empty after the old children are
        /// disposed.
        /// </summary>
        public void RecreateChildren(IEnumerable<DataBlock> dataBlocks)
        {
            foreach (var d in Children.OfType<IDisposable>()) //Apagando os filhos...
                d.Dispose();

            Children.Clear();

            var id = 1;
            if (dataBlocks != null && dataBlocks.Any())
            {
                var lst = new List<BlockSectionView>();
                foreach (var dataBlock in dataBlocks)
                {
                    foreach (var section in dataBlock.Children)
                    {
                        var view = BlockSectionView.Create(section, id++);
                        lst.Add(view);
                    }
                }

                // The views are gathered first and added in one AddRange call rather than one at a
                // time.
                Children.AddRange(lst);
            }
        }

        public IList<BlockSection> GetSections()
        {
            // Returns a new list in the order of Children itself, not the filtered or sorted order
            // of its collection view.
            return Children.Select(view => view.WrappedItem).ToList();
        }
    }
}
