/*
 * Holds the settings for one HMI text template export job as values in the document property store
 * rather than in fields. Each of the three static definitions is bound to HmiTemplateExportInfo,
 * and the instance properties read and write through them. PropertySerializer persists the
 * instance, and the copy constructor clones one through Factory. TargetTemplate and ExportKey are
 * derived: the first resolves the stored link, and the second is worked out on each read from the
 * template type and the associated terminal's hardware capabilities.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    ///     Static methods used to access and manipulate properties defined in <see cref="HmiTemplateExportInfo"/>.
    /// </summary>
    public static class HmiTemplateExportInfoProperties
    {
        /// <summary>
        /// Each definition is registered for HmiTemplateExportInfo under a dotted key and flagged
        /// Browsable and Serializable.
        /// </summary>
        [ItemDefinition, Definition(typeof(HmiTemplateExportInfo))]
        public static readonly PropertyDefinitionBase<TemplateLink> TargetTemplateLink =
            PropertyDefinitions.DefineSimple<TemplateLink>("HmiEditor.HmiTemplateExportInfo.TargetTemplateLink", null, null,
                PropertyFlags.Browsable | PropertyFlags.Serializable);

        [ItemDefinition, Definition(typeof(HmiTemplateExportInfo))]
        public static readonly PropertyDefinitionBase<string> ExportPath =
            PropertyDefinitions.DefineSimple<string>("HmiEditor.HmiTemplateExportInfo.ExportPath", null, null,
                PropertyFlags.Browsable | PropertyFlags.Serializable);

        [ItemDefinition, Definition(typeof(HmiTemplateExportInfo))]
        public static readonly PropertyDefinitionBase<string> ExportKey =
            PropertyDefinitions.DefineSimple<string>("HmiEditor.HmiTemplateExportInfo.ExportKey", null, null,
                PropertyFlags.Browsable | PropertyFlags.Serializable);
    }

    /// <summary>
    ///     Object that contains all the relevant information needed for a Hmi Template export job.
    /// </summary>
    [SerializationGuid("B7E74DB9-1B1C-43A1-BE2A-F484D88127DB")]
    public class HmiTemplateExportInfo : PropertyChangedNotifierBase, IExposedChangedNotificationMethod, IRalrovoSerializable
    {
        #region constructors & public methods

        public HmiTemplateExportInfo()
        { }

        /// <summary>
        /// A null source leaves the new instance with default property values; otherwise every
        /// property is deep-copied into this one.
        /// </summary>
        public HmiTemplateExportInfo(HmiTemplateExportInfo other)
        {
            if(other != null)
                Factory.Current.DeepInto(other, this);
        }
        #endregion

        #region Properties
        public TemplateLink TargetTemplateLink
        {
            get { return HmiTemplateExportInfoProperties.TargetTemplateLink.Get(this); }
            set { HmiTemplateExportInfoProperties.TargetTemplateLink.Set(this, value); }
        }

        /// <summary>
        /// Reading gives null when no link is stored or the linked template is not an
        /// HmiTextTemplate. Writing stores a link built from the template's parent item reference,
        /// so a null template or missing parent passes null to TemplateLink.Create.
        /// </summary>
        public HmiTextTemplate TargetTemplate
        {
            get { return TargetTemplateLink?.Template as HmiTextTemplate; }
            set { HmiTemplateExportInfoProperties.TargetTemplateLink.Set(this, TemplateLink.Create(value?.ParentItem?.GetRef())); }
        }

        public string ExportPath
        {
            get { return HmiTemplateExportInfoProperties.ExportPath.Get(this); }
            set { HmiTemplateExportInfoProperties.ExportPath.Set(this, value); }
        }

        public string ExportKey
        {
            get
            {
                // Only Export and StandaloneExcel templates yield a key; a missing template or any
                // other type gives an empty string.
                var targetTemplate = TargetTemplate;
                if(targetTemplate == null)
                    return string.Empty;

                if(targetTemplate.TemplateType == HmiTemplateType.Export || targetTemplate.TemplateType == HmiTemplateType.StandaloneExcel)
                {
                    // The terminal's hardware capabilities are consulted only when the associated
                    // reference exists and is resolved.
                    if(targetTemplate.AssociatedReference != null && targetTemplate.AssociatedReference.IsResolved)
                    {
                        var hwCaps = TerminalProperties.HwCapabilities.Get(targetTemplate.AssociatedReference.Element);
                        if(hwCaps != null)
                        {
                            var export = hwCaps.TryGetValue("capabilities.hmi.chardisplay.exporter", "");
                            // The character display exporter takes precedence, and the terminal
                            // platform exporter is the fallback. If both are empty, the empty
                            // string is returned rather than the default names below.
                            if(export == "")
                                export = hwCaps.TryGetValue("capabilities.terminalplatform.exporter", "");
                            return export;
                        }
                    }

                    // Reached when there is no resolved terminal or it has no capabilities. A
                    // StandaloneExcel template gives the XML exporter key, and an Export template
                    // gives the terminal exporter key.
                    return targetTemplate.TemplateType == HmiTemplateType.StandaloneExcel ? "HmiEditor.TextTemplate.XmlExporter" : "HmiEditor.TextTemplate.TerminalExporter";
                }
                return string.Empty;
            }
            // The setter writes to the property store, while the getter above always derives the
            // key.
            set { HmiTemplateExportInfoProperties.ExportKey.Set(this, value); }
        }

        #endregion

        #region IExposedChangedNotificationMethod Members

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            // Forwards to the base class so code holding only the interface can raise change
            // notifications for this object.
            RaisePropertyChanged(propertyName);
        }
        #endregion

        #region IRalrovoSerializable Members

        /// <see cref="IRalrovoSerializable"/>
        public string DefaultName
        {
            get { return GetType().FullName; }
        }

        public Guid TypeId
        {
            // Uses GetType so that a subclass reports the GUID from its own SerializationGuid
            // attribute.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Property values are restored from the reader into this instance's property store.
            PropertySerializer.ReadProperties(reader, this);
        }

        public void WriteTo(IWriter writer)
        {
            // The registered property values are written out, so reading them back with ReadFrom
            // restores the job.
            PropertySerializer.WriteProperties(writer, this);

        }
        #endregion
    }
}
