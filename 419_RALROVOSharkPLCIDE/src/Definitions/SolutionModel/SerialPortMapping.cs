using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class SerialPortMapping
    {
        public int Number;
        public string Name;
        public SerialPortCapabilities Profile;

        public SerialPortMapping()
        {
            Number = 0;
            Name = string.Empty;
            Profile = null;
        }
    }
}
