namespace CommandLine.Text
{
    using System;
    using System.Text;
    using System.IO;

    /// <summary>
    /// A class that represents heading information displayed by the <see cref="CommandLine.Text.HelpText"/> class.
    /// </summary>
    public class HeadingInfo
    {
        private readonly string _programName;
        private readonly string _version;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLine.Text.HeadingInfo"/> class.
        /// </summary>
        /// <param name="programName">The name of this program.</param>
        public HeadingInfo(string programName)
            : this(programName, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLine.Text.HeadingInfo"/> class.
        /// </summary>
        /// <param name="programName">The name of this program.</param>
        /// <param name="version">The version of this program.</param>
        public HeadingInfo(string programName, string version)
        {
            // A program name is required because every heading and message starts with it.
            Assumes.NotNullOrEmpty(programName, "programName");

            _programName = programName;
            _version = version;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="CommandLine.Text.HeadingInfo"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="CommandLine.Text.HeadingInfo"/>.</returns>
        public override string ToString()
        {
            // A null or empty version prints the program name alone, with no trailing space.
            var hasVersion = !string.IsNullOrEmpty(_version);
            // Capacity covers the name, plus one space and the version when a version is present.
            var sb = new StringBuilder(_programName.Length + (hasVersion ? _version.Length + 1 : 0));

            sb.Append(_programName);

            if (hasVersion)
            {
                sb.Append(' ');
                sb.Append(_version);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Represents the HeadingInfo as string.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that contains the HeadingInfo data.</returns>
        public static implicit operator string(HeadingInfo info)
        {
            // A null info is not checked here and throws from ToString.
            return info.ToString();
        }

        /// <summary>
        /// Writes "name: message" as one line; the version is never included, only the program
        /// name.
        /// </summary>
        public void WriteMessage(string message, TextWriter writer)
        {
            Assumes.NotNullOrEmpty(message, "message");
            Assumes.NotNull(writer, "writer");

            // The extra 2 makes room for the ": " separator.
            var sb = new StringBuilder(_programName.Length + message.Length + 2);

            sb.Append(_programName);
            sb.Append(": ");
            sb.Append(message);

            writer.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Writes a message to <see cref="Console.Out"/>.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public void WriteMessage(string message)
        {
            WriteMessage(message, Console.Out);
        }

        /// <summary>
        /// Writes an error message to <see cref="Console.Error"/>.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public void WriteError(string message)
        {
            WriteMessage(message, Console.Error);
        }
    }
}
