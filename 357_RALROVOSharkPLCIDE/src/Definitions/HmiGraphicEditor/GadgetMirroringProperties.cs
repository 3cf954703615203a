/*
 * Declares static property definitions, all flagged Transient, that attach a dictionary of
 * GadgetMirrorPropertyHolder items, keyed by NonPersistentMirrorKey, to gadget templates, popups
 * and MirroredGraphicEditorPage. Each holder then carries its own chart mappings and a
 * MirroredChartMappingsKey.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System.Collections.Generic;
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class GadgetMirroringProperties
    {
        public GadgetMirroringProperties()
        {
        }
        /// <summary>
        /// The default is null, so reads return null until a dictionary is assigned. The three
        /// Definition attributes make the property available on all three owner kinds.
        /// </summary>
        [Definition("gadgetTemplate")]
        [Definition("popup")]
        [Definition(typeof(MirroredGraphicEditorPage))]
        [ItemDefinition]
        public static readonly ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<Dictionary<NonPersistentMirrorKey, GadgetMirrorPropertyHolder>> NonPersistentChildPropertyHoldersProperty = ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<Dictionary<NonPersistentMirrorKey, GadgetMirrorPropertyHolder>>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.NonPersistentChildPropertyHolders", null, null, ApplicationModel.Infrastructure.Document.PropertyFlags.Transient);
        /// <summary>
        /// The default is taken from GadgetProperties.ChartMappingsProperty, so a holder starts
        /// with the same mappings a gadget gets by default. Reading it here triggers the static
        /// initialization of GadgetProperties.
        /// </summary>
        [Definition(typeof(GadgetMirrorPropertyHolder))]
        [ItemDefinition]
        public static readonly ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<ChartMappings> MirroredChartMappingsProperty = ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<ChartMappings>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.MirroredChartMappings", GadgetProperties.ChartMappingsProperty.DefaultValue, null, ApplicationModel.Infrastructure.Document.PropertyFlags.Transient);
        /// <summary>
        /// There is no default key, so a holder's key stays null until it is set.
        /// </summary>
        [Definition(typeof(GadgetMirrorPropertyHolder))]
        [ItemDefinition]
        public static readonly ApplicationModel.Infrastructure.Document.PropertyDefinitionBase<MirroredChartMappingsKey> MirroredChartMappingsKeyProperty = ApplicationModel.Infrastructure.Document.PropertyDefinitions.DefineSimple<MirroredChartMappingsKey>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetProperties.MirroredChartMappingsKey", null, null, ApplicationModel.Infrastructure.Document.PropertyFlags.Transient);
    }
}
