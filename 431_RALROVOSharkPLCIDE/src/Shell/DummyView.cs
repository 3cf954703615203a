/*
 * Placeholder view model whose Roots is always null and whose Dispatcher is the calling thread's
 * current dispatcher.
 */
using System.Windows.Threading;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public class DummyView : IViewModel
    {
        public object Roots
        {
            get { return null; }
        }
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.CurrentDispatcher; }
        }
    }
}
