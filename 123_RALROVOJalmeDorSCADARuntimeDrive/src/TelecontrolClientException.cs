using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    /// <summary>
    /// Specialize exception that is to be thrown whenever a Telecontrol Client errors occures
    /// </summary>
    class TelecontrolClientException : Exception
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TelecontrolClientException() : base() { }
        /// <summary>
        /// Carries only a message; callers that need the inner cause must add it themselves, since
        /// no constructor takes one.
        /// </summary>
        public TelecontrolClientException(string message) : base(message) { }
        #endregion
    } // TelecontrolClientException

} // Namespace
