/*
 * A mutable value type that groups a name, a telegram number, two position numbers and a DataType,
 * all set by its constructor; ToString returns only the name.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
    public struct ElinkMervel
    {
        public String Name;
         
        public int TelNumber;
        public int Position;
        public int PositionStr;

        public DataType Type;

        public ElinkMervel(String Nm, int TN, int Pos, int PosS, DataType type)
        {
            this.Name = Nm;
            this.TelNumber = TN;
            this.Position = Pos;
            this.PositionStr = PosS;
            this.Type = type;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
