using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.View.Dialog
{
    /// <summary>
    /// Written from its callers (419's dialog handler, 283's rename dialog): a dialog as the
    /// IDE shows it in a window of its own, found under "IDialog": its content (the dialog logic or
    /// its frame), the window title (bound, so a change shows), whether it is shown at once rather
    /// than posted, and the activity contexts of the code that asked for it (current while it is
    /// shown). It can close when its content allows it (or the content says nothing).
    /// The framework's own Show/ShowAsync open their window themselves and make none.
    /// </summary>
    public class DialogRoot : PropertyChangedNotifierBase, IActivityContextAware, ICanClose
    {
        private string m_Title;

        public DialogRoot(object content, string title, bool invokeDirectly = false)
        {
            Content = content;
            m_Title = title;
            InvokeDirectly = invokeDirectly;
            Contexts = ActivityContext.Current.Supporting().ToArray();
        }

        public object Content { get; private set; }

        public bool InvokeDirectly { get; private set; }

        public string Title
        {
            get { return m_Title; }
            set { DoPropertyChange(ref m_Title, "Title", value); }
        }

        public IEnumerable<ActivityContextBase> Contexts { get; private set; }

        public bool CanClose
        {
            get { return !(Content is ICanClose) || ((ICanClose)Content).CanClose; }
        }
    }
}
