/*
 * Registers display metadata for two Modbus enums used by server data points: each dictionary maps
 * an enum value to a label wrapped in GT._ for translation, and any value missing from a
 * dictionary falls back to the translated "n/a". The fields are private and read by nothing in
 * this class; they are exposed only through their ItemDefinition and Definition attributes.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    static class ModbusDataPointMetadata
    {
        /// <summary>
        /// Labels are keyed by enum value, not by member name, so Identity is shown as "Convert to
        /// Int" and None as "Identity". Renaming or swapping a key changes which option carries
        /// which text.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ModbusDataPointSimpleTransformMetadata =
            MetadataDefinition.Create(
                typeof(ModbusDataPointSimpleTransform),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string>
                {
                    {  ModbusDataPointSimpleTransform.Divide10, GT._("Divide by 10")},
                    {  ModbusDataPointSimpleTransform.Divide100, GT._("Divide by 100")},
                    {  ModbusDataPointSimpleTransform.Multiple10, GT._("Multiply by 10")},
                    {  ModbusDataPointSimpleTransform.Multiple100, GT._("Multiply by 100")},
                    {  ModbusDataPointSimpleTransform.Identity, GT._("Convert to Int")},
                    {  ModbusDataPointSimpleTransform.None, GT._("Identity")},
                },
                MetadataBaseProperties.LocalizationFallback,
                GT._("n/a"));

        /// <summary>
        /// Only the four variable kinds listed here receive a label; any other ModbusVariableType
        /// value shows the "n/a" fallback.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        private static readonly MetadataDefinition m_ModbusVariableTypeMetadata =
            MetadataDefinition.Create(
                typeof(ModbusVariableType),
                MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string>
                {
                    {  ModbusVariableType.Coil, GT._("Coil")},
                    {  ModbusVariableType.DiscreteInput, GT._("Input")},
                    {  ModbusVariableType.HoldingRegister, GT._("Holding Register")},
                    {  ModbusVariableType.InputRegister, GT._("Input Register")},
                },
                MetadataBaseProperties.LocalizationFallback,
                GT._("n/a"));
    }
}
