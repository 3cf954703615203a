/*
 * Describes one Modbus read element by its starting address and a size derived from its binary
 * parsing type, and orders such descriptions by address, then by size. The size lookup throws for
 * any type it does not list, and the comparison calls it on ties, so sorting these objects can
 * throw.
 */
namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    using System;
    using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Modbus;
    using RALROVO.JalmeDor.RT2Com.Shared;

    internal class ModbusElementInfo : IComparable<ModbusElementInfo>
    {
        public TimeSpan NoAct { get; set; }

        public ModbusReadElement ReadElement { get; set; }

        public int StartingAddress { get; set; }

        /// <summary>
        /// ReadElement and its BinaryparsingParams must be set; the result is 1, 2 or 4, for
        /// example 2 for Short and 4 for Double.
        /// </summary>
        public int GetElementQuantity()
        {
            var unitsType = this.ReadElement.BinaryparsingParams.Type;

            switch (unitsType)
            {
                case IOBinaryParsingBaseParameters.VariableType.AutoChar:
                    return 1;
                case IOBinaryParsingBaseParameters.VariableType.UnsignedChar:
                case IOBinaryParsingBaseParameters.VariableType.Char:
                case IOBinaryParsingBaseParameters.VariableType.BitField:
                case IOBinaryParsingBaseParameters.VariableType.Binary_1:
                    return 1;
                case IOBinaryParsingBaseParameters.VariableType.UnsignedShort:
                case IOBinaryParsingBaseParameters.VariableType.Short:
                case IOBinaryParsingBaseParameters.VariableType.Binary_2:
                    return 2;
                case IOBinaryParsingBaseParameters.VariableType.Double:
                case IOBinaryParsingBaseParameters.VariableType.Long:
                    return 4;
                case IOBinaryParsingBaseParameters.VariableType.MillisecondsTime:
                case IOBinaryParsingBaseParameters.VariableType.Binary_3:
                case IOBinaryParsingBaseParameters.VariableType.Binary_4:
                    return 4;
                default:
                    throw new ArgumentException(string.Format("Unsupported variable type: {0}", unitsType));
            }
        }

        /// <summary>
        /// other must not be null, since its members are read directly.
        /// </summary>
        public int CompareTo(ModbusElementInfo other)
        {
            var result = this.StartingAddress.CompareTo(other.StartingAddress);

            // On equal addresses the smaller element sorts first, so at address 10 a Char (1)
            // comes before a Long (4).
            if (result == 0)
            {
                return this.GetElementQuantity().CompareTo(other.GetElementQuantity());
            }

            return result;
        }
    }
}
