using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class SerialPortCapabilities
    {
        public SerialPortBaudRates[] BaudRates { get; set; }
        public uint[] Databits { get; set; }
        public Parity[] Parity { get; set; }
        public StopBits[] StopBits { get; set; }
        public SerialPortFlowControl[] FlowControl { get; set; }
        public SerialPortMode[] Modes { get; set; }
        public string[] Targets { get; set; }

        public SerialPortCapabilities()
        {
            BaudRates = null;
            Databits = null;
            Parity = null;
            StopBits = null;
            FlowControl = null;
            Modes = null;
            Targets = null;
        }
    }
}
