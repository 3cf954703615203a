/*
 * Defines three settings on GraphicEditorPage, a screen-saver switch, a brightness value and a
 * time interval, and gives each one a label, a sort order and a group in the property grid. The
 * first class builds the typed definitions with PropertyDefinitions.DefineSimple. The second class
 * reads those static fields to build one MetadataDefinition for each.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK {
    public static class EwMkGraphicEditorPageProperties {

        /// <summary>
        /// Each definition passes a string key, a literal value, a lambda that ignores its
        /// argument, and two flags joined with bitwise OR. Here the literal and the lambda both
        /// give false.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<bool> IsScreenSaverProperty =
           PropertyDefinitions.DefineSimple<bool>("RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.IsScreenSaver", false, _ => false, PropertyFlags.ChildOrSelf | PropertyFlags.AffectsCompiledHmi);        


        /// <summary>
        /// Unlike IsScreenSaver, the literal (0) and the lambda result (100u) differ. Which of the
        /// two a page reports is decided inside DefineSimple.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<uint> BrightnessProperty =
           PropertyDefinitions.DefineSimple<uint>(
               "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.Brightness", 
               0,
               _ => 100u, PropertyFlags.ChildOrSelf | PropertyFlags.AffectsCompiledHmi);


        /// <summary>
        /// Follows the same pattern as Brightness, with literal 0 and lambda result 60u. Its grid
        /// label shows the value in seconds.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(GraphicEditorPage))]
        public static readonly PropertyDefinitionBase<uint> TimeIntervalProperty =
           PropertyDefinitions.DefineSimple<uint>(
               "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.TimeInterval",
               0,
               _ => 60u, PropertyFlags.ChildOrSelf | PropertyFlags.AffectsCompiledHmi);



    }

    public static class EwMkGraphicEditorPagePropertiesMetadata {
                
        /// <summary>
        /// Static initializers run in textual order, so this path must stay above the metadata
        /// fields that read it. If it were moved below them, it would still be null when they are
        /// built. All three entries share this one instance, so they appear under a single Screen
        /// Saver group.
        /// </summary>
        private static readonly PropertyPath m_ScreenSaverPropertyPath = new PropertyPath { GT._("Screen Saver") };


        /// <summary>
        /// Orders 10, 15 and 20 sort the group as Screen Saver, Time Interval, Brightness, and the
        /// gaps leave room to insert entries between them.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IsScreenSaverPropertyMetadata =
           MetadataDefinition.Create(EwMkGraphicEditorPageProperties.IsScreenSaverProperty,
              DisplayName, GT._("Screen Saver"),
              PropertyGridOrder, 10,
              PropertyGridGroupPath, m_ScreenSaverPropertyPath
              );

        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TimeIntervalPropertyMetadata =
           MetadataDefinition.Create(EwMkGraphicEditorPageProperties.TimeIntervalProperty,
              DisplayName, GT._("Time Interval [s]"),
              PropertyGridOrder, 15,
              PropertyGridGroupPath, m_ScreenSaverPropertyPath
              );


        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_BrightnessPropertyMetadata =
           MetadataDefinition.Create(EwMkGraphicEditorPageProperties.BrightnessProperty,
              DisplayName, GT._("Brightness [%]"),
              PropertyGridOrder, 20,
              PropertyGridGroupPath, m_ScreenSaverPropertyPath              
              );        



    }

}
