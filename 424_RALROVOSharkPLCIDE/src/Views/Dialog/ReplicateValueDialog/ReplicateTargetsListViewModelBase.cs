/*
 * Base for the dialog's target lists. It builds the rows through InitializeChildren and keeps
 * Targets in step with them: a row is added when its CommEnabled turns on and removed when it
 * turns off, so Targets follows the order in which rows were enabled. Rows call
 * SelectionSetEnabled to apply one flag value to the whole selection, and ResetChildrenStatus puts
 * every row's Status back to unknown. A composite lookup registered for the list is attached to
 * the parent's lookup on focus, and Dispose releases the per-row handlers.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;



namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
    internal abstract class ReplicateTargetsListViewModelBase<T>
        : ListViewModelBase<T>,
        IReplicateTargetsListView,
        IDisposable
        where T : IReplicateTargetView
    {

        public bool IsEditable
        {
            get => m_IsEditable;
            set => ChangeProperty(ref m_IsEditable, value);
        }

        public IObservableList<IReplicateTargetView> Targets
        {
            get => m_Targets;
        }

    

        /// <summary>
        /// The steps run in a fixed order. InitializeChildren is a virtual call made before the
        /// derived constructor body runs, so overrides must not rely on fields set in that body.
        /// The subscription below can only see rows that already exist.
        /// </summary>
        public ReplicateTargetsListViewModelBase(Item channel)
        {
            ParentInfo = new ParentInfo();

            m_Targets = new ObservableCollectionEx<IReplicateTargetView>();

            InitializeLookup();
            InitializeChildren(channel);




            // Each row gets one handler that fires on CommEnabled changes, and rows added to
            // Children after construction are not tracked. The handlers are combined into one
            // disposable, which Dispose releases.
            m_ChildrenCommSubscription =
            Children
                .Select(child => child.AddPropertyChangedHandler(
                                _ =>
                                {
                                    if (child.CommEnabled)
                                    {
                                        m_Targets.Add(child);
                                    }
                                    else
                                    {
                                        m_Targets.Remove(child);
                                    }
                                }, nameof(IReplicateTargetView.CommEnabled)))
                .ToDisposable();
        }

        protected abstract void InitializeChildren(Item channel);


        protected ObservableCollectionEx<IReplicateTargetView> m_Targets;

        protected LookupBase m_Lookup;

        private void InitializeLookup()
        {
            // Gets or creates a CompositeLookup registered for this list and publishes the list
            // itself as its ISelectable.
            m_Lookup = GlobalContext.LookupManager.GetLookup<ReplicateTargetsListViewModelBase<T>, CompositeLookup>(
                this, x => new CompositeLookup(), true);
            m_Lookup.SetValue(nameof(ISelectable), this);
            ContextsList.Add(this);
        }

        public void SelectionSetEnabled(bool value)
        {
            // Only selected rows whose flag differs from the value are written, so every write is
            // an actual change.
            foreach (var comm in Children.Where(c => c.IsSelected && c.CommEnabled != value))
            {
                comm.CommEnabled = value;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            var lookup = m_Lookup;
            if (lookup == null)
            {
                return;
            }

            // Attaches the list's lookup to the lookup reached through ParentInfo; this is skipped
            // when that lookup is null.
            ParentInfo.Lookup()?.AddChild(lookup);
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        private bool m_IsEditable;

        private IDisposable m_ChildrenCommSubscription;

        public void Dispose()
        {
            m_ChildrenCommSubscription?.Dispose();
        }

        public void ResetChildrenStatus()
        {
            // Every row, enabled or not, is set back to ValueStatus.Unknown.
            foreach (var child in Children)
            {
                child.Status = SharkPLC.IDE.Definitions.ModelAddressView.DataModel.ValueStatus.Unknown;
            }
        }
    }
}
