/*
 * Provides an IViewModel with no roots whose dispatcher is the one belonging to the calling
 * thread.
 */
using RALROVO.ApplicationModel;
using System.Windows.Threading;

namespace RALROVO.SharkPLC.IDE.Shell
{
    /// <summary>
    /// Класс созадния виртаульного окна
    /// </summary>
    public class DummyView : IViewModel
    {
        public object Roots => null;
        public Dispatcher Dispatcher => Dispatcher.CurrentDispatcher;
    }
}
