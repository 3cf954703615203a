/*
 * Describes one parsed point by name, hardware address, write flag and a multiplier and offset,
 * and gives the last address it occupies.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    class SimpleParserPoint
    {
        public string Name;
        public SimpleParserHWAddress HwAddress;
        public bool Writable;
        public bool DontGenerateReadMapping;
        /// <summary>
        /// Defaults to 1.0, so an unscaled point keeps its value; ToString adds M and A only when
        /// Multiply is not 1.0 or Addition is not 0.
        /// </summary>
        public double Multiply = 1.0;
        public double Addition;

        public int LastAddress
        {
            get
            {
                if (HwAddress != null)
                {
                    // For example, Address 10 and Length 4 give 13; with no hardware address the
                    // result is 0.
                    return HwAddress.Address + HwAddress.Length - 1;
                }
                return 0;
            }
        }

        public override string ToString()
        {
            return Name + " - " + HwAddress.ToString() + (Writable ? " (W)" : "") + (Multiply != 1.0 || Addition != 0.0 ? " M:" + Multiply + " A:" + Addition : "");
        }
    }
}
