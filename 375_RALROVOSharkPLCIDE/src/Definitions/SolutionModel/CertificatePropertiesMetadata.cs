/*
 * Attaches property-grid metadata to the certificate settings. The CertificateParameters type gets
 * the translated group name "Certificates", and RuntimePartParameters.CertificateProperty is
 * hidden from the grid. Each of the four enable flags gets a translated display name and an order
 * value. The fields are private and are reached only through their ItemDefinition and Definition
 * attributes: the group entry is keyed by Type and the property entries by PropertyDefinitionBase.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class CertificatePropertiesMetadata
    {
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition certificatePropertiesMeta = MetadataDefinition.Create(
            typeof (CertificateParameters),
            MetadataProperties.PropertyGridGroupName, GT._("Certificates"));

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition certificatesMeta = MetadataDefinition.Create(
           RuntimePartParameters.CertificateProperty,
               MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// The order values run 10, 20, 30 and 40. The gaps of ten leave room to insert a new flag
        /// between two existing ones without renumbering the others.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition enableDefaultCAMeta = MetadataDefinition.Create(
            CertificateParameters.EnableDefaultCAProperty,
            MetadataProperties.DisplayName, GT._("Enable Default CA"),
            MetadataProperties.PropertyGridOrder, 10);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition enableUserCAMeta = MetadataDefinition.Create(
            CertificateParameters.EnableUserCAProperty,
            MetadataProperties.DisplayName, GT._("Enable User CA"),
            MetadataProperties.PropertyGridOrder, 20);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition enableServerCertificatesMeta = MetadataDefinition.Create(
            CertificateParameters.EnableServerCertificateProperty,
            MetadataProperties.DisplayName, GT._("Enable Server Certificate"),
            MetadataProperties.PropertyGridOrder, 30);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition enableWebserverCertificateMeta = MetadataDefinition.Create(
            CertificateParameters.EnableWebserverCertificateProperty,
            MetadataProperties.DisplayName, GT._("Enable Webserver Certificate"),
            MetadataProperties.PropertyGridOrder, 40);
    }
}
