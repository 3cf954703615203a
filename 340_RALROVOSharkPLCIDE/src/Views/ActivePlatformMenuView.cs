using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Serves as top level page view for target platform and version selection from menu.
    /// </summary>
    public sealed class ActivePlatformMenuView : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Holds the subscription to <see cref="ApplicationEvents.EditingModeChangedEvent" />, which triggers property changed notification for <see cref="ActivePlatformMenuView.IsEnabled" />
        /// </summary>
        private IDisposable m_ShouldBeEnabledSubscription;

        /// <summary>
        /// Gets a value indicating whether the current view is enabled or not based on the current editing mode.
        /// </summary>
        public Boolean IsEnabled => EditingModes.Default.IsCurrent();

        /// <summary>
        /// Gets the <see cref="ActivePlatformMenuView.AllowedTargetsViewSelector"/> for selecting the target device implicitly.
        /// </summary>
        public ISelectorView<ItemView> AllowedTargetsViewSelector { get; }

        /// <summary>
        /// Gets the <see cref="ActivePlatformMenuView.AllowedPlatformsViewSelector" /> for selecting the target device platform implicitly.
        /// </summary>
        public ISelectorView<DeployPlatformView> AllowedPlatformsViewSelector { get; }

        /// <summary>
        /// Gets the selected target device.
        /// </summary>
        public Item SelectedDevice => (AllowedTargetsViewSelector?.SelectedItem as ItemView)?.WrappedItem.Element;

        /// <summary>
        /// Gets the selected <see cref="DeployPlatformRegistration" />.
        /// </summary>
        public DeployPlatformRegistration SelectedRegistration => (AllowedPlatformsViewSelector?.SelectedItem as DeployPlatformView)?.WrappedItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivePlatformMenuView"/> class.
        /// </summary>
        public ActivePlatformMenuView()
        {
            // The subscription is kept so Dispose can release it; without that, the event would
            // keep this view alive and keep raising notifications after disposal.
            m_ShouldBeEnabledSubscription = ApplicationEvents.EditingModeChangedEvent.Subscribe(_ => RaisePropertyChanged(nameof(IsEnabled)));

            // Wrap maps in both directions: view to registration via WrappedItem, and registration
            // to a new DeployPlatformView, so selection stays in sync with the manager's platform
            // selector.
            AllowedPlatformsViewSelector = ViewHelpers.Wrap(DeployPlatformsManager.Current.PlatformSelector, view => view.WrappedItem, reg => new DeployPlatformView(reg) );

            // Unlike the platform selector, the target selector is converted through
            // ToViewSelector, and its Value is taken once at construction.
            AllowedTargetsViewSelector  = DeployPlatformsManager.Current.TargetSelector.ToViewSelector().Value;
        }

        /// <summary>
        /// Cleans up any resources being held.
        /// </summary>
        public void Dispose()
        {
            // Cleanup takes the field by reference, so repeated Dispose calls act on the cleared
            // field.
            DisposeHelpers.Cleanup(ref m_ShouldBeEnabledSubscription);
        }
    }
}
