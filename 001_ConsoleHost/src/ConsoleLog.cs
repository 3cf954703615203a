namespace ConsoleHost
{
    using System.Diagnostics;
    using System;

    /// <summary>
    /// Implementation of the ILog interface.
    /// </summary>
    internal class ConsoleLog : RALROVO.AlvoTix.CommServer.Engine.ILog
    {
        /// <summary>
        /// Writes a message to the console, and specifies the correlate default event viewer icon.
        /// </summary>
        /// <param name="text">The message to write.</param>
        /// <param name="parms">The parameters of the message.</param>
        public virtual void WriteLine(string text, params object[] parms)
        {
            // With no type given, messages are logged as Information.
            this.WriteLine(text, EventLogEntryType.Information, parms);
        }

        /// <summary>
        /// Writes a message to the console, and specifies the correlate default event viewer icon.
        /// </summary>
        /// <param name="text">The message to write.</param>
        /// <param name="type">The event view icon type.</param>
        /// <param name="parms">The parameters of the message.</param>
        public virtual void WriteLine(string text, EventLogEntryType type, params object[] parms)
        {
            // The type chooses no icon here; only the text and parameters reach the console.
            Console.WriteLine(parms == null || parms.Length == 0 ? text : string.Format(text, parms));
        }

        /// <summary>
        /// Writes a message to the console, and specifies the correlate default event viewer icon.
        /// </summary>
        /// <param name="text">The message to write.</param>
        public virtual void WriteLine(string text)
        {
            // Defaults to Information, like the parameterised overload.
            this.WriteLine(text, EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes a message to the console, and let the user specify the correlate event viewer icon.
        /// </summary>
        /// <param name="text">The message to write.</param>
        /// <param name="type">The event view icon type.</param>
        public virtual void WriteLine(string text, EventLogEntryType type)
        {
            // The type is ignored, since the console shows only the text.
            Console.WriteLine(text);
        }
    }
}
