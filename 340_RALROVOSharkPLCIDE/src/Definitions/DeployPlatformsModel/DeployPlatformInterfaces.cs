using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

// The deploy platforms' part contracts, their MEF metadata views and the editor
// registration contracts, which no part declares; written from their callers and implementers
// (DeployPlatformsManager, the Unknown* stubs, EditorRegistrationBase, the export attributes, and
// the exporters/validators/editors of 156, 159, 262, 276, 312, 346, 357, 393).
namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Exports a deploy platform's data for a target device into the deploy task bundle.
    /// </summary>
    public interface IDeployPlatformExporter
    {
        void Export(DeployPlatformRegistration platformRegistration, Item targetDevice, TaskBundleParameters parentBundleParameters);
    }

    /// <summary>
    /// Validates an editor's data model for a deploy platform and target device.
    /// </summary>
    public interface IDeployPlatformValidator
    {
        string[] WhitelistedValidatorCategories { get; }
        string[] BlacklistedValidatorCategories { get; }

        IDisposable AttachToEditor(IDeployPlatformSensitiveEditor editor, Item targetDevice, DeployPlatform platform, ObservableDictionary<string, ValidationResult> validationDictionary);

        void ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice);
    }

    /// <summary>
    /// A property value validator that also takes the deploy platform and the target device.
    /// </summary>
    public interface IDeployPlatformSensitivePropertyValueValidator
    {
        ValidationResult Validate(object target, object value, DeployPlatformRegistration activePlatform, Item targetDevice);
    }

    /// <summary>
    /// An editor whose content depends on the deploy platform and target chosen for it; it becomes
    /// the active one when it is both active and focused.
    /// </summary>
    public interface IDeployPlatformSensitiveEditor : IActivable, IFocusable, INotifyPropertyChanged
    {
    }

    /// <summary>
    /// The target and platform chosen for a registered editor.
    /// </summary>
    public interface IEditorDeployContext : INotifyPropertyChanged
    {
        Item ActiveTarget { get; }
        DeployPlatformRegistration ActivePlatform { get; }
    }

    /// <summary>
    /// An editor's registration with the deploy platforms manager.
    /// </summary>
    public interface IEditorRegistration : IEditorDeployContext, IDisposable
    {
        IDeployPlatformSensitiveEditor Editor { get; }
        void UpdateActiveTarget(Item update, DeployPlatformRegistration oldActivePlatform = null);
        void UpdateActivePlatform(DeployPlatformRegistration update, Item oldActiveTarget = null);
    }

    /// <summary>
    /// Metadata of the exporters, validators and sub-platforms (arrays: the attributes allow several).
    /// </summary>
    public interface IDeployPlatformPartMetadata
    {
        string[] PlatformKey { get; }
        string[] PartKey { get; }
    }

    /// <summary>
    /// Metadata of a platform's editor registrations: the editor types it serves.
    /// </summary>
    public interface IDeployPlatformEditorRegistrationMetadata
    {
        Type[] EditorType { get; }
    }

    /// <summary>
    /// Which of an editor's target and platform decides the other.
    /// </summary>
    public enum ResolutionBehaviour
    {
        TargetDeterminesPlatforms,
        PlatformDeterminesTargets,
        UseDefault,
        RedrivePointerRelatedStuff
    }

    /// <summary>
    /// How a validator category applies to a platform: All unless the platform blacklists it,
    /// otherwise only where the platform whitelists it.
    /// </summary>
    public enum FilteringModes
    {
        All,
        Allow,
        Deny,
        Exclusive
    }

    /// <summary>
    /// Metadata of the categorised property value validators (parallel arrays, one entry per attribute).
    /// </summary>
    public interface IDeployPlatformValidatorCategoryMetadata
    {
        string[] CategoryKey { get; }
        FilteringModes[] FilteringMode { get; }
    }
}
