/*
 * Carries an RcLinkErrorCodes value, which the driver's catch blocks use to choose between keeping
 * the session, logging in again or closing the channel; constructors without a code use Unknown.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    class RcLinkException : Exception
    {
        public RcLinkErrorCodes ErrorCode { get; private set; }

        public RcLinkException(RcLinkErrorCodes errorCode)
        {
            ErrorCode = errorCode;
        }
        public RcLinkException(RcLinkErrorCodes errorCode, string message) : base (message)
        {
            ErrorCode = errorCode;
        }

        public RcLinkException() : this(RcLinkErrorCodes.Unknown)
        { }
        public RcLinkException(string message) : this(RcLinkErrorCodes.Unknown, message)
        { }
    }
}
