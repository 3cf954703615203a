namespace RALROVO.Audit.Shared
{
    using System;

    /// <summary>
    /// Placeholder for a value that could not be converted. It carries the type name and the error
    /// text.
    /// </summary>
    public struct InvalidAuditParameter : IFormattable
    {
        /// <summary>
        /// Full name (incl. Namespace) as conversion from System.Type.ToString()
        /// </summary>
        public string Type;

        /// <summary>
        /// Error - most probably exception from conversion string to parameter
        /// </summary>
        public string Error;

        public InvalidAuditParameter(string type, string error)
        {
            this.Type = type;
            this.Error = error;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Ignores the format and the provider. It always shows the error text.
            return string.Format("???({0})", Error);
        }
    }
}
