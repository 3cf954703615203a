using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.SolutionTree;

/// <summary>
/// Класс для расширения метаданных для свойств и классов  
/// </summary>
internal static class NetworkItemViewMetadata
{
    /// <summary>
    /// Путь до подгруппы в свойствах
    /// </summary>
    private static readonly PropertyPath m_RoutingPropertyPath = new PropertyPath
    {
        GT._("Routing")
    };

    /// <summary>
    /// Расширение метаданных "Способ назначения адреса шлюза"
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition m_NspIpModeMetadata =
        MetadataDefinition.Create(typeof(NspIpMode),

            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                {
                    NspIpMode.Static,
                    GT._("Static")
                },
                {
                    NspIpMode.Dhcp,
                    GT._("Dhcp")
                },
                {
                    NspIpMode.RoutingTable,
                    GT._("Routing Table")
                }
            }
        );

    /// <summary>
    /// Расширение метаданных для класса NetworkItemView
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition networkItemViewMetadata =
        MetadataDefinition.Create(typeof(NetworkItemView),

            // Аттрибуты для отображения в инспекторе свойств
            MetadataProperties.EditableInPropertyGrid, true,

            // network property group
            MetadataProperties.PropertyGridGroupName, GT._("Network Configuration"),

            // Иконка
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HwTools;component/Resources/Images/network_16_enabled.png"
        );

    /// <summary>
    /// Расширение метаданных для класса NetworkInterfaceReferenceView
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition networkInterfaceReferenceViewMetadata =
        MetadataDefinition.Create(typeof(NetworkInterfaceReferenceView),

            // Аттрибуты для отображения в инспекторе свойств
            MetadataProperties.EditableInPropertyGrid, true,

            MetadataProperties.PropertyGridGroupName, GT._("Network Interface Reference"),

            // Иконка
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HwTools;component/Resources/Images/networkInterfaceReference_16_enabled.png"
        );

    /// <summary>
    /// Расширение метаданных для свойств DefaultGatewayConfigurationCore
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_DefaultGatewayConfigurationPropertyMetadata =
        MetadataDefinition.Create(NetworkItemViewProperties.DefaultGatewayConfigurationProperty,

            // Не использовать имя из свойства
            MetadataProperties.DisplayName, GT._("Default Gateway Configuration"),

            // Позиция
            MetadataProperties.PropertyGridOrder, 10,

            // Местоположение
            MetadataProperties.PropertyGridGroupPath, m_RoutingPropertyPath
        );

    /// <summary>
    /// Расширение метаданных для свойств GatewayProperty
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_GatewayPropertyMetadata =
        MetadataDefinition.Create(NetworkItemViewProperties.GatewayProperty,

            // Не использовать имя из свойства
            MetadataProperties.DisplayName, GT._("Gateway"),

            // Позиция
            MetadataProperties.PropertyGridOrder, 15,

            // Местоположение
            MetadataProperties.PropertyGridGroupPath, m_RoutingPropertyPath
        );

    /// <summary>
    /// Расширение метаданных для свойств RoutingTableProperty
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_RoutingTablePropertyMetadata =
        MetadataDefinition.Create(NetworkItemViewProperties.RoutingTableProperty,

            // Не использовать имя из свойства
            MetadataProperties.DisplayName, GT._("Routing Table"),

            // Позиция
            MetadataProperties.PropertyGridOrder, 16,

            // Местоположение
            MetadataProperties.PropertyGridGroupPath, m_RoutingPropertyPath
        );

    /// <summary>
    /// Расширение метаданных для свойств DnsIpModeProperty
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_DnsIpModePropertyMetadata =
        MetadataDefinition.Create(NetworkItemViewProperties.DnsIpModeProperty,

            // Не использовать имя из свойства
            MetadataProperties.DisplayName, GT._("DNS Configuration"),

            // Позиция
            MetadataProperties.PropertyGridOrder, 20
        );

    /// <summary>
    /// Расширение метаданных для свойств DnsProperty
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_DnsPropertyMetadata =
        MetadataDefinition.Create(NetworkItemViewProperties.DnsProperty,

            // Не использовать имя из свойства
            MetadataProperties.DisplayName, GT._("DNS"),

            // Позиция
            MetadataProperties.PropertyGridOrder, 25
        );
}
