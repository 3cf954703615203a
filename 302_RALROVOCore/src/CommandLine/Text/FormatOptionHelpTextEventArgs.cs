using System;

namespace CommandLine.Text
{
    /// <summary>
    /// Event data handed to handlers that format the help text of a single option.
    /// </summary>
    public class FormatOptionHelpTextEventArgs : EventArgs
    {
        private readonly BaseOptionAttribute _option;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLine.Text.FormatOptionHelpTextEventArgs"/> class.
        /// </summary>
        /// <param name="option">Option</param>
        public FormatOptionHelpTextEventArgs(BaseOptionAttribute option)
        {
            // The option is stored as given; null is not rejected.
            _option = option;
        }

        /// <summary>
        /// Provides access to base option attribute
        /// </summary>
        public BaseOptionAttribute Option
        {
            get { return _option; }
        }
    }
}
