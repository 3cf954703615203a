/*
 * Routed event arguments that carry the DataGridColumn involved in a tri-state sort. The
 * constructors match those of RoutedEventArgs, plus the column. Column can be set only through a
 * constructor and stays null with the parameterless one.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    public class TriStateCustomSortingEventArgs : RoutedEventArgs
    {
        private DataGridColumn m_column;
        public DataGridColumn Column
        {
            get { return m_column; }
            private set { m_column = value; }
        }
        public TriStateCustomSortingEventArgs()
            :base()
        {

        }

        public TriStateCustomSortingEventArgs(DataGridColumn column)
            : base()
        {
            Column = column;
        }

        public TriStateCustomSortingEventArgs(RoutedEvent routedEvent, DataGridColumn column)
            : base(routedEvent)
        {
            Column = column;
        }

        public TriStateCustomSortingEventArgs(RoutedEvent routedEvent, object source, DataGridColumn column)
            : base(routedEvent, source)
        {
            Column = column;
        }
    }
}
