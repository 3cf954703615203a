/*
 * Describes the file history settings property as a non-action property named "File history
 * settings" and creates instances of it from a name and a parent data point.
 */
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class FileHistorySettingsValuePropertyDescription : DPPropertyDescription
    {
        public FileHistorySettingsValuePropertyDescription()
            : base("File history settings")
        { }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // creationParameters[0] must be the string name and [1] the parent DataPoint. Any
            // other shape fails on the index or the cast.
            return new FileHistorySettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}
