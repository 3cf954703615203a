/*
 * Holds an HTTP status and a message meant for the client, while the base exception message keeps
 * separate private text. The three-argument constructor forwards to the four-argument one with a
 * null inner exception.
 */
using System;
using System.Net;

namespace RALROVO.SCADA.Shared
{
    /// <summary>
    /// Exception, jejíž PublicMessage má být vráceno jako exceptMessage v odpověďi.
    /// </summary>
    public class KnownResponseException : Exception
    {
        public readonly HttpStatusCode HttpCode;
        public readonly string PublicMessage;

        public KnownResponseException(HttpStatusCode httpCode, string publicMessage, string privateMessage)
            : this(httpCode, publicMessage, privateMessage, null)
        {
        }

        /// <summary>
        /// privateMessage becomes Exception.Message and innerException becomes InnerException, so
        /// neither mixes with PublicMessage.
        /// </summary>
        public KnownResponseException(HttpStatusCode httpCode, string publicMessage, string privateMessage, Exception innerException)
            : base(privateMessage, innerException)
        {
            HttpCode = httpCode;
            PublicMessage = publicMessage;
        }
    }
}
