/*
 * A placeholder view model with no roots, whose dispatcher is the one belonging to whichever
 * thread reads the property.
 */
using System.Windows.Threading;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public class DummyView : IViewModel
    {
        public object Roots
        {
            get
            {
                return null;
            }
        }

        public Dispatcher Dispatcher
        {
            get
            {
                return Dispatcher.CurrentDispatcher;
            }
        }
    }
}
