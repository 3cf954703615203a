/*
 * Registers the file-history settings property kind under "File history settings". It builds
 * instances from a name at index 0 and a parent DataPoint at index 1, leaving the settings at
 * their default.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class FileHistorySettingsValuePropertyDescription : DPPropertyDescription
    {
        public FileHistorySettingsValuePropertyDescription()
            : base("File history settings")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new FileHistorySettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
