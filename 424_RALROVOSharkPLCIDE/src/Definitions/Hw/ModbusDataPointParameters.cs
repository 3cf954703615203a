/*
 * Declares the Modbus-specific settings attached to a data point: data offset, bit offset, byte
 * count, byte order and a write offset gap. Each is a static property definition with an instance
 * accessor over it. A read-only address string is computed from the offset and byte count, and the
 * class reports ModbusProtocol.Key as its defining protocol.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class ModbusDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// The stored type is UInt16 with default 0, while the DataOffset accessor below exposes
        /// Int32.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<UInt16> DataOffsetProperty = PropertyDefinitions.DefineSimple<UInt16>(
            "DataPoint.Modbus.DataOffset", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);
        /// <summary>
        /// The getter widens the stored UInt16 to Int32. The setter casts the definition to the
        /// non-generic PropertyDefinitionBase so that an Int32 value can be passed to Set.
        /// </summary>
        public Int32 DataOffset
        {
            get => DataOffsetProperty.Get(this);
            set => ((PropertyDefinitionBase)DataOffsetProperty).Set(this, value);
        }

        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<Byte> BitOffsetProperty = PropertyDefinitions.DefineSimple<Byte>(
            "DataPoint.Modbus.BitOffset", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);
        /// <summary>
        /// Same pattern as DataOffset: the stored value is a Byte, but it is read and written as
        /// Int32 through the non-generic Set.
        /// </summary>
        public Int32 BitOffset
        {
            get => BitOffsetProperty.Get(this);
            set => ((PropertyDefinitionBase)BitOffsetProperty).Set(this, value);
        }

        /// <summary>
        /// The default is the literal 12345678, written with a digit separator. The accessor reads
        /// and writes Int32 directly, with no conversion.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<Int32> ByteOrderProperty = PropertyDefinitions.DefineSimple<Int32>(
            "DataPoint.Modbus.ByteOrder", 1234_5678, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);
        public Int32 ByteOrder
        {
            get => ByteOrderProperty.Get(this);
            set => ByteOrderProperty.Set(this, value);
        }

        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<UInt16> ByteCountProperty = PropertyDefinitions.DefineSimple<UInt16>(
            "DataPoint.Modbus.ByteCount", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);
        /// <summary>
        /// Stored and exposed as UInt16. SimpleAddressString halves this value to form its Count
        /// part.
        /// </summary>
        public UInt16 ByteCount
        {
            get => ByteCountProperty.Get(this);
            set => ByteCountProperty.Set(this, value);
        }

        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<UInt16> WriteOffsetGapProperty = PropertyDefinitions.DefineSimple<UInt16>(
            "DataPoint.Modbus.WriteOffsetGap", 0, null,
            PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);
        public UInt16 WriteOffsetGap
        {
            get => WriteOffsetGapProperty.Get(this);
            set => WriteOffsetGapProperty.Set(this, value);
        }

        /// <summary>
        /// Defined with DefineGet, so the value is computed from the instance rather than assigned,
        /// and this class offers no setter for it.
        /// </summary>
        [ItemDefinition, Definition(typeof(ModbusDataPointParameters))]
        public static readonly PropertyDefinitionBase<string> SimpleAddressString = PropertyDefinitions.DefineGet<string>(
            "DataPoint.Modbus.SimpleAddressString", x => {               
                // Both parts use integer division by two. DataOffset 10 and ByteCount 4 give "Elem
                // 5, Count 2", and an odd offset such as 7 truncates to 3.
                return SH.Format("Elem {0}, Count {1}", DataOffsetProperty.Get(x) / 2, ByteCountProperty.Get(x) / 2);
            }, PropertyFlags.Persistent | PropertyFlags.StoreDefault | PropertyFlags.DesignerState);

        /// <summary>
        /// Links these parameters to the Modbus protocol through its shared Key instance.
        /// </summary>
        public override Protocol DefiningProtocol => ModbusProtocol.Key;
    }
}
