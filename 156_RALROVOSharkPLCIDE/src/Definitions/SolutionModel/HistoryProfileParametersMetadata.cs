/*
 * Attaches property-grid metadata to the history profile type and to its property definitions: a
 * group name for the type, and display names, sort order and visibility for the properties. Every
 * field is private and nothing in this class reads it, so its effect depends on code that finds it
 * through its Definition and ItemDefinition attributes. Only the URL, user and password entries
 * lack HideInPropertyGrid, so they are the only properties left visible, ordered 100, 110 and 120.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class HistoryProfileParametersMetadata
    {
        /// <summary>
        /// Uses typeof(System.Type) because this entry describes a type, while the entries below
        /// describe property definitions.
        /// </summary>
        [Definition(typeof(System.Type))]
        [ItemDefinition]
        static readonly MetadataDefinition m_HistoryProfileParametersTypeMetadata = MetadataDefinition.Create(typeof(HistoryProfileParameters),
            MetadataProperties.PropertyGridGroupName, GT._("History Profile"));


        /// <summary>
        /// Hidden, yet ordered 98, with Name at 99, so both would sort before the visible entries
        /// if they were shown.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_Id = MetadataDefinition.Create(HistoryProfileParameters.Id,
            MetadataProperties.DisplayName, GT._("Id"),
            MetadataProperties.PropertyGridOrder, 98,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_Name = MetadataDefinition.Create(HistoryProfileParameters.Name,
            MetadataProperties.DisplayName, GT._("Name"),
            MetadataProperties.PropertyGridOrder, 99,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_Url = MetadataDefinition.Create(HistoryProfileParameters.Url,
            MetadataProperties.DisplayName, GT._("%NotBranded%DB Url"),
            MetadataProperties.PropertyGridOrder, 100);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_User = MetadataDefinition.Create(HistoryProfileParameters.User,
            MetadataProperties.DisplayName, GT._("%NotBranded%DB User"),
            MetadataProperties.PropertyGridOrder, 110);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_Password = MetadataDefinition.Create(HistoryProfileParameters.Password,
            MetadataProperties.DisplayName, GT._("%NotBranded%DB Password"),
            MetadataProperties.PropertyGridOrder, 120);

        /// <summary>
        /// From here the orders rise in steps of 5 or 10 up to 140 for DbKeys, and every one of
        /// these entries is hidden.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_DecimalPlaces = MetadataDefinition.Create(HistoryProfileParameters.DecimalPlaces,
            MetadataProperties.DisplayName, GT._("Decimal Places (for double)"),
            MetadataProperties.PropertyGridOrder, 125,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_ReadOnly = MetadataDefinition.Create(HistoryProfileParameters.ReadOnly,
            MetadataProperties.DisplayName, GT._("%NotBranded%DB Read Only"),
            MetadataProperties.PropertyGridOrder, 130,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_SamplingPeriod = MetadataDefinition.Create(HistoryProfileParameters.SamplingPeriod,
            MetadataProperties.DisplayName, GT._("Sampling Period"),
            MetadataProperties.PropertyGridOrder, 135,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_DbKeys = MetadataDefinition.Create(
            HistoryProfileParameters.DbKeys,
            MetadataProperties.DisplayName, GT._("%NotBranded%DB Keys"),
            MetadataProperties.PropertyGridOrder, 140,
            MetadataProperties.HideInPropertyGrid, true);


        /// <summary>
        /// This entry and the four after it set no display name or order; they only hide their
        /// property.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_Hysteresis = MetadataDefinition.Create(HistoryProfileParameters.Hysteresis,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_HysteresisEnabled = MetadataDefinition.Create(HistoryProfileParameters.HysteresisEnabled,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_HysteresisMinSavePeriod = MetadataDefinition.Create(HistoryProfileParameters.HysteresisMinSavePeriod,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_HysteresisParameter = MetadataDefinition.Create(HistoryProfileParameters.HysteresisParameter,
            MetadataProperties.HideInPropertyGrid, true);

        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition m_SamplingPeriodEnabled = MetadataDefinition.Create(HistoryProfileParameters.SamplingPeriodEnabled,
            MetadataProperties.HideInPropertyGrid, true);
    }
}
