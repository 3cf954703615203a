using System;
using System.Windows;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Manages the relevant event data when a selected time is changed.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the new selected time as a TimeSpan value.
        /// </summary>
        public TimeSpan NewTime { get; set; }

        /// <summary>
        /// Gets or sets the old selected time as a TimeSpan value.
        /// </summary>
        public TimeSpan OldTime { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TimeSelectedChangedRoutedEventArgs class.
        /// </summary>
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        #endregion Constructors
    }
}
