/*
 * Exception pairing an HTTP status code with a caller-facing message; the private message goes to
 * the base class, so Message and ToString show it rather than PublicMessage.
 */
using System;
using System.Net;

namespace RALROVO.SCADA.Shared
{
    public class KnownResponseException : Exception
    {
        public readonly HttpStatusCode HttpCode;
        public readonly string PublicMessage;

        /// <summary>
        /// Chains to the full constructor with no inner exception.
        /// </summary>
        public KnownResponseException(HttpStatusCode httpCode, string publicMessage, string privateMessage) : this(httpCode, publicMessage, privateMessage, null)
        {
        }

        public KnownResponseException(HttpStatusCode httpCode, string publicMessage, string privateMessage, Exception innerException) : base(privateMessage, innerException)
        {
            HttpCode = httpCode;
            PublicMessage = publicMessage;
        }
    }
}
