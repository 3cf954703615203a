/*
 * Supplies six application-wide routed UI commands (Open, Save, SaveAs, Copy, Cut, Paste). Each is
 * created on first access and reused after that, so every caller gets the same instance. Display
 * text comes from a resources class; the second constructor argument is the command name, and the
 * owner type is this class. All six getters use the same check, lock, check-again pattern over one
 * shared lock.
 */
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    public static class RALROVOApplicationCommands
    {
        /// <summary>
        /// One lock object shared by all six lazy getters.
        /// </summary>
        private static object m_SyncRoot = new object();
        private static RoutedUICommand m_Open = null;
        private static RoutedUICommand m_Save = null;
        private static RoutedUICommand m_SaveAs = null;
        private static RoutedUICommand m_Copy = null;
        private static RoutedUICommand m_Cut = null;
        private static RoutedUICommand m_Paste = null;

        public static RoutedUICommand Open
        {
            get
            {
                // The outer null check skips the lock once the command exists. The inner check,
                // made under the lock, keeps two threads that both passed the outer check from
                // each building a command, which would leave callers holding different instances.
                if (m_Open == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Open == null)
                        {
                            // The resource text is read once, at creation, so later culture
                            // changes don't alter the text of a command already built.
                            m_Open = new RoutedUICommand(Resources.RALROVOApplicationCommands.Open, "Open", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_Open;
            }
        }

        /// <summary>
        /// Same double-checked creation as Open, with its own field but the shared lock.
        /// </summary>
        public static RoutedUICommand Save
        {
            get
            {
                if (m_Save == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Save == null)
                        {
                            m_Save = new RoutedUICommand(Resources.RALROVOApplicationCommands.Save, "Save", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_Save;
            }
        }

        public static RoutedUICommand SaveAs
        {
            get
            {
                if (m_SaveAs == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_SaveAs == null)
                        {
                            m_SaveAs = new RoutedUICommand(Resources.RALROVOApplicationCommands.SaveAs, "SaveAs", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_SaveAs;
            }
        }

        public static RoutedUICommand Copy
        {
            get
            {
                if (m_Copy == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Copy == null)
                        {
                            m_Copy = new RoutedUICommand(Resources.RALROVOApplicationCommands.Copy, "Copy", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_Copy;
            }
        }

        /// <summary>
        /// Cut and Paste follow the identical pattern.
        /// </summary>
        public static RoutedUICommand Cut
        {
            get
            {
                if(m_Cut == null)
                {
                    lock(m_SyncRoot)
                    {
                        if(m_Cut == null)
                        {
                            m_Cut = new RoutedUICommand(Resources.RALROVOApplicationCommands.Cut, "Cut", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_Cut;
            }
        }

        public static RoutedUICommand Paste
        {
            get
            {
                if(m_Paste == null)
                {
                    lock(m_SyncRoot)
                    {
                        if(m_Paste == null)
                        {
                            m_Paste = new RoutedUICommand(Resources.RALROVOApplicationCommands.Paste, "Paste", typeof(RALROVOApplicationCommands));
                        }
                    }
                }
                return m_Paste;
            }
        }
    }
}
