using System;

namespace CommandLine.Text
{
    /// <summary>
    /// Arguments associated with <see cref="IOptionHelpTextProvider"/>.FormatOptionHelpText events.
    /// </summary>
    public class FormatOptionHelpTextEventArgs : EventArgs
    {
        /// <summary>
        /// Set only in the constructor, so handlers can read but not replace the option being
        /// described.
        /// </summary>
        private readonly BaseOptionAttribute _option;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatOptionHelpTextEventArgs"/> class.
        /// </summary>
        /// <param name="option">The <see cref="BaseOptionAttribute"/> option instance being described.</param>
        public FormatOptionHelpTextEventArgs(BaseOptionAttribute option)
        {
            this._option = option;
        }

        /// <summary>
        /// An instance of <see cref="BaseOptionAttribute"/> type being describe.
        /// </summary>
        public BaseOptionAttribute Option
        {
            get { return this._option; }
        }
    }
}
