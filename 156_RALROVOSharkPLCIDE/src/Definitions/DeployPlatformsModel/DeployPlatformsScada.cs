/*
 * Holds the SCADA deploy platform declarations and the data point table validation helpers. The
 * helpers flatten a template's item hierarchy and validate each item and its gadget. Each result
 * goes to the emitter, and the item gets an error or warning flag plus a process-wide numeric id
 * linking it to its validation row. The other static classes register the SCADA platform, a
 * sub-platform mapping, two editors and the exporter through attributes on static fields.
 */
#nullable enable
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using DpTableGadget = RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel.DpTableGadget;
using DpTableItemProperties = RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel.DpTableItemProperties;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
 public static class DataPointTableValidationHelpers
 {
  /// <summary>
  /// The lock and counter are shared by every DpTableItem in the process. Because the counter is
  /// incremented before use, the first id handed out is 1.
  /// </summary>
  private static readonly object m_ErrorIdGenLock = new object();
  private static int m_GlobalErrorIdCounter = 0;

  //This function should be called from the validation function from DataPointTableTemplate instances.
  //This one additionally sets item in the DpTable item hierarchy to error, so that the error count
  //value is shown in the table.
  //It also makes sure that the error is listed as a child item in the validation table
  public static void EmitDpTableItemValidationResult(IValidationResultEmitter output, DpTableItem item,
                                                     ValidationResult validationResult, PropertyDefinitionBase? property = null)
  {
   if (validationResult is null)
    return;

   // -1 means no related object; it stays -1 when item is null or the result is below warning
   // level.
   int relatedObjectId = -1; //None by default
   int secondaryObjectId = -1;

   Item[]? relatedItems = null;
   if (item is not null)
   {
    // Takes the last element of item.ParentsAndSelf(). If its ParentTemplate is a DpTableTemplate
    // whose ParentItem is an Item, that container is reported as the related item.
    if (DpTableItemProperties.ParentTemplate.Get(item.ParentsAndSelf().Last()) is DpTableTemplate parentTemplate
        && parentTemplate.ParentItem is Item templateContainer)
     relatedItems = new[] { templateContainer };

    // Error and higher set only the error flag; a warning sets only the warning flag. Both
    // branches give the item an id.
    if (validationResult.Level >= ValidationResult.Levels.Error)
    {
     DpTableItemProperties.HasErrorProperty.Set(item, true);
     relatedObjectId = GetCreateErrorId(item);
    }
    else if (validationResult.Level >= ValidationResult.Levels.Warning)
    {
     DpTableItemProperties.HasWarningProperty.Set(item, true);
     relatedObjectId = GetCreateErrorId(item);
    }
   }

   output.EmitValidationResult(validationResult, relatedItems,
                               relatedObjectId, secondaryObjectId, property);
  }

  /// <summary>
  /// Uses a double-checked lock: the first read skips locking when the item already has an id, and
  /// the re-read inside the lock keeps two threads from giving one item two ids. For example, the
  /// first new item gets 1 and the next gets 2, while asking again for the first still returns 1.
  /// </summary>
  public static int GetCreateErrorId(DpTableItem item)
  {
   var existing = DpTableItemProperties.ErrorIdProperty.Get(item);
   if (existing is null)
   {
    lock (m_ErrorIdGenLock)
    {
     existing = DpTableItemProperties.ErrorIdProperty.Get(item);
     if (existing is null)
     {
      existing = Interlocked.Increment(ref m_GlobalErrorIdCounter);
      DpTableItemProperties.ErrorIdProperty.Set(item, existing);
     }
    }
   }

   return existing.Value;
  }

  /// <summary>
  /// Each tuple from CommonPropertyValidation carries the property in Item1 and the result in
  /// Item2.
  /// </summary>
  public static void GenericDataPointTableValidation(IValidationResultEmitter output,
                                                     Item targetDevice, DeployPlatformRegistration platform,
                                                     DpTableTemplate template)
  {
   //we don't care about template validation bug here (DON'T use this function from template validation!)
   var flattenedItemHierarchy = template.Items.WithDescendantsFlat();
   foreach (var item in flattenedItemHierarchy)
   {
    var validationErrors = item.CommonPropertyValidation(platform, targetDevice);
    foreach (var t in validationErrors)
     EmitDpTableItemValidationResult(output, item, t.Item2, t.Item1);

    // Gadget results are emitted against the owning table item, so they count toward that row's
    // error flag and id.
    if (DpTableItemProperties.GadgetProperty.Get(item) is DpTableGadget gadget)
    {
     var gadgetValidationErrors = gadget.CommonPropertyValidation(platform, targetDevice);
     foreach (var t in gadgetValidationErrors)
      EmitDpTableItemValidationResult(output, item, t.Item2, t.Item1);
    }
   }
  }
 }

 public static class DeployPlatformsScada
 {
  /// <summary>
  /// Key shared by the exporter and validator registration attributes.
  /// </summary>
  public const string ScadaPlatformKey = "scada";

  public const string ScadaSpecificValidation = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaSpecific";
  public const string ScadaExcludedValidation = "RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel.ScadaExcluded";

  /// <summary>
  /// Exported through MEF as a DeployPlatform so the platform can be discovered.
  /// </summary>
  [Export(typeof(DeployPlatform))]
  public static readonly DeployPlatform ScadaPlatform =
   new(ScadaPlatformKey, GT._("Scada"), "capabilities.hmi.scada", "capabilities.memory.scada");

  [DeployPlatformSubPlatformRegistration("display", "schemas")]
  private static readonly DeployPlatform m_ScadaSubPlatform = ScadaPlatform;
 }

 /// <summary>
 /// Registers the HMI graphic template editor and the data point table editor to the SCADA
 /// platform.
 /// </summary>
 internal static class EditorDeclarationsScada
 {
  /****************************** Editors ******************************/
  [DeployPlatformEditorRegistration(typeof(RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.HmiGraphicTemplateEditorView))]
  private static readonly DeployPlatform m_SchemaEditorToPlatform = DeployPlatformsScada.ScadaPlatform;

  [DeployPlatformEditorRegistration(typeof(RALROVO.SharkPLC.IDE.Views.DataPointTableEditor))]
  private static readonly DeployPlatform m_DpTableEditorToPlatform = DeployPlatformsScada.ScadaPlatform;
 }

 /// <summary>
 /// Registers a single DefaultScadaExporter instance for the SCADA platform key.
 /// </summary>
 internal static class ExporterDeclarationsScada
 {
  [DeployPlatformExporter(DeployPlatformsScada.ScadaPlatformKey, "scada")]
  public static readonly IDeployPlatformExporter ScadaExporter = new DefaultScadaExporter();
 }
}
