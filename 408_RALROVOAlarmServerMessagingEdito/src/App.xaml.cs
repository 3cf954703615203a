using System.Windows;

namespace RALROVO.AlarmServer.Messaging.Editor
{
    /// <summary>
    /// The editor's start (408's App never came; the shortest start, opening MainWindow).
    /// </summary>
    public partial class App : Application
    {
    }
}
