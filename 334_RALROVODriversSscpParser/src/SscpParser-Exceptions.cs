/*
 * Exceptions that carry an ErrorCodes value out of the SSCP parser. The base class stores the code
 * and builds the message from it. Each subclass fixes its own code (NoSuchVariable,
 * OperationDenied or DataTooLong) and adds one extra value: a 64-bit variable mask or a position.
 */
using System;

namespace RALROVO.Drivers.SscpParser
{
    public class SscpErrorException : Exception
    {
        private ErrorCodes m_ErrorCode;

        public ErrorCodes ErrorCode { get { return m_ErrorCode; } }
        /// <summary>
        /// Built on each read from the code's name and the constructor's text. A null, empty or
        /// whitespace text gives the generic form, e.g. NotLogged with no text reads 'SSCP Generic
        /// exception - NotLogged'. Codes sharing a value (NotLogged and UserNotLogged) print
        /// whichever name Enum.ToString picks.
        /// </summary>
        public override string Message
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(base.Message))
                {
                    return string.Format("SSCP Exception({0}) '{1}'", m_ErrorCode.ToString(), base.Message);
                }
                return string.Format("SSCP Generic exception - {0}", m_ErrorCode.ToString());
            }
        }

        public SscpErrorException(ErrorCodes errorCode) : this(errorCode, "")
        {
        }

        public SscpErrorException(ErrorCodes errorCode, string message)
            : base(message)
        {
            m_ErrorCode = errorCode;
        }
    }

    public class SscpNoSuchVariable : SscpErrorException
    {
        private ulong m_VariableMask;

        public ulong VariableMask { get { return m_VariableMask; } }

        public SscpNoSuchVariable(ulong varMask, string message)
            : base(ErrorCodes.NoSuchVariable, message)
        {
            m_VariableMask = varMask;
        }
    }

    public class SscpDeniedWithMasks : SscpErrorException
    {
        private ulong m_VariableMask;

        public ulong VariableMask { get { return m_VariableMask; } }

        public SscpDeniedWithMasks(ulong varMask, string message)
            : base(ErrorCodes.OperationDenied, message)
        {
            m_VariableMask = varMask;
        }
    }

    public class SscpTooLongException : SscpErrorException
    {
        private UInt32 m_Position;

        public UInt32 Position { get { return m_Position; } }

        public SscpTooLongException(UInt32 position, string message)
            : base(ErrorCodes.DataTooLong, message)
        {
            m_Position = position;
        }
    }
}
