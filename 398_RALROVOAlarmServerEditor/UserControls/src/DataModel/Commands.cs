using System.Windows.Input;

namespace RALROVO.AlarmServer.DataModel
{
    /// <summary>
    /// The alarm-server editor's commands (never came; written from 398's MainWindow, which relays each
    /// ribbon command to them with the editor control as target, where AlarmServerEditorUserControl handles them).
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand NewConfiguration = new RoutedUICommand("New configuration", "NewConfiguration", typeof(Commands));
        public static readonly RoutedUICommand Open = new RoutedUICommand("Open", "Open", typeof(Commands));
        public static readonly RoutedUICommand Save = new RoutedUICommand("Save", "Save", typeof(Commands));
        public static readonly RoutedUICommand SaveAs = new RoutedUICommand("Save as", "SaveAs", typeof(Commands));
        public static readonly RoutedUICommand Download = new RoutedUICommand("Download", "Download", typeof(Commands));
        public static readonly RoutedUICommand Upload = new RoutedUICommand("Upload", "Upload", typeof(Commands));
        public static readonly RoutedUICommand StartRefresh = new RoutedUICommand("Start refresh", "StartRefresh", typeof(Commands));
        public static readonly RoutedUICommand StopRefresh = new RoutedUICommand("Stop refresh", "StopRefresh", typeof(Commands));
    }
}
