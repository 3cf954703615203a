using System;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Defines device properties.
  /// </summary>
  public static class DevicePrototypeProperties
  {
    /// <summary>
    /// Defines a property which contains the complete id of the prototype, i.e. is built from all other Ids.
    /// </summary>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> PrototypeIdProperty =
      PropertyDefinitions.DefineGet("DevicePrototype.PrototypeId", x => GetPrototypeId(x), PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which contains the protocol id of the prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> ProtocolIdProperty =
      PropertyDefinitions.DefineGet("DevicePrototype.ProtocolId", x => DeviceProperties.DeviceParameters.Get(x).DefiningProtocol.Name, PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a simple property which contains the protocol id for a factory prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    public static readonly PropertyDefinitionBase<string> ProtocolIdForFactoryPrototypeProperty =
      new SimplePropertyDefinition<string>("DevicePrototype.ProtocolIdForFactory", flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines the full source path of the prototype for loading all properties and metadata.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> PrototypeSourcePathForFullLoad =
      new SimplePropertyDefinition<string>("DevicePrototype.PrototypeSourcePathForFullLoad");

    /// <summary>
    /// Defines a property which contains the model id of the prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> ModelIdProperty =
      new SimplePropertyDefinition<string>("DevicePrototype.ModelId", flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which contains the version id of the prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> VersionIdProperty =
      new SimplePropertyDefinition<string>("DevicePrototype.VersionId", "0", flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which denotes the firmware/hardware code version/variant id of a prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<CodeVersion> PrototypeVersionIdProperty =
      new SimplePropertyDefinition<CodeVersion>("DevicePrototype.PrototypeVersionId", CodeVersion.None, flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which contains the manufacturer id of the prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> ManufacturerIdProperty =
      new SimplePropertyDefinition<string>("DevicePrototype.ManufacturerId", "generic", flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which contains the LifeCycleStatus of the prototype.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<LibraryElementStatus> StatusProperty =
      new SimplePropertyDefinition<LibraryElementStatus>("DevicePrototype.Status", LibraryElementStatus.Development, flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which contains a flag that indicates that the prototype must be kept locked to the chosen communication protocol.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(FactoryPrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<bool >LockForLinkProtocolProperty =
      new SimplePropertyDefinition<bool>("DevicePrototype.LockForLinkProtocol", flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which defines the display name of the manufacturer.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(CompoundDevicePrototype))]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> ManufacturerDisplayNameProperty =
      PropertyDefinitions.DefineSimple("DevicePrototype.Display.ManufacturerDisplayName", string.Empty, flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which defines the display name of the model.
    /// </summary>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> ModelDisplayNameProperty =
      PropertyDefinitions.DefineSimple("DevicePrototype.Display.ModelDisplayName", string.Empty, flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which passively returns the current version id as the string used to display the version.
    /// </summary>
    /// <remarks>
    /// This property is defined here to make it possible for all sorts of displays need not know whether they show a device
    /// or a prototype -- so that this arrangement is transparent to them.
    /// 
    /// Also, in future there could be a richer set of version displayer interpretation than a simple ToString().
    /// </remarks>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> VersionDisplayNameProperty =
      PropertyDefinitions.DefineGet("DevicePrototype.Display.VersionDisplayName", o => VersionIdProperty.Get(o), PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// Defines a property which returns the category to which the prototype currently belongs.
    /// </summary>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    public static readonly PropertyDefinitionBase<string> CategoryPathProperty =
      PropertyDefinitions.DefineSimple("DevicePrototype.Display.CategoryPath", string.Empty, flags: PropertyFlags.DuringSave | PropertyFlags.DuringPaste | PropertyFlags.NotificationChange);

    /// <summary>
    /// A flag to indicate if this prototype is from the user library.
    /// </summary>
    [ItemDefinition]
    [Definition(DocumentTypes.Device)]
    [Definition(typeof (FactoryPrototype))]
    public static readonly PropertyDefinitionBase<bool> IsUserPrototypeProperty =
      PropertyDefinitions.DefineSimple("DevicePrototype.IsUserPrototype", false);

    /// <summary>
    /// Returns the complete prototype id from manufacturer, model, version, and code version ids.
    /// </summary>
    /// <param name="o">Device or prototype object.</param>
    /// <returns>Complete prototype id.</returns>
    public static string GetPrototypeId(object o)
    {
      StringBuilder sb = new StringBuilder();
      // The id is built from the segments protocol.manufacturer.model[.version][.codeVersion].
      // With the initial values "generic" and "0" and no code version, a protocol "P" and model
      // "M1" give "P.generic.M1.0".
      sb.Append(ProtocolIdProperty.Get(o));
      sb.Append('.');
      sb.Append(ManufacturerIdProperty.Get(o));
      sb.Append('.');
      sb.Append(ModelIdProperty.Get(o));
      String versionId = VersionIdProperty.Get(o);
      // Only null skips the version segment. An empty string still appends a trailing dot, for
      // example "P.generic.M1.".
      if (versionId != null)
      {
        sb.Append('.');
        sb.Append(versionId);
      }
      CodeVersion codeVersionId = PrototypeVersionIdProperty.Get(o);
      // CodeVersion.None is the initial value and means no variant was chosen. It is left out so
      // that prototypes without a variant keep the shorter id.
      if (codeVersionId != null && codeVersionId!= CodeVersion.None)
      {
        sb.Append('.');
        // When a variant is set it is appended as one more dot-separated segment, using its
        // ToString() form.
        sb.Append(codeVersionId.ToString());
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns the complete prototype save id for the given prototype object.
    /// </summary>
    /// <param name="o">Device or prototype object.</param>
    public static string GetPrototypeSaveName(object o)
    {
      // Unlike GetPrototypeId, the save name leaves out the protocol id, so it starts at the
      // manufacturer, for example "generic.M1.0". Prototypes that differ only by protocol
      // therefore get the same save name.
      string result = SH.Format("{0}.{1}", ManufacturerIdProperty.Get(o), ModelIdProperty.Get(o));
      // The version property is read twice here, once for the check and once for the value. Both
      // reads are expected to return the same value.
      if (VersionIdProperty.Get(o) != null)
      {
        result += SH.Format(".{0}", VersionIdProperty.Get(o));
      }
      CodeVersion codeVersionId = PrototypeVersionIdProperty.Get(o);
      if (codeVersionId != null && codeVersionId != CodeVersion.None)
      {
        // SH.Format is used here, while GetPrototypeDisplayViewString uses String.Format. Both
        // produce the same dot-joined segments for these placeholders.
        result += SH.Format(".{0}",codeVersionId.ToString());
      }
      return result;
    }

    /// <summary>
    /// Returns the displayable prototype view id.
    /// </summary>
    /// <param name="o">Device or prototype object.</param>
    public static string GetPrototypeViewString(object o)
    {
      StringBuilder sb =new StringBuilder();

      // The view string omits both the protocol and the manufacturer, so it starts at the model,
      // for example "M1.0". It uses the same null and None rules as GetPrototypeId.
      sb.Append(ModelIdProperty.Get(o));
      string versionId = VersionIdProperty.Get(o);
      if (versionId != null)
      {
        sb.Append('.');
        sb.Append(versionId);
      }
      CodeVersion codeVersionId = PrototypeVersionIdProperty.Get(o);
      if (codeVersionId != null && codeVersionId != CodeVersion.None)
      {
        sb.Append('.');
        sb.Append(codeVersionId.ToString());
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns the displayable prototype as used in the new project dialog.
    /// </summary>
    /// <param name="prototype">Device or prototype object.</param>
    public static string GetPrototypeDisplayViewString(object prototype)
    {
      CodeVersion codeVersionId = PrototypeVersionIdProperty.Get(prototype);

      // The code-version variant appears in parentheses here, while the other builders append it
      // as a dot-separated segment. Without a variant the result is just "model.version", taken
      // from the display names rather than the ids.
      if (codeVersionId != null && codeVersionId != CodeVersion.None)
      {
        return String.Format("{0}.{1} ({2})", ModelDisplayNameProperty.Get(prototype), VersionDisplayNameProperty.Get(prototype), codeVersionId.ToString());
      }
      // Both display names start out as empty strings, so an unset model display name gives a
      // result that begins with a dot.
      return String.Format("{0}.{1}", ModelDisplayNameProperty.Get(prototype), VersionDisplayNameProperty.Get(prototype));
    }
  }
}
