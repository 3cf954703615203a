/*
 * Shows a terminal's assigned device reference in the solution tree, exposing a connection name
 * and the referenced device's name read from the wrapped item. Two subscriptions, released
 * together in OnDispose, keep the bound properties current. A references-manager update refreshes
 * the resolution state, and a rename of the referenced controller or data source refreshes the
 * display name. Changes to the item's own connection name arrive through
 * OnWrappedItemPropertyChanged.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using System;

    using Microsoft.Practices.Composite.Presentation.Events;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;

    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;
    using RALROVO.Core.Utility;

    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

    // View for solution device reference
    public class TerminalAssignedDeviceView : SolutionItemView
    {
        #region SolutionItemView Overrides

        public override string AutomationId { get { return "TerminalAssignedDeviceView"; } }

        #endregion

        #region Properties

        /// <summary>
        /// Falls back to a translated placeholder whenever the reference is null or unresolved, so
        /// GetName is called only on a resolved reference.
        /// </summary>
        public string DisplayName { get { return IsResolved ? DeviceReference.GetName() : GT._("Unresolved Device Reference"); } }

        public string ConnectionName { get { return TerminalAssignedDeviceProperties.ConnectionNameProperty.Get(WrappedItem); } }

        public bool IsResolved { get { return (DeviceReference != null) && DeviceReference.IsResolved; } }

        /// <summary>
        /// Read anew from the wrapped item on every access and never cached, so raising a change
        /// notification is enough to refresh bindings.
        /// </summary>
        public ItemReference DeviceReference { get { return TerminalAssignedDeviceProperties.DeviceReference.Get(WrappedItem); } }

        #endregion

        #region Constructors
        public TerminalAssignedDeviceView(Item item) : base(item)
        {
            // CompoundDisposable lets one field own both subscriptions, so OnDispose can end them
            // with a single call.
            m_Subscription = CompoundDisposable.Create(
                ApplicationEvents.ReferencesManagerUpdatedEvent.Subscribe(x =>
                {
                    // Any reference update may change resolution, so all three dependent
                    // properties are re-announced without checking whether this particular
                    // reference was affected.
                    RaisePropertyChanged(nameof(IsResolved));
                    RaisePropertyChanged(nameof(DeviceReference));
                    RaisePropertyChanged(nameof(DisplayName));
                }),
                ApplicationEvents.PropertyChangedEvent
                    .Subscribe(x =>
                    {
                        // The filter passes only name changes on Item instances that are a
                        // controller or data source and whose created reference equals
                        // DeviceReference, so renames of other items are ignored. This handler
                        // runs on the UI thread, while the references handler is subscribed
                        // without a thread option.
                        RaisePropertyChanged(nameof(DisplayName));
                    },
                    ThreadOption.UIThread,
                    x => (x.Item2 == BaseProperties.NameProperty) && (x.Item1 is Item) && (x.Item1.IsAnyItemOf("controller", "dataSource")) && (ItemReference.Create(x.Item1 as Item) == DeviceReference)));
        }

        #endregion

        #region Destructor
        protected override void OnDispose()
        {
            base.OnDispose();

            // The null check and reset make a repeated OnDispose harmless.
            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
                m_Subscription = null;
            }
        }

        #endregion

        #region Protected Methods
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            // Property names are compared with ConnectionNameProperty.Name, so only that change
            // re-raises ConnectionName. All other names go only to the base handler.
            if (propertyName == TerminalAssignedDeviceProperties.ConnectionNameProperty.Name)
            {
                RaisePropertyChanged(nameof(ConnectionName));
            }
        }

        #endregion

        private IDisposable m_Subscription;
    }
}
