/*
 * Binds a platform-sensitive editor to a controller or terminal item and derives its Deploy
 * Platforms from that item's hardware capabilities. UpdateActiveTarget resolves the declared
 * platforms the target supports, keeps the previous platform when still offered, and replaces the
 * capabilities subscription, which re-runs the same update when capabilities change. An
 * ActivePlatform change notification swaps and reattaches the validator.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  [NoReorder]
  public sealed class TargetAnchoredEditorRegistration: EditorRegistrationBase {
    [NoReorder]
    public TargetAnchoredEditorRegistration(
      [NotNull] IDeployPlatformSensitiveEditor editor,
      [NotNull] [ItemNotNull] DeployPlatform[] declaredPlatforms,
      Item defaultTarget = null,
      bool isTargetEditable = true,
      bool isPlatformEditable = true
    ): base(editor, declaredPlatforms, isTargetEditable, isPlatformEditable) {
      // Only controller or terminal items qualify as targets. If defaultTarget is null while
      // ActiveTarget is still null, the call below returns early and resolves nothing.
      TargetFilter = x => x.IsAnyItemOf("controller", "terminal");

      UpdateActiveTarget(defaultTarget); }

    public override ResolutionBehaviour ResolutionBehaviour => ResolutionBehaviour.TargetDeterminesPlatforms;

    public override void UpdateActiveTarget(Item update, DeployPlatformRegistration oldActivePlatform = null) {
      // Rebinding the same target is a no-op; a capabilities change calls this method with the
      // current target, so that path must pass through another way. Here the subscription handler
      // marks its call so that the same reference is resolved again.
      if (ReferenceEquals(update, ActiveTarget) && !m_IsCapabilitiesUpdate) { return; }
      // Marks the validator for reattachment, so a new target whose platform keeps the same
      // validator still gets it attached to that new target.
      m_ShouldValidatorReattach = true;

      // The old target's subscription is dropped first so its events can no longer trigger updates
      // for this editor.
      DisposeHelpers.Cleanup(ref m_CapabilitiesSubscription);

      ActiveTarget = update;
      // An explicit oldActivePlatform wins over the current one as the platform to keep.
      var (active, available, subscription) = ProcessUpdate(update, oldActivePlatform ?? ActivePlatform);
      ActivePlatform = active;
      AvailablePlatforms = available;
      m_CapabilitiesSubscription = subscription;
    }

    public override void UpdateActivePlatform(DeployPlatformRegistration update, Item oldActiveTarget = null) {
      ActivePlatform = update;
    }

    protected override void OnPropertyChanged(string propertyName) {
      if (propertyName == nameof(ActivePlatform)) {
        var platformValidator = ActivePlatform?.Validator;
        if (ReferenceEquals(platformValidator, m_Validator)) {
          if (!m_ShouldValidatorReattach || null == platformValidator) { return; }
          m_ShouldValidatorReattach = false; }

        ValidationDictionary.Clear();
        m_Validator = platformValidator;
        DisposeHelpers.Cleanup(ref m_ValidatorAttachment);
        m_ValidatorAttachment = m_Validator?.AttachToEditor(
          Editor,
          ActiveTarget,
          ActivePlatform.Platform,
          ValidationDictionary); }
    }

    private (DeployPlatformRegistration, DeployPlatformRegistration[], IDisposable) ProcessUpdate(
      Item target,
      DeployPlatformRegistration preselectionCandidate
    ) {
      DeployPlatformRegistration activePlatform = null;
      DeployPlatformRegistration[] availablePlatforms = DeployPlatformRegistration.Empty;
      if (null == target) { return (activePlatform, availablePlatforms, null); }

      string capabilityPropertyName = null;
      // The controller property is tried first and the terminal one only when that returns false.
      // The property name is kept for whichever succeeded and stays null if neither did.
      if (TryExtractPlatforms(target, ControllerProperties.HwCapabilities, out availablePlatforms)) {
        capabilityPropertyName = ControllerProperties.HwCapabilities.Name; }
      else if (TryExtractPlatforms(target, TerminalProperties.HwCapabilities, out availablePlatforms)) {
        capabilityPropertyName = TerminalProperties.HwCapabilities.Name; }

      // Preselection matches by Platform, so the kept choice becomes the new registration
      // instance. Example: candidate B with available [A, B] gives B's new registration; with [A,
      // C] it gives A; with an empty array the active platform stays null.
      if (0 != availablePlatforms.Length) {
        if (null != preselectionCandidate) {
          preselectionCandidate = availablePlatforms.FirstOrDefault(
            x => x.Platform.Equals(preselectionCandidate.Platform)); }
        activePlatform = preselectionCandidate ?? availablePlatforms.FirstOrDefault(); }

      return (activePlatform, availablePlatforms, CreateCapabilitiesSubscription(target, capabilityPropertyName));
    }

    private IDisposable CreateCapabilitiesSubscription(Item target, string capabilitiesPropertyName) {
      var subscription = HwEvents.HWCapabilitiesChanged.Subscribe(OnCapabilitiesChanged, ThreadOption.UIThread, CapabilitiesUpdateFilter);
      // Without a property name only the global event is subscribed; otherwise a per-item property
      // handler is added and both are released through the one returned disposable.
      return string.IsNullOrEmpty(capabilitiesPropertyName)
        ? subscription
        : CompoundDisposable.Create(target.AddPropertyChangedHandler(OnCapabilitiesChanged, capabilitiesPropertyName), subscription);
    }

    private bool TryExtractPlatforms(
      Item target,
      PropertyDefinitionBase<ControllerHwCapabilities> property,
      out DeployPlatformRegistration[] available
    ) {
      available = DeployPlatformRegistration.Empty;
      if (null == target) { return false; }

      var capabilities = property.Get(target);
      // Returns true even when no resolved platform is declared, giving an empty array; for a
      // controller this means the terminal property is not tried.
      if (!DeployPlatformsManager.Current.IsDeployPlatformsDevice(capabilities)) { return false; }

      available = DeployPlatformsManager
        .Current
        .ResolvePlatforms(capabilities)
        .Where(extracted => m_DeclaredPlatforms.Contains(extracted.Platform))
        .ToArray();
      return true;
    }

    /// <summary>
    /// The flag lets the same target pass the early return in UpdateActiveTarget; the finally
    /// resets it even if the update throws.
    /// </summary>
    private void OnCapabilitiesChanged(Item target) {
      m_IsCapabilitiesUpdate = true;
      try {
        UpdateActiveTarget(target, ActivePlatform); }
      finally {
        m_IsCapabilitiesUpdate = false; }
    }

    /// <summary>
    /// Lets through only events for the current target.
    /// </summary>
    private bool CapabilitiesUpdateFilter(Item target) {
      return ReferenceEquals(target, ActiveTarget);
    }

    public override void Dispose() {
      base.Dispose();

      DisposeHelpers.Cleanup(ref m_CapabilitiesSubscription);
    }
    private bool m_ShouldValidatorReattach;
    private bool m_IsCapabilitiesUpdate;
    private IDisposable m_CapabilitiesSubscription;
  }
}
