/*
 * Holds one variable record decoded from a device's ProcessDevice reply; which fields are filled
 * depends on SignalType and SignalGroup.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class SmaNetVariableModel
    {
        public byte ChannelIndex { get; set; }
        public SmaNetVariableSignalGroup SignalGroup { get; set; }
        public SmaNetVariableSignalType SignalType { get; set; }
        public SmaNetVariableDataType DataType { get; set; }
        public String ChannelName { get; set; }
        public ushort ArrayLength { get; set; }

        /// <summary>
        /// Unit is set for Analog and Counter variables, and K for both. Q is set only for Analog
        /// variables without the Parameter flag.
        /// </summary>
        public string Unit { get; set; }

        public float K { get; set; }
        public float Q { get; set; }

        public float ParamLoVal { get; set; }
        public float ParamHiVal { get; set; }

        public String LoText { get; set; }
        public String HiText { get; set; }

        public string[] StateList { get; set; }

        public override string ToString()
        {
            return $"{SignalType} {SignalGroup} {DataType} {ChannelName}";
        }
    }
}
