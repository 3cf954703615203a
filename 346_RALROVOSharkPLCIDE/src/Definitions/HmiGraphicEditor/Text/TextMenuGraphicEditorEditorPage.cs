/*
 * Declares two editable properties for the text menu page: a text template link and an associated
 * PLC link. It also gives the page type and both properties property-grid metadata covering group,
 * display name, order and editability. Module wires the page into the application: Initialize
 * fills the XML serializer's identification table, maps the page to its view, and hooks template
 * extraction and update routines for the page type. The module's fields are MEF exports that
 * contribute a light theme, a dark theme, one registration per text gadget and a solution
 * validator task.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text
{ 
  /// <summary>
  /// Property definitions tied to TextMenuGraphicEditorPage through the Definition attribute; the
  /// metadata class below keys its entries on these same instances.
  /// </summary>
  public static class TextMenuGraphicEditorPageProperties
  {
    /// <summary>
    /// Simple property holding a TemplateLink, labelled Text Template in the property grid.
    /// </summary>
    [ItemDefinition]
    [Definition( typeof( TextMenuGraphicEditorPage ) )]
    public static readonly PropertyDefinitionBase<TemplateLink> TextTemplateProperty = PropertyDefinitions.DefineSimple<TemplateLink>( "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicText.TextTemplate" );

    /// <summary>
    /// Simple property holding an HmiLinkBase, labelled Associated PLC in the property grid.
    /// </summary>
    [ItemDefinition]
    [Definition( typeof( TextMenuGraphicEditorPage ) )]
    public static readonly PropertyDefinitionBase<HmiLinkBase> AssociatedPlcProperty = PropertyDefinitions.DefineSimple<HmiLinkBase>( "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicText.AssociatedPlc" );
  }

  /// <summary>
  /// The metadata entries are private fields, so no code here reads them; they are reached only
  /// through their ItemDefinition and Definition attributes.
  /// </summary>
  public static class TextMenuGraphicEditorPagePropertiesMetadata
  {
    /// <summary>
    /// Metadata for the page type itself: groups it under the page properties category of the
    /// property grid and allows editing there.
    /// </summary>
    [ItemDefinition]
    [Definition( typeof( Type ) )]
    private static readonly MetadataDefinition m_TextMenuGraphicEditorPageMetadata =
      MetadataDefinition.Create( typeof( TextMenuGraphicEditorPage ),
        MetadataProperties.PropertyGridGroupName, GraphicEditorPageProperties.PagePropertiesCategory,
        MetadataProperties.EditableInPropertyGrid, true
      );

    /// <summary>
    /// GT._ passes the label through gettext, so the grid shows a translated name; order 100
    /// against 110 below puts Text Template ahead of Associated PLC.
    /// </summary>
    [ItemDefinition]
    [Definition( typeof( PropertyDefinitionBase ) )]
    private static readonly MetadataDefinition m_TextTemplateMetadata =
      MetadataDefinition.Create( TextMenuGraphicEditorPageProperties.TextTemplateProperty,
        MetadataProperties.DisplayName, GT._("Text Template"),
        MetadataProperties.PropertyGridOrder, 100,
        MetadataProperties.EditableInPropertyGrid, true
      );

    /// <summary>
    /// Same shape as the text template entry, with order 110 so this row follows it.
    /// </summary>
    [ItemDefinition]
    [Definition( typeof( PropertyDefinitionBase ) )]
    private static readonly MetadataDefinition m_AssociatedPlcMetadata =
      MetadataDefinition.Create( TextMenuGraphicEditorPageProperties.AssociatedPlcProperty,
        MetadataProperties.DisplayName, GT._("Associated PLC"),
        MetadataProperties.PropertyGridOrder, 110,
        MetadataProperties.EditableInPropertyGrid, true
      );
  }

  /// <summary>
  /// Initialize performs registrations with shared application services, while the Export-marked
  /// fields are supplied through MEF composition.
  /// </summary>
  public class Module : IModule
  {
    public void Initialize()
    {
      // Populates the abstract object identification table of RalrovoXmlSerializer, which the XML
      // persistence layer uses.
      RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
      // Maps the page model type to TextMenuGraphicEditorPageView under the default view key of
      // HmiGraphicTemplateEditorView.
      RALROVO.ApplicationModel.View.ViewsManager.RegisterView<TextMenuGraphicEditorPage, Views.HmiGraphicEditor.Text.TextMenuGraphicEditorPageView>(Views.HmiGraphicEditor.HmiGraphicTemplateEditorView.DefaultViewKey);
      // The extractor turns a page of this type into a template.
      RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiTemplateManager.Current.AddExtractor( typeof( TextMenuGraphicEditorPage ), HmiTemplateProcessorsGraphicText.TextMenuGraphicEditorPageToTemplate );
      // The updater refreshes a page from its template; both hooks are keyed by the page type on
      // the current HmiTemplateManager.
      RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiTemplateManager.Current.AddUpdater( typeof( TextMenuGraphicEditorPage ), HmiTemplateProcessorsGraphicText.UpdateTextMenuGraphicEditorPage );
    }

    /// <summary>
    /// Theme exported with its resource dictionary at a relative path and the name Light; the dark
    /// theme below follows the same pattern.
    /// </summary>
    [Export]
    Theme lightTheme = new Theme( new Uri( "Resources/LocalTemplates/Themes/Light.xaml", UriKind.Relative ), "Light" );

    [Export]
    Theme darkTheme = new Theme( new Uri( "Resources/LocalTemplates/Themes/Dark.xaml", UriKind.Relative ), "Dark" );

    /// <summary>
    /// Each registration pairs an exporter type from TextGadgetExport with the gadget type it
    /// handles; a new text gadget needs its own exported pair.
    /// </summary>
    [Export]
    TextGadgetExportRegistration m_AlarmStatusGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.AlarmStatusGadgetExporter ), typeof( AlarmStatusGadget ) );
    [Export]
    TextGadgetExportRegistration m_AlarmPointGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.AlarmPointGadgetExporter ), typeof( AlarmPointGadget ) );
    [Export]
    TextGadgetExportRegistration m_AnalogIndicatorGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.AnalogIndicatorGadgetExporter ), typeof( AnalogIndicatorGadget ) );
    [Export]
    TextGadgetExportRegistration m_AnalogSetterGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.AnalogSetterGadgetExporter ), typeof( AnalogSetterGadget ) );
    [Export]
    TextGadgetExportRegistration m_StaticTextGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.StaticTextGadgetExporter ), typeof( StaticTextGadget ) );
    [Export]
    TextGadgetExportRegistration m_HmiTemplateGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.HmiTemplatetGadgetExporter ), typeof( HmiTemplateGadget ) );
    [Export]
    TextGadgetExportRegistration m_BoolTpgGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.BoolTpgGadgetExporter ), typeof( BoolTPGGadget ) );
    [Export]
    TextGadgetExportRegistration m_IntTpgGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.IntTpgGadgetExporter ), typeof( IntTPGGadget ) );
    [Export]
    TextGadgetExportRegistration m_RealTpgGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.RealTpgGadgetExporter ), typeof( RealTPGGadget ) );
    [Export]
    TextGadgetExportRegistration m_LoginGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.LoginGadgetExporter ), typeof( LoginGadget ) );
    [Export]
    TextGadgetExportRegistration m_DigitalIndicatorGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.DigitalIndicatorGadgetExporter ), typeof( DigitalIndicatorGadget ) );
    [Export]
    TextGadgetExportRegistration m_DigitalSetterGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.DigitalSetterGadgetExporter ), typeof( DigitalSetterGadget ) );
    [Export]
    TextGadgetExportRegistration m_SystemDateTimeIndicatorGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.SystemDateTimeIndicatorGadgetExporter ), typeof( SystemDateTimeIndicatorGadget ) );
    [Export]
    TextGadgetExportRegistration m_SystemDateTimeSetterGadgetRegistration = new TextGadgetExportRegistration( typeof( HmiGraphicEditor.Text.TextGadgetExport.SystemDateTimeSetterGadgetExporter ), typeof( SystemDateTimeSetterGadget ) );

    /// <summary>
    /// Being static, the validator task is created once per class; the attribute gives it two
    /// string identifiers.
    /// </summary>
    [SolutionValidatorExport( "TextMenuToTextMenuPageConversionTask" , "TerminalCapabilitiesUpdateFix")]
    static readonly SolutionValidatorTask m_TextMenuToTextMenuPageConversionTask = TextMenuToTextMenuPageConversionTask.Create();
  }
}
