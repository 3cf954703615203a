using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Written from its caller (the GSM alarm channel's Commands property opens it in a
    /// dialog) and its sibling, 154's CommandsEditor over CommandsItemEditor: the commands of all
    /// selected GSM channel parameters edited together, one row editor per command position.
    /// </summary>
    public class AlarmGsmChannelCommandsEditor : ViewModelBase
    {
        public AlarmGsmChannelCommandsItemEditor[] Commands { get; private set; }

        private AlarmGsmChannelCommandsEditor(object[] targets)
        {
            Commands = AlarmGsmChannelCommandsItemEditor.CreateEditors(targets);
        }

        public static AlarmGsmChannelCommandsEditor BuildEditor(object possibleMultiTarget)
        {
            return new AlarmGsmChannelCommandsEditor(SimplePropertyGrid.UnwrapTarget(possibleMultiTarget));
        }
    }
}
