using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel {
  /// <summary> Parameterization of editor registrations. </summary>
  /// <remarks>
  ///   <para>
  ///     Instances of this type parameterize editor registrations accordingly to the chosen behaviour of the
  ///     <see cref="ResolutionBehaviour"/> property.
  ///   </para>
  /// </remarks>
  public sealed class EditorRegistrationParameters {
    /// <summary>
    /// Only one of DefaultTarget and DefaultPlatformKey drives the initial binding, depending on
    /// the chosen resolution behaviour. The platform key is what selects the platform when
    /// platforms determine targets.
    /// </summary>
    [NoReorder]
    public EditorRegistrationParameters(
      [NotNull] IDeployPlatformSensitiveEditor editor,
      ResolutionBehaviour resolutionBehaviour = ResolutionBehaviour.TargetDeterminesPlatforms,
      bool isTargetEditable = true,
      bool isPlatformEditable = true,
      [CanBeNull] Item defaultTarget = null,
      [CanBeNull] string defaultPlatformKey = null
    ) {
      // Stored as given. The registration this parameterizes decides how each value is used.
      Editor = editor;
      ResolutionBehaviour = resolutionBehaviour;
      IsTargetEditable = isTargetEditable;
      IsPlatformEditable = isPlatformEditable;
      DefaultTarget = defaultTarget;
      DefaultPlatformKey = defaultPlatformKey;
    }

    /// <summary>
    ///   Editor to which the editor registration should be attached.
    /// </summary>
    /// <remarks>
    ///   This property enables the handling of the visual aspect of the editor (platform switcher).
    /// </remarks>
    [NotNull]
    public IDeployPlatformSensitiveEditor Editor { get; }

    /// <summary>
    ///   Desired behaviour of the editor registration to be created.
    /// </summary>
    public ResolutionBehaviour ResolutionBehaviour { get; }

    /// <summary>
    ///   Truth value determining whether the editor should allow its target item to be end-user writable.
    /// </summary>
    public bool IsTargetEditable { get; }

    /// <summary>
    ///   Truth value determining whether the editor should allow its platform to be end-user writable.
    /// </summary>
    public bool IsPlatformEditable { get; }

    /// <summary>
    ///   Item to use as the initial bind of the editor.
    /// </summary>
    /// <remarks>
    ///   One probably wants to set this property whenever the editor content is bind to an item (e.g. IEC 61131-3
    ///   code editor editing the IEC 61131-3 program block).
    /// </remarks>
    [CanBeNull]
    public Item DefaultTarget { get; }

    /// <summary>
    ///   Key of the Deploy Platform to use as the initial bind of the editor.
    /// </summary>
    [CanBeNull]
    public string DefaultPlatformKey { get; }
  }
}
