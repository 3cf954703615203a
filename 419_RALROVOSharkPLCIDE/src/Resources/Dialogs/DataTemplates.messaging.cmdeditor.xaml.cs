/*
 * Code-behind for a resource dictionary with only an empty constructor.
 */
namespace Resources.Dialogs
{
    using System.Windows;

    public partial class AlarmGsmChannelCommandsEditor : ResourceDictionary
    {
        public AlarmGsmChannelCommandsEditor()
        {
        }
    }
}
