/*
 * Holds localized error messages for exporting HMI graphic templates and a serializable
 * export-info object that pairs a template link with an export path. The export-info class keeps
 * both values in property definitions declared in a companion static class. The flags set there
 * mark each value as persistable, deep-cloneable and shown in the property grid. The template id
 * and the template are derived from the link on every read. Reading and writing delegate to the
 * property serializer, which works over those same property definitions.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor {
    /// <summary>
    /// Each message is an expression-bodied property, so the translation lookup runs on every
    /// access instead of being captured once.
    /// </summary>
    public static class HmiGraphicTemplateExportErrors {
        /// <summary>
        /// Arguments are the actual page count, then the allowed maximum. TooManyGadgets takes the
        /// page name, the actual gadget count and the maximum, in that order.
        /// </summary>
        public static string TooManyPages => RALROVO.Core.Gettext.GT._("Template contains more pages ({0}) than is allowed ({1}).");
        public static string TooManyGadgets => RALROVO.Core.Gettext.GT._("Page '{0}' contains more gadgets ({1}) than is allowed ({2}).");

        public static string InvalidUserGroupOnPage => RALROVO.Core.Gettext.GT._("Invalid or missing UserGroup set, this page won't be visible.");
        public static string UnusedUserGroupOnPage => RALROVO.Core.Gettext.GT._("UserGroup isn't used by any users.");
        public static string NoVisibleOrValidPages => RALROVO.Core.Gettext.GT._("Template has no visible (and valid) pages.");

        /// <summary>
        /// The first argument is the variable link text and the second is the series name. The
        /// following series and axis messages also name the series or axis last or alone.
        /// </summary>
        public static string UnableToWriteVarLinkOnSeries => RALROVO.Core.Gettext.GT._("Unable to write variable link '{0}', check if Variable on series '{1}' is set properly and build the project again.");
        public static string UnknownYAxisReferenceOnSeries => RALROVO.Core.Gettext.GT._("Unable to find YAxis '{0}', check if YAxis on series '{1}' is set to correct Axis.");
        public static string InvalidMinMaxOnAxis => RALROVO.Core.Gettext.GT._("Min cannot be greater than Max on Axis '{0}'.");
        public static string NoVariableHistoryIdOnSeries => RALROVO.Core.Gettext.GT._("Unable to find HistoryId for variable '{0}' on series '{1}'.");
        public static string NoChartAxisOrSeriesMappings => RALROVO.Core.Gettext.GT._("Chart Mappings doesn't contain any series or axis.");

        public static string DecimalSpacesInFormatStringForString => RALROVO.Core.Gettext.GT._("Decimal spaces in Format String for string type variable makes no sense.");
        public static string UnableToProcessSVGImage => RALROVO.Core.Gettext.GT._("Unable to process SVG image {0} (reason: {1})");
    }

    /// <summary>
    /// The fixed GUID is the value TypeId reports for this type when it is serialized.
    /// </summary>
    [SerializationGuid("7C87C494-4337-41CE-8AA2-A195800D391B")]
    public class HmiGraphicTemplateExportInfo : PropertyChangedNotifierBase, IExposedChangedNotificationMethod, IRalrovoSerializable {
        public HmiGraphicTemplateExportInfo() {
            
        }

        /// <summary>
        /// A null source is accepted and leaves the instance in the same empty state as the
        /// parameterless constructor.
        /// </summary>
        public HmiGraphicTemplateExportInfo(HmiGraphicTemplateExportInfo other) {
            if (other != null)
                Factory.Current.DeepInto(other, this);
        }

        public GraphicTemplateLink TargetTemplateLink { get => HmiGraphicTemplateExportInfoProperties.TargetTemplateLink.Get(this); set => HmiGraphicTemplateExportInfoProperties.TargetTemplateLink.Set(this, value); }

        /// <summary>
        /// With no link set, TemplateId is Guid.Empty and TargetTemplate is null. The as cast also
        /// yields null when the linked template is not an HmiGraphicTemplate.
        /// </summary>
        public Guid TemplateId => TargetTemplateLink?.TemplateId ?? Guid.Empty;
        public HmiGraphicTemplate TargetTemplate => TargetTemplateLink?.Template as HmiGraphicTemplate;

        public string ExportPath { get => HmiGraphicTemplateExportInfoProperties.ExportPath.Get(this); set => HmiGraphicTemplateExportInfoProperties.ExportPath.Set(this, value); }

        /// <summary>
        /// Explicit implementation that forwards to the base notifier, so code holding only the
        /// interface can raise change events on this object.
        /// </summary>
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName) {
            this.RaisePropertyChanged(propertyName);
        }

        #region IRalrovoSerializable
        /// <summary>
        /// Both values use GetType(), so a derived instance reports its own runtime type's name and
        /// GUID, not this class's.
        /// </summary>
        public string DefaultName { get { return this.GetType().FullName; } }
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }
        public void ReadFrom(IReader reader) {
            PropertySerializer.ReadProperties(reader, this);
        }

        public void WriteTo(IWriter writer) {
            PropertySerializer.WriteProperties(writer, this);
        }
        #endregion
    }

    /// <summary>
    /// Property keys follow the "ClassName.Property" pattern and must stay stable because they
    /// identify the persisted values. Both properties are Persistable, DeepClone and
    /// PropertyGridDisplayed.
    /// </summary>
    public static class HmiGraphicTemplateExportInfoProperties {
        [ItemDefinition, Definition(typeof(HmiGraphicTemplateExportInfo))]
        public static readonly PropertyDefinitionBase<GraphicTemplateLink> TargetTemplateLink = PropertyDefinitions.DefineSimple<GraphicTemplateLink>("HmiGraphicTemplateExportInfo.TargetTemplateLink",
                                                 null,
                                                 null,
                                                 PropertyFlags.Persistable | PropertyFlags.DeepClone | PropertyFlags.PropertyGridDisplayed);

        [ItemDefinition, Definition(typeof(HmiGraphicTemplateExportInfo))]
        public static readonly PropertyDefinitionBase<string> ExportPath = PropertyDefinitions.DefineSimple<string>("HmiGraphicTemplateExportInfo.ExportPath",
                                                 null,
                                                 null,
                                                 PropertyFlags.Persistable | PropertyFlags.DeepClone | PropertyFlags.PropertyGridDisplayed);
    }
}
