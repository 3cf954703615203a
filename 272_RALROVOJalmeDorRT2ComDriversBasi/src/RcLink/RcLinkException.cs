/*
 * Exception carrying an RcLinkErrorCodes value that the driver branches on to keep the session,
 * log in again or close the channel; constructors without a code use Unknown.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    class RcLinkException : Exception
    {
        public RcLinkErrorCodes ErrorCode { get; private set; }

        public RcLinkException(RcLinkErrorCodes errorCode)
        {
            this.ErrorCode = errorCode;
        }

        public RcLinkException(RcLinkErrorCodes errorCode, string message) : base(message)
        {
            this.ErrorCode = errorCode;
        }

        public RcLinkException() : this(RcLinkErrorCodes.Unknown)
        {
        }

        public RcLinkException(string message) : this(RcLinkErrorCodes.Unknown, message)
        {
        }
    }
}
