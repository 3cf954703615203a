/*
 * Declares property-grid metadata for the SCADA protocol parameters. The type entry gets a
 * translated group name but also sets HideInPropertyGrid. The user, password and uri properties
 * each get a translated display name, a translated hint and grid orders 10, 20 and 30. Every entry
 * is a private static field that is not read within the class; only its ItemDefinition and
 * Definition attributes mark it.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// Unlike the other two metadata classes, this one is internal and static, so it cannot be
    /// instantiated or used outside its assembly. Orders 10 to 30 list the username first and the
    /// uri last.
    /// </summary>
    internal static class SCADATerminalProtocolParametersMetadata
    {
        /// <summary>
        /// Metadata of the <see cref="SCADATerminalProtocolParameters"/> type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SCADATerminalProtocolParametersTypeMetadata =
            MetadataDefinition.Create(
                typeof(SCADATerminalProtocolParameters),
                MetadataProperties.PropertyGridGroupName, GT._("SCADA Protocol Parameters"),
                MetadataProperties.HideInPropertyGrid, true
                );

        /// <summary>
        /// Gets or sets the username property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UsernamePropertyMetadata =
            MetadataDefinition.Create(
                SCADATerminalProtocolParameters.User,
                MetadataProperties.DisplayName, GT._("Username"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 10
                );

        /// <summary>
        /// Gets or sets the password property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PasswordPropertyMetadata =
            MetadataDefinition.Create(
                SCADATerminalProtocolParameters.Password,
                MetadataProperties.DisplayName, GT._("Password"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 20
                );

        /// <summary>
        /// Gets or sets the uri property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_UriPropertyMetadata =
            MetadataDefinition.Create(
                SCADATerminalProtocolParameters.Uri,
                MetadataProperties.DisplayName, GT._("Uri"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 30
                );
    }
}
