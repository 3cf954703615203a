/*
 * Binds a platform-sensitive editor to a Deploy Platform chosen up front and lets that platform
 * decide which targets fit, through its TargetFilter. The constructor finds the default platform
 * by key, resolves its capabilities for the default target and keeps the resolved registrations
 * whose platform was declared. An ActivePlatform change notification swaps and reattaches the
 * validator.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  [NoReorder]
  public sealed class PlatformAnchoredEditorRegistration: EditorRegistrationBase {
    [NoReorder]
    public PlatformAnchoredEditorRegistration(
      [NotNull] IDeployPlatformSensitiveEditor editor,
      [NotNull] [ItemNotNull] DeployPlatform[] declaredPlatforms,
      [NotNull] string defaultPlatformKey,
      [CanBeNull] Item defaultTarget = null,
      bool isTargetEditable = true,
      bool isPlatformEditable = true
    ) : base (editor, declaredPlatforms, isTargetEditable, isPlatformEditable) {

      // A key not among the declared platforms gives null here, and ResolvePlatforms then returns
      // null for both the active platform and the available array, not an empty array.
      var platform = declaredPlatforms.FirstOrDefault(p => p.Key == defaultPlatformKey);
      // Assigned before ActivePlatform because the validator attachment reads ActiveTarget.
      ActiveTarget = defaultTarget;
      var (active, available) = ResolvePlatforms(platform, defaultTarget);
      ActivePlatform = active;
      AvailablePlatforms = available;
    }

    public override ResolutionBehaviour ResolutionBehaviour => ResolutionBehaviour.PlatformDeterminesTargets;

    public override Func<Item, bool> TargetFilter => ActivePlatform?.Platform.TargetFilter;

    public override void UpdateActivePlatform(DeployPlatformRegistration update, Item oldActiveTarget = null) {
      if (ReferenceEquals(update, ActivePlatform)) { return; }
      ActivePlatform = update;
      RaisePropertyChanged(nameof(TargetFilter)); }

    /// <summary>
    /// A new target does not re-resolve platforms here; it only flags the validator for
    /// reattachment at the next ActivePlatform change.
    /// </summary>
    public override void UpdateActiveTarget(Item update, DeployPlatformRegistration oldActivePlatform = null) {
      if (ReferenceEquals(update, ActiveTarget)) { return; }
      m_ShouldValidatorReattach = true;
      ActiveTarget = update; }

    protected override void OnPropertyChanged(string propertyName) {
      if (propertyName == nameof(ActivePlatform)) {
        var platformValidator = ActivePlatform?.Validator;
        if (ReferenceEquals(platformValidator, m_Validator)) {
          // An unchanged validator is reattached only when a target change is pending and it is
          // non-null. ActivePlatform.Platform below is read only when m_Validator is non-null,
          // which implies ActivePlatform is non-null.
          if (!m_ShouldValidatorReattach || null == platformValidator) { return; }
          m_ShouldValidatorReattach = false; }

        ValidationDictionary.Clear();
        m_Validator = platformValidator;
        DisposeHelpers.Cleanup(ref m_ValidatorAttachment);
        m_ValidatorAttachment = m_Validator?.AttachToEditor(Editor, ActiveTarget, ActivePlatform.Platform, ValidationDictionary); }
    }

    public override void Dispose() {
      base.Dispose();

      DisposeHelpers.Cleanup(ref m_ValidatorAttachment);
    }

    /// <summary>
    /// Example: if the manager resolves platforms A, B and C and only A and C were declared,
    /// available is [A, C]; the active result is A's registration for platform A, or null for B.
    /// </summary>
    private (DeployPlatformRegistration, DeployPlatformRegistration[]) ResolvePlatforms(DeployPlatform platform, Item target) {
      if (null == platform) { return (null, null); }
      var capabilities = platform.CapabilitiesResolver(target);
      var available = DeployPlatformsManager
        .Current
        .ResolvePlatforms(capabilities)
        .Where(extracted => m_DeclaredPlatforms.Contains(extracted.Platform))
        .ToArray();

      return (available.FirstOrDefault(x => x.Platform.Equals(platform)), available);
    }
    private bool m_ShouldValidatorReattach;
  }
}
