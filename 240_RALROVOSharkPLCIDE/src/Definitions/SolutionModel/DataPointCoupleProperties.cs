/*
 * Defines the property set for items of the "dpcouple" definition. Most fields take existing
 * datapoint and item properties and override them with fixed values or getters, so a couple
 * reports no library type, empty mappings, zero array length and a built-in comm value type, and
 * it cannot be pasted. Whether a couple is generic is taken from its enclosing device, and that
 * answer in turn decides whether it is removable. The public fields hold the couple's own data:
 * WeakReferenceKey links to the read and write datapoints, plus serializable read-only copies of
 * their names.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.ApplicationModel.Data;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class DataPointCoupleProperties
    {
        /// <summary>
        /// Zero-length array reused as the value of both mapping overrides below, so they share one
        /// instance.
        /// </summary>
        static string[] m_Empty = new string[0];

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_IsGeneric = PropertyDefinitions.OverrideGet(
            DeviceProperties.IsGeneric,
            x => ((Item)x).Parents("device").FirstOrDefault() is TreeModel device ? DeviceProperties.IsGeneric.Get(device) : true);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_NotRemovableProperty = PropertyDefinitions.OverrideGet(
            (PropertyDefinitionBase<bool>)ItemProperties.NotRemovableProperty,
            x => !DeviceProperties.IsGeneric.Get(x));

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_SupportsPasteProperty = PropertyDefinitions.OverrideGet(
            (PropertyDefinitionBase<bool>)ItemProperties.SupportsPasteProperty,
            x => false);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_CommValueTypeProperty = PropertyDefinitions.OverrideSimple(
            DataPointProperties.CommValueTypeProperty,
            RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType.BuiltIn);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_ArrayTypeLength = PropertyDefinitions.OverrideSimple(
            DataPointProperties.ArrayTypeLength,
            (uint)0);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_Type = PropertyDefinitions.OverrideSimple(
            DataPointProperties.TypeProperty,
            (LibraryElementReference)null);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_Mapping = PropertyDefinitions.OverrideSimple(
            DataPointProperties.MappingDefinition,
            (IEnumerable<string>)m_Empty);

        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_RevMapping = PropertyDefinitions.OverrideSimple(
            DataPointProperties.RevMappingDefinition,
            (IEnumerable<string>)m_Empty);

        /// <summary>
        /// Created once during static initialization and passed as the override value.
        /// </summary>
        [ItemDefinition, Definition("dpcouple")]
        static readonly PropertyDefinitionBase m_TransformParameters = PropertyDefinitions.OverrideSimple(
            DataPointProperties.TransformParametersProperty,
            new TransformParameters());

        [ItemDefinition, Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<WeakReferenceKey<Item>> ReadDataPoint = PropertyDefinitions.DefineSimple<WeakReferenceKey<Item>>(
            "DataPointCouple.SimpleModel.ReadDataPoint");

        [ItemDefinition, Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<WeakReferenceKey<Item>> WriteDataPoint = PropertyDefinitions.DefineSimple<WeakReferenceKey<Item>>(
            "DataPointCouple.SimpleModel.WriteDataPoint");

        [ItemDefinition, Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<string> ReadDataPointName = PropertyDefinitions.DefineSimple<string>(
            "DataPointCouple.SimpleModel.ReadDataPointName",
            flags: PropertyFlags.Serializable | PropertyFlags.ReadOnly | PropertyFlags.CategoryInternal);

        [ItemDefinition, Definition("dpcouple")]
        public static readonly PropertyDefinitionBase<string> WriteDataPointName = PropertyDefinitions.DefineSimple<string>(
            "DataPointCouple.SimpleModel.WriteDataPointName",
            flags: PropertyFlags.Serializable | PropertyFlags.ReadOnly | PropertyFlags.CategoryInternal);
    }
}
