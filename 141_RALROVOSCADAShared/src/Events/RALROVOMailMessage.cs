namespace RALROVO.SCADA.Shared.Events
{
    /// <summary>
    /// An e-mail message for sending via an external SMTP server.
    /// </summary>
    public struct RALROVOMailMessage
    {
        /// <summary> E-mail destination adress.</summary>
        public string To;

        /// <summary> E-mail source adress.</summary>
        public string From;

        /// <summary> E-mail subject. </summary>
        public string Subject;

        /// <summary> E-mail body </summary>
        public string BodyText;
    }
}
