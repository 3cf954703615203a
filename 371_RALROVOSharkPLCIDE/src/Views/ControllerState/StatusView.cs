/*
 * Builds the system status tool view, a flat list of rows over a tree of controller-state models.
 * The static constructor registers a "flatview" row view for each model type and, for most types,
 * an "info" detail view, so ViewsManager can pick views per model. Rebuilding the list clears it
 * and asks each top-level child to add itself and its visible descendants. Two row subclasses pass
 * the row's expanded state to their model. On focus the view adds its lookup to the UI context
 * lookup, and Dispose ends the children subscription and removes that lookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
    /// <summary>
    /// Row for the licence features node; it reports expandability from the model and sends
    /// expansion changes back to it.
    /// </summary>
    public class LicenceFeaturesStatusItemView : StatusItemView
    {
        public override Boolean IsExpandable
        {
            // Read live from the model rather than stored, so the value only changes for bindings
            // when the relay in OnWrappedItemPropertyChanged raises it.
            get { return ((LicenceFeaturesModel) WrappedItem).IsExpandable; }
        }

        public LicenceFeaturesStatusItemView(LicenceFeaturesModel model) : base(model)
        {
        }

        protected override void OnWrappedItemPropertyChanged(String propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // nameof yields "IsExpandable", the same name as the model's property, so a change on
            // the model is raised again as this row's own change.
            if (propertyName == nameof(IsExpandable))
                base.RaisePropertyChanged(nameof(IsExpandable));
        }

        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // The base handles the change first, then the model gets the new state; expanding the
            // row passes true to OnViewExpandedChanged.
            if (propertyName == nameof(IsExpanded))
                ((LicenceFeaturesModel) WrappedItem).OnViewExpandedChanged(IsExpanded);
        }
    }

    public class CertificateRoleStatusItemView : StatusItemView
    {
        public CertificateRoleStatusItemView(CertificateRoleModel model) : base(model)
        {
        }

        /// <summary>
        /// Same forwarding as the licence features row, without the IsExpandable relay.
        /// </summary>
        protected override void OnPropertyChanged(String propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsExpanded))
                ((CertificateRoleModel) WrappedItem).OnViewExpandedChanged(IsExpanded);
        }
    }

    [ToolView("Documents")]
    public class StatusView : ListViewModelBase<StatusItemView>, IFlatListView<StatusItemView>, IToolView, IDisposable
    {
        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        /// <summary>
        /// Runs once before StatusView is first used, so every mapping is in place before any row
        /// or detail view is built.
        /// </summary>
        static StatusView()
        {
            #region Flatview Views

            // Plain StatusItemView for every model except CertificateRoleModel and
            // LicenceFeaturesModel, which get the subclasses above that pass expansion to the
            // model.
            ViewsManager.RegisterView<StateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<MemoryStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ProjectInfoStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ChannelsModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ChannelStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ChannelEndpointStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ServicesModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<TaskStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ExceptionModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<StackEntryModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<InterruptedStateModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<TorsaRixServiceModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<ProxyServiceModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<CertificatesModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<CertificateRoleModel, CertificateRoleStatusItemView>("flatview");
            ViewsManager.RegisterView<CertificateRecordModel, StatusItemView>("flatview");
            ViewsManager.RegisterView<LicenceFeaturesModel, LicenceFeaturesStatusItemView>("flatview");
            ViewsManager.RegisterView<LicenceFeatureModel, StatusItemView>("flatview");

            #endregion

            #region Info views

            // Detail views under the "info" key; LicenceFeatureModel has a row view but no info
            // view registered here.
            ViewsManager.RegisterView<StateModel, StateInfoView>("info");
            ViewsManager.RegisterView<MemoryStateModel, MemoryInfoView>("info");
            ViewsManager.RegisterView<ProjectInfoStateModel, ProjectInfoView>("info");
            ViewsManager.RegisterView<ChannelsModel, ChannelStatsView>("info");
            ViewsManager.RegisterView<ChannelStateModel, ChannelStatusInfoView>("info");
            ViewsManager.RegisterView<ChannelEndpointStateModel, ChannelEndpointStatusInfoView>("info");
            ViewsManager.RegisterView<ServicesModel, ServicesView>("info");
            ViewsManager.RegisterView<TaskStateModel, TaskStatusInfoView>("info");
            ViewsManager.RegisterView<ExceptionModel, ExceptionInfoView>("info");
            ViewsManager.RegisterView<StackEntryModel, StackEntryInfoView>("info");
            // The factory chooses by the model's contents: the breakpoint is checked before the
            // error code, so a model with both gives a BreakpointStateView, and a model with
            // neither gives an InterruptedStateView.
            ViewsManager.RegisterView<InterruptedStateModel, IViewModel>("info", (Object o) =>
                                               {
                                                   var m = (InterruptedStateModel) o;

                                                   if (m.Breakpoint != null)
                                                       return new BreakpointStateView(m);

                                                   if (m.ErrorCode != null)
                                                       return new ExceptionStateView(m);

                                                   return new InterruptedStateView(m);
                                               });
            ViewsManager.RegisterView<TorsaRixServiceModel, TorsaRixServiceView>("info");
            ViewsManager.RegisterView<ProxyServiceModel, ProxyServiceView>("info");
            ViewsManager.RegisterView<CertificatesModel, CertificatesView>("info");
            ViewsManager.RegisterView<CertificateRoleModel, CertificateStatusTypeView>("info");
            ViewsManager.RegisterView<CertificateRecordModel, CertificateStatusInfoView>("info");
            ViewsManager.RegisterView<LicenceFeaturesModel, LicenceFeaturesView>("info");

            #endregion
        }

        /// <summary>
        /// Volatile so each read sees the latest write; OnFocused and Dispose both take one
        /// snapshot of it before acting.
        /// </summary>
        private volatile LookupBase m_Lookup;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // Copying to a local keeps the null check and AddChild on the same reference even if
            // Dispose clears the field in between.
            var lookup = m_Lookup;
            if (lookup != null)
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
        }

        public IParentInfo<Object> ParentInfo { get; private set; }

        public Boolean IsLocked
        {
            get { return false; }
        }

        public ToolViewDock DefaultDock
        {
            get { return ToolViewDock.Bottom; }
        }

        public String Name
        {
            get { return GT._("System Status"); }
        }

        public BitmapSource Icon
        {
            // Loaded through BitmapCache, so repeated reads of Icon go to the cache for the same
            // image resource.
            get { return BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/systemStatus_16_enabled.png", default(BitmapCachingOptions), true); }
        }

        public IEnumerable<ModeIdentity> Modes
        {
            // The tool view is offered only in the remote debug editing mode.
            get { return new[] { EditingModes.RemoteDebug }; }
        }

        public Boolean HasChange
        {
            get { return false; }
        }

        public IObservableList<StatusItemView> FlatView { get; private set; }

        public String Id
        {
            get { return "STATUS_VIEW"; }
        }

        private IDisposable m_ChildrenUpdaterSubscription;

        public void Dispose()
        {
            // Null when no subscription was made, so the check avoids disposing nothing.
            if (m_ChildrenUpdaterSubscription != null)
                m_ChildrenUpdaterSubscription.Dispose();

            // The exchange sets the field to null and returns the value it held, so the removal
            // uses that value and a later OnFocused sees null and adds nothing.
            var lookupToDispose = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookupToDispose != null)
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookupToDispose);
        }

        private void AddChildToFlatView(StatusItemView item)
        {
            // The item does the insertion itself, using this view as the target for its own row
            // and its visible children.
            item.AddSelfAndVisibleChildren(this);
        }

        private void RemoveChildFromFlatView(StatusItemView item)
        {
            item.RemoveSelfAndVisibleChildren(this);
        }

        private void RebuildFlatView()
        {
            // Cleared first so rows are not duplicated when each top-level child adds itself and
            // its visible descendants again, in Children order.
            FlatView.Clear();

            foreach (var child in Children)
                child.AddSelfAndVisibleChildren(this);
        }
    }
}
