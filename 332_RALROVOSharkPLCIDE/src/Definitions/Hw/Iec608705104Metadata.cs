/*
 * Attaches metadata to the IEC 60870-5-104 types and their properties: display labels for the ASDU
 * type enum, display names and order keys for the data point, device and server protocol
 * properties, and a property-grid group name for each of those three types. Each entry is a
 * private static readonly MetadataDefinition that MetadataDefinition.Create builds during static
 * initialization from a target (a Type or a property object) followed by key and value pairs. The
 * class never reads these fields itself, so the Definition and ItemDefinition attributes are their
 * only outlet. The GT._ calls run during that initialization, so their results are fixed once the
 * class is initialized.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Definition(typeof(Type)) marks whole-type metadata and
    /// Definition(typeof(PropertyDefinitionBase)) marks per-property metadata, so a new field must
    /// carry the one that matches its target. The enum dictionary keys each Iec104ASDUType member
    /// to a label made of a number in angle brackets plus the mnemonic, such as "&lt;9&gt;
    /// M_ME_NA_1". The numbers jump (21 to 30, 40 to 45, 51 to 58, 64 to 100, 103 to 110), so the
    /// labels cannot be produced by counting the entries.
    /// </summary>
    internal static class Iec608705104Metadata
    {
        /// <summary>
        /// Defines type metadata for the <see cref="Iec104ASDUType"/> type.
        /// </summary>
        [Definition(typeof(Type))]
        [ItemDefinition]
        static readonly MetadataDefinition Iec104AsduTypeEnum_Metadata = MetadataDefinition.Create(
            typeof(Iec104ASDUType),
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, string>
            {
                { Iec104ASDUType.M_SP_NA_1, "<1> M_SP_NA_1" },
                { Iec104ASDUType.M_SP_TA_1, "<2> M_SP_TA_1" },
                { Iec104ASDUType.M_DP_NA_1, "<3> M_DP_NA_1" },
                { Iec104ASDUType.M_DP_TA_1, "<4> M_DP_TA_1" },
                { Iec104ASDUType.M_ST_NA_1, "<5> M_ST_NA_1" },
                { Iec104ASDUType.M_ST_TA_1, "<6> M_ST_TA_1" },
                { Iec104ASDUType.M_BO_NA_1, "<7> M_BO_NA_1" },
                { Iec104ASDUType.M_BO_TA_1, "<8> M_BO_TA_1" },
                { Iec104ASDUType.M_ME_NA_1, "<9> M_ME_NA_1" },
                { Iec104ASDUType.M_ME_TA_1, "<10> M_ME_TA_1" },
                { Iec104ASDUType.M_ME_NB_1, "<11> M_ME_NB_1" },
                { Iec104ASDUType.M_ME_TB_1, "<12> M_ME_TB_1" },
                { Iec104ASDUType.M_ME_NC_1, "<13> M_ME_NC_1" },
                { Iec104ASDUType.M_ME_TC_1, "<14> M_ME_TC_1" },
                { Iec104ASDUType.M_IT_NA_1, "<15> M_IT_NA_1" },
                { Iec104ASDUType.M_IT_TA_1, "<16> M_IT_TA_1" },
                { Iec104ASDUType.M_EP_TA_1, "<17> M_EP_TA_1" },
                { Iec104ASDUType.M_EP_TB_1, "<18> M_EP_TB_1" },
                { Iec104ASDUType.M_EP_TC_1, "<19> M_EP_TC_1" },
                { Iec104ASDUType.M_PS_NA_1, "<20> M_PS_NA_1" },
                { Iec104ASDUType.M_ME_ND_1, "<21> M_ME_ND_1" },
                { Iec104ASDUType.M_SP_TB_1, "<30> M_SP_TB_1" },
                { Iec104ASDUType.M_DP_TB_1, "<31> M_DP_TB_1" },
                { Iec104ASDUType.M_ST_TB_1, "<32> M_ST_TB_1" },
                { Iec104ASDUType.M_BO_TB_1, "<33> M_BO_TB_1" },
                { Iec104ASDUType.M_ME_TD_1, "<34> M_ME_TD_1" },
                { Iec104ASDUType.M_ME_TE_1, "<35> M_ME_TE_1" },
                { Iec104ASDUType.M_ME_TF_1, "<36> M_ME_TF_1" },
                { Iec104ASDUType.M_IT_TB_1, "<37> M_IT_TB_1" },
                { Iec104ASDUType.M_EP_TD_1, "<38> M_EP_TD_1" },
                { Iec104ASDUType.M_EP_TE_1, "<39> M_EP_TE_1" },
                { Iec104ASDUType.M_EP_TF_1, "<40> M_EP_TF_1" },
                { Iec104ASDUType.C_SC_NA_1, "<45> C_SC_NA_1" },
                { Iec104ASDUType.C_DC_NA_1, "<46> C_DC_NA_1" },
                { Iec104ASDUType.C_RC_NA_1, "<47> C_RC_NA_1" },
                { Iec104ASDUType.C_SE_NA_1, "<48> C_SE_NA_1" },
                { Iec104ASDUType.C_SE_NB_1, "<49> C_SE_NB_1" },
                { Iec104ASDUType.C_SE_NC_1, "<50> C_SE_NC_1" },
                { Iec104ASDUType.C_BO_NA_1, "<51> C_BO_NA_1" },
                { Iec104ASDUType.C_SC_TA_1, "<58> C_SC_TA_1" },
                { Iec104ASDUType.C_DC_TA_1, "<59> C_DC_TA_1" },
                { Iec104ASDUType.C_RC_TA_1, "<60> C_RC_TA_1" },
                { Iec104ASDUType.C_SE_TA_1, "<61> C_SE_TA_1" },
                { Iec104ASDUType.C_SE_TB_1, "<62> C_SE_TB_1" },
                { Iec104ASDUType.C_SE_TC_1, "<63> C_SE_TC_1" },
                { Iec104ASDUType.C_BO_TA_1, "<64> C_BO_TA_1" },
                { Iec104ASDUType.C_IC_NA_1, "<100> C_IC_NA_1" },
                { Iec104ASDUType.C_CI_NA_1, "<101> C_CI_NA_1" },
                { Iec104ASDUType.C_RD_NA_1, "<102> C_RD_NA_1" },
                { Iec104ASDUType.C_CS_NA_1, "<103> C_CS_NA_1" },
                { Iec104ASDUType.P_ME_NA_1, "<110> P_ME_NA_1" },
                { Iec104ASDUType.P_ME_NB_1, "<111> P_ME_NB_1" },
                { Iec104ASDUType.P_ME_NC_1, "<112> P_ME_NC_1" },
                { Iec104ASDUType.P_AC_NA_1, "<113> P_AC_NA_1" }
            });

        /// <summary>
        /// Defines metadata for the <see cref="Iec608705104DataPointParameters"/> properties.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition addressMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.AddressProperty,
                MetadataProperties.DisplayName, GT._("Address"),
                MetadataProperties.PropertyGridOrder, 10);

        /// <summary>
        /// The Type property is shown as "Type" with order key 11, one after the address entry's
        /// 10. All data point keys use PropertyGridOrder and run from 10 to 19 in declaration
        /// order, while the device and protocol entries further down use PropertyGridGroupOrder
        /// instead.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition typeMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.TypeProperty,
                MetadataProperties.DisplayName, GT._("Type"),
                MetadataProperties.PropertyGridOrder, 11);

        /// <summary>
        /// The Group property takes key 12; the keys stay distinct across the data point entries,
        /// so a new data point property needs a number that does not collide with 10 to 19.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition groupMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.GroupProperty,
                MetadataProperties.DisplayName, GT._("Group"),
                MetadataProperties.PropertyGridOrder, 12);

        /// <summary>
        /// The Spontaneous property gets key 13. Its label comes from GT._ just like every other
        /// display name here.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition spontaneousMetadata =
            MetadataDefinition.Create(Iec608705104DataPointParameters.SpontaneousProperty,
                MetadataProperties.DisplayName, GT._("Spontaneous"),
                MetadataProperties.PropertyGridOrder, 13);

        /// <summary>
        /// The MappedVariable property is labeled "Variable" rather than by its property name, with
        /// key 14.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition mappedVariableMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.MappedVariableProperty,
                MetadataProperties.DisplayName, GT._("Variable"),
                MetadataProperties.PropertyGridOrder, 14);

        /// <summary>
        /// The CommErrorVariable property is labeled "CommError", without the word Variable, and
        /// takes key 15.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition commErrorVariableMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.CommErrorVariableProperty,
                MetadataProperties.DisplayName, GT._("CommError"),
                MetadataProperties.PropertyGridOrder, 15);

        /// <summary>
        /// The FlagsVariable property is labeled "Flags" and takes key 16, following the same
        /// shortening as the CommError entry.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition flagsVariableMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.FlagsVariableProperty,
                MetadataProperties.DisplayName, GT._("Flags"),
                MetadataProperties.PropertyGridOrder, 16);

        /// <summary>
        /// The TimestampVariable property is labeled "Timestamp" and takes key 17.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition timestampVariableMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.TimestampVariableProperty,
                MetadataProperties.DisplayName, GT._("Timestamp"),
                MetadataProperties.PropertyGridOrder, 17);

        /// <summary>
        /// The Threshold property takes key 18, the second-to-last of the data point entries.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition thresholdMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.ThresholdProperty,
                MetadataProperties.DisplayName, GT._("Threshold"),
                MetadataProperties.PropertyGridOrder, 18);

        /// <summary>
        /// DefaultInterval keeps its property name unchanged as the label, with no space added, and
        /// takes key 19, the last of the data point keys.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition defaultIntervalMetadata =
            MetadataDefinition.Create(
                Iec608705104DataPointParameters.DefaultIntervalProperty,
                MetadataProperties.DisplayName, GT._("DefaultInterval"),
                MetadataProperties.PropertyGridOrder, 19);

        /// <summary>
        /// Defines metadata for the <see cref="Iec608705104DeviceParameters"/> properties.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition deviceAddressMetadata =
            MetadataDefinition.Create(
                Iec608705104DeviceParameters.DeviceAddressProperty,
                MetadataProperties.DisplayName, GT._("Device address (ASDU)"),
                MetadataProperties.PropertyGridGroupOrder, 10);

        /// <summary>
        /// Defines metadata for the <see cref="Iec608705104ServerProtocol"/> properties.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition confirmMessageMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.ConfirmMessageProperty,
                MetadataProperties.DisplayName, GT._("K"),
                MetadataProperties.PropertyGridGroupOrder, 10);

        /// <summary>
        /// The server protocol keys run from 10 to 18 under PropertyGridGroupOrder. They start
        /// again at 10, the same number the device address entry uses, because they belong to a
        /// different type's properties.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition sendBufferLengthMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.SendBufferLengthProperty,
                MetadataProperties.DisplayName, GT._("Send message buffer length"),
                MetadataProperties.PropertyGridGroupOrder, 11);

        /// <summary>
        /// KeepAlivePeriodProperty is shown under the label "T1", not under a name built from the
        /// property's own name. A maintainer searching the UI text for keep-alive will therefore
        /// not find it.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition keepAlivePeriodMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.KeepAlivePeriodProperty,
                MetadataProperties.DisplayName, GT._("T1"),
                MetadataProperties.PropertyGridGroupOrder, 12);

        /// <summary>
        /// UpdatePeriodProperty is labeled "Transmission interval" and takes key 13.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition updatePeriodMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.UpdatePeriodProperty,
                MetadataProperties.DisplayName, GT._("Transmission interval"),
                MetadataProperties.PropertyGridGroupOrder, 13);

        /// <summary>
        /// CommunicationTimeoutProperty is labeled "T3". The labels T1, T2 and T3 do not follow the
        /// key order here: T3 takes key 14 and T2 takes key 15.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition communicationTimeoutMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.CommunicationTimeoutProperty,
                MetadataProperties.DisplayName, GT._("T3"),
                MetadataProperties.PropertyGridGroupOrder, 14);

        /// <summary>
        /// AcknowledgeTimeoutProperty is labeled "T2" with key 15, one above the "T3" entry.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition acknowledgeTimeoutMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.AcknowledgeTimeoutProperty,
                MetadataProperties.DisplayName, GT._("T2"),
                MetadataProperties.PropertyGridGroupOrder, 15);

        /// <summary>
        /// ShortPulseInvervalProperty is used exactly as the protocol class spells it. The label is
        /// "Short pulse interval", with key 16.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition shortPulseIntervalMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.ShortPulseInvervalProperty,
                MetadataProperties.DisplayName, GT._("Short pulse interval"),
                MetadataProperties.PropertyGridGroupOrder, 16);

        /// <summary>
        /// LongPulseIntervalProperty takes key 17, right after the short pulse entry.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition longPulseIntervalMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.LongPulseIntervalProperty,
                MetadataProperties.DisplayName, GT._("Long pulse interval"),
                MetadataProperties.PropertyGridGroupOrder, 17);

        /// <summary>
        /// SetTimeIsLocalProperty takes key 18, the last protocol key. The three type-level
        /// group-name entries that follow are keyed by the type itself rather than by a property.
        /// </summary>
        [Definition(typeof(PropertyDefinitionBase))]
        [ItemDefinition]
        static readonly MetadataDefinition setTimeIsLocalMetadata =
            MetadataDefinition.Create(
                Iec608705104ServerProtocol.SetTimeIsLocalProperty,
                MetadataProperties.DisplayName, GT._("Time set is local"),
                MetadataProperties.PropertyGridGroupOrder, 18);

        /// <summary>
        /// Defines type metadata for the <see cref="Iec608705104DeviceParameters"/> type.
        /// </summary>
        [Definition(typeof(Type))]
        [ItemDefinition]
        static readonly MetadataDefinition Iec608705104DeviceMetadata =
            MetadataDefinition.Create(
                typeof(Iec608705104DeviceParameters),
                MetadataProperties.PropertyGridGroupName, GT._("IEC 60870-5-104 device parameters"));

        /// <summary>
        /// Defines type metadata for the <see cref="Iec608705104DataPointParameters"/> type.
        /// </summary>
        [Definition(typeof(Type))]
        [ItemDefinition]
        static readonly MetadataDefinition Iec608705104DataPointMetadata =
            MetadataDefinition.Create(
                typeof(Iec608705104DataPointParameters),
                MetadataProperties.PropertyGridGroupName, GT._("IEC 60870-5-104 datapoint parameters"));

        /// <summary>
        /// Defines type metadata for the <see cref="Iec608705104ServerProtocol"/> type.
        /// </summary>
        [Definition(typeof(Type))]
        [ItemDefinition]
        static readonly MetadataDefinition Iec608705104ProtocolMetadata =
            MetadataDefinition.Create(
                typeof(Iec608705104ServerProtocol),
                MetadataProperties.PropertyGridGroupName, GT._("IEC 60870-5-104 protocol parameters"));
    }
}
