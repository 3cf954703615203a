using System.Windows;

namespace RALROVO.AlarmServer.Editor
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
