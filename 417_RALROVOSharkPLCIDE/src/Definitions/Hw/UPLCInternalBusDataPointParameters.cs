/*
 * Defines the per-data-point settings for the internal bus: a data type and an element number.
 * Each setting is a static property definition, and the instance properties read and write it
 * through Get and Set on this object. The parameters are tied to UPLCInternalBusProtocol through
 * its shared key.
 */
using System;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Core;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Backed by a byte, so the values run from 0 to 4 in declaration order, with DigitalIn as 0.
    /// </summary>
    public enum UPLCInternalBusDataType: byte
    {
        DigitalIn,
        DigitalOut,
        AnalogIn,
        AnalogOut,
        Counter
    }
    public class UPLCInternalBusDataPointParameters : DataPointParameters
    {
        /// <summary>
        /// New data points start as DigitalIn, and the string key names this property in the
        /// document model.
        /// </summary>
        [ItemDefinition, Definition(typeof(UPLCInternalBusDataPointParameters))]
        public static readonly PropertyDefinitionBase<UPLCInternalBusDataType> DataTypeProperty =
            PropertyDefinitions.DefineSimple<UPLCInternalBusDataType>("DataPoint.UPLCInternalBus.DataType",
                UPLCInternalBusDataType.DigitalIn,
                flags: PropertyFlags.Selectable | PropertyFlags.StrongReference | PropertyFlags.EnumFlags);
        
        public UPLCInternalBusDataType DataType
        {
            get { return DataTypeProperty.Get(this); }
            set { DataTypeProperty.Set(this, value); }
        }

        /// <summary>
        /// The default element number is 0, and as a UInt16 it holds values from 0 to 65535.
        /// </summary>
        [ItemDefinition, Definition(typeof(UPLCInternalBusDataPointParameters))]
        public static readonly PropertyDefinitionBase<UInt16> ElementNumberProperty =
            PropertyDefinitions.DefineSimple<UInt16>("DataPoint.UPLCInternalBus.ElementNumber",
                0,
                flags: PropertyFlags.Selectable | PropertyFlags.IntRangeFlags);

        public UInt16 ElementNumber
        {
            get { return ElementNumberProperty.Get(this); }
            set { ElementNumberProperty.Set(this, value); }
        }

        /// <summary>
        /// Returns the shared UPLCInternalBusProtocol.Key instance rather than creating a new
        /// protocol object.
        /// </summary>
        public override Protocol DefiningProtocol
        {
            get
            {
                return UPLCInternalBusProtocol.Key;
            }
        }
    }

}
