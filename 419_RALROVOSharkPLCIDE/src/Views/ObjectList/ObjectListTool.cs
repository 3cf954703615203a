/*
 * Provides a dockable tool view for the object list and tracks which object list provider it
 * shows. On construction it subscribes to the global lookup under the IObjectListProvider key,
 * then picks the first provider already registered. Each later lookup change decides whether to
 * keep the current provider or replace it. Setting CurrentProvider raises a property change so
 * that bound views follow.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.ObjectList
{
    [ToolView("Anchorables")]
    public class ObjectListTool : ViewModelBase, IToolView
    {
        private IObjectListProvider m_CurrentProvider;
        private IDisposable m_ObjectListProviderLookupSubscription;
        private System.Windows.Media.Imaging.BitmapSource m_Icon;

        public ObjectListTool()
        {
            // The subscription is made before the initial read, so a provider registered in
            // between still reaches the handler.
            this.m_ObjectListProviderLookupSubscription =
                GlobalContext.LookupManager.GlobalLookup.Subscribe("IObjectListProvider", OnObjectListProviderLookupChanged);

            this.CurrentProvider =
                GlobalContext.LookupManager.GlobalLookup["IObjectListProvider"]
                             .OfType<IObjectListProvider>()
                             .FirstOrDefault();
        }

        public ToolViewDock DefaultDock => ToolViewDock.Anchorable;

        public System.Collections.Generic.IEnumerable<ModeIdentity> Modes
        {
            get { return GlobalContext.ModeManager.Modes; }
        }

        public string Name => SH.Format(GT.@_("Object List"));

        public string Id => "OBJECT_LISTVIEW";

        /// <summary>
        /// The bitmap is fetched from the cache on the first read and kept in the field for all
        /// later reads.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Icon =>
            m_Icon ?? (m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;" + "component/Resources/Images/objectList_16_enabled.png"));

        public IObjectListProvider CurrentProvider
        {
            get { return m_CurrentProvider; }
            set { DoPropertyChange(ref m_CurrentProvider, "CurrentProvider", value); }
        }

        private void OnObjectListProviderLookupChanged(
            System.Collections.Generic.IEnumerable<object> col,
            NotifyCollectionChangedEventArgs args)
        {
            // Reordering entries does not change which provider is current, so moves are ignored.
            if (args.Action == NotifyCollectionChangedAction.Move)
                return;

            // A reset carries no item lists, so the handler takes the first provider still in the
            // lookup, or null if there is none.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                CurrentProvider = GlobalContext.LookupManager.GlobalLookup["IObjectListProvider"]
                                               .OfType<IObjectListProvider>()
                                               .FirstOrDefault();
                return;
            }

            IObjectListProvider current = CurrentProvider;
            // A replacement is needed when there is no provider yet, or when this change removed
            // or replaced the current one.
            bool requireNewProvider = (current == null);

            if (
                (current != null) &&
                ((args.Action == NotifyCollectionChangedAction.Remove)
                 || (args.Action == NotifyCollectionChangedAction.Replace)) &&
                (args.OldItems != null) &&
                (args.OldItems.Contains(current)))
            {
                requireNewProvider = true;
            }

            if (requireNewProvider)
            {
                // Prefers the first provider among the added or replacing items; this can be null
                // if none of them is a provider. For removals, or when NewItems is null, it falls
                // back to the first provider left in the lookup.
                if ((args.Action == NotifyCollectionChangedAction.Add) ||
                    (args.Action == NotifyCollectionChangedAction.Replace))
                {
                    if (args.NewItems != null)
                    {
                        CurrentProvider =
                            args.NewItems.OfType<IObjectListProvider>()
                                .FirstOrDefault();
                        return;
                    }
                }
                CurrentProvider =
                    GlobalContext.LookupManager.GlobalLookup["IObjectListProvider"]
                                 .OfType<IObjectListProvider>()
                                 .FirstOrDefault();
            }
        }
    }
}
