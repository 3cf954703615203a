/*
 * Delegate command that carries a string-keyed metadata dictionary per instance.
 * CommandMetadataKeys holds the keys for name, tooltip and disabled-tooltip entries. T must be a
 * reference type.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Controls.Wpf
{
    public static class CommandMetadataKeys
    {
        public static readonly string Name = "name";
        public static readonly string ToolTip = "tooltip";
        public static readonly string DisabledToolTip = "disabledtooltip";
    }

    public class RichDelegateCommand<T> : Commands.DelegateCommand<T>
        where T : class
    {
        #region Properties

        /// <summary>
        /// Created with the command and handed out directly; callers add and read entries on it,
        /// and nothing here reads it.
        /// </summary>
        public Dictionary<string, object> Metadata
        {
            get { return m_Metadata; }
        }

        #endregion


        private Dictionary<string, object> m_Metadata = new Dictionary<string, object>();


        #region Constructor

        public RichDelegateCommand(Action<T> execute)
            : base(execute)
        {
        }

        public RichDelegateCommand(Action<T> execute, Func<T, bool> canExecute)
            : base(execute, canExecute)
        {
        }

        #endregion
    }
}
