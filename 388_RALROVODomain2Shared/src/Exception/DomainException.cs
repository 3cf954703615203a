/*
 * Exception carrying a DomainExceptionType code next to the message. The code can be given as the
 * enum or as a raw uint, and ExceptionFullString, TraceType and ToString turn it into text and a
 * trace level for logging.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.CompilerServices;


namespace RALROVO.Domain2.Shared.Exception
{
    /// <summary>
    /// Base class for all ISBP exceptions
    /// </summary>
    public class DomainException : System.Exception
    {
        private DomainExceptionType m_ExceptionType;

        public DomainExceptionType ExceptionType
        {
            get
            {
                return m_ExceptionType;
            }
        }

        /// <summary>
        /// Add capability to use user friendly error assignment from local store to make easier transport data error diagnostic
        /// use UINT32 type for sending store exceptions
        /// </summary>
        public uint ExceptionTypeUint
        {
            get
            {
                return (uint)m_ExceptionType;
            }
        }

        public string ExceptionFullString
        {
            get
            {
                string fStr = string.Empty;

                // A number without a named member prints as LOCAL_EXC: code 7 with message "disk",
                // if 7 is undefined, gives "LOCAL_EXC(7): disk", while a defined code prints its
                // member name before the number.
                if (Enum.IsDefined(typeof(DomainExceptionType), this.ExceptionTypeUint))
                    fStr = string.Format("{0}({1})", ExceptionType.ToString(), ExceptionTypeUint.ToString());
                else
                    fStr = string.Format("LOCAL_EXC({0})", ExceptionTypeUint.ToString());

                // Constructors without a message pass string.Empty, so those exceptions print only
                // the code part with no trailing colon.
                if (string.IsNullOrEmpty(Message))
                    return fStr;
                else
                    return string.Format("{0}: {1}", fStr, Message);
            }
        }

        public TraceEventType TraceType
        {
            get
            {
                // Only STORE_ERROR and UNKNOWN_ERROR are reported as errors; every other code,
                // including undefined numbers, maps to Information.
                switch (this.m_ExceptionType)
                {
                    case DomainExceptionType.STORE_ERROR:
                    case DomainExceptionType.UNKNOWN_ERROR:
                        return TraceEventType.Error;
                    default:
                        return TraceEventType.Information;
                }
            }
        }

        public override string ToString()
        {
            // The code text sits on its own first line, ahead of the standard exception text with
            // message, inner exception and stack trace.
            return this.ExceptionFullString + Environment.NewLine + base.ToString();
        }

        public DomainException(DomainExceptionType excNum, string excStr, System.Exception innerExc)
            : base(excStr, innerExc)
        {
            this.m_ExceptionType = excNum;
        }

        public DomainException(DomainExceptionType excNum, string excStr)
            : this(excNum, excStr, null)
        {
        }

        public DomainException(DomainExceptionType excNum, System.Exception innerExc)
            : this(excNum, string.Empty, innerExc)
        {
        }

        public DomainException(DomainExceptionType excNum)
            : this(excNum, string.Empty, null)
        {
        }

        /// <summary>
        /// The uint overloads cast without checking, so numbers outside the enum are kept and later
        /// shown as LOCAL_EXC.
        /// </summary>
        public DomainException(uint excNum, string excStr)
            : this((DomainExceptionType)excNum, excStr, null)
        {
        }

        public DomainException(uint excNum, System.Exception innerExc)
            : this((DomainExceptionType)excNum, string.Empty, innerExc)
        {
        }

        public DomainException(uint excNum)
            : this((DomainExceptionType)excNum, string.Empty, null)
        {
        }
    }
}
