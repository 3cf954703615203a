/*
 * Carries a DomainExceptionType code alongside the usual message and inner exception, and renders
 * that code for logging and tracing. The uint constructors cast any number straight to the enum,
 * so codes with no declared member are kept. ExceptionFullString then labels such codes LOCAL_EXC
 * instead of using a member name, and TraceType maps the code to a TraceSource severity.
 */
using System;
using System.Diagnostics;

namespace RALROVO.Domain2.Shared.Exception
{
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
                string typeTitle = String.Empty;

                // A code with a declared member renders as the member name followed by its number
                // in parentheses; an undeclared code such as 1000 renders as LOCAL_EXC(1000).
                if (Enum.IsDefined(typeof(DomainExceptionType), ExceptionTypeUint))
                {
                    typeTitle = String.Format("{0}({1})", ExceptionType.ToString(), ExceptionTypeUint.ToString());
                }
                else
                {
                    typeTitle = String.Format("LOCAL_EXC({0})", ExceptionTypeUint.ToString());
                }

                // Constructors without a message pass String.Empty, so those exceptions render as
                // the type label alone, with no trailing colon.
                if (String.IsNullOrEmpty(Message))
                {
                    return typeTitle;
                }
                return String.Format("{0}: {1}", typeTitle, Message);
            }
        }

        /// <summary>
        /// Тип события для использования в TraceSource
        /// </summary>
        public TraceEventType TraceType
        {
            get
            {
                // Only STORE_ERROR and UNKNOWN_ERROR are reported as errors; every other code,
                // including undeclared ones, is traced as Information.
                switch(m_ExceptionType)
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
            // The coded summary line goes first, followed by the standard exception text with its
            // message, inner exception and stack trace.
            return ExceptionFullString + Environment.NewLine + base.ToString();
        }

        /// <summary>
        /// Every other constructor chains here, so the type code is set in one place.
        /// </summary>
        public DomainException(DomainExceptionType excNum, string excStr, System.Exception innerExc) : base(excStr, innerExc)
        {
            m_ExceptionType = excNum;
        }

        public DomainException(DomainExceptionType excNum, string excStr) : this(excNum, excStr, null)
        {
        }

        public DomainException(DomainExceptionType excNum, System.Exception innerExc) : this(excNum, String.Empty, innerExc)
        {
        }

        public DomainException(DomainExceptionType excNum) : this(excNum, String.Empty, null)
        {
        }

        /// <summary>
        /// The cast does not check the number against declared members, so any uint is accepted.
        /// </summary>
        public DomainException(uint excNum, string excStr) : this((DomainExceptionType)excNum, excStr, null)
        {
        }

        public DomainException(uint excNum, System.Exception innerExc) : this((DomainExceptionType)excNum, String.Empty, innerExc)
        {
        }

        public DomainException(uint excNum) : this((DomainExceptionType)excNum, String.Empty, null)
        {
        }
    }
}
