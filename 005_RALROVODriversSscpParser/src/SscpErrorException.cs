/*
 * Exceptions that carry an ErrorCodes value. The two subclasses fix the code to NoSuchVariable or
 * DataTooLong and add a variable mask or a byte position. Message combines the code with whatever
 * text the thrower supplied.
 */
using System;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public class SscpErrorException : Exception
    {
        /// <summary>
        /// Set once in the constructor. The subclasses pass their fixed codes through the base
        /// constructor.
        /// </summary>
        private readonly ErrorCodes m_ErrorCode;

        /// <summary>
        /// 
        /// </summary>
        public ErrorCodes ErrorCode
        {
            get { return m_ErrorCode; }
        }

       /// <summary>
       /// 
       /// </summary>
        public override string Message
        {
            get
            {
                // An empty message, which the one-argument constructor passes, yields text such as
                // "SSCP Generic exception - NoSuchFile". Otherwise the result looks like "SSCP
                // Exception(WrongLogin) 'text'". The enum prints as its member name, or as a
                // number when the value is undefined.
                return base.Message != "" ?
                    "SSCP Exception(" + m_ErrorCode + ") '" + base.Message + @"'"
                    : "SSCP Generic exception - " + m_ErrorCode;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorCode"></param>
        public SscpErrorException(ErrorCodes errorCode)
            :this(errorCode,"")
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        public SscpErrorException(ErrorCodes errorCode, string message)
            : base(message)
        {
            
            m_ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class SscpNoSuchVariable : SscpErrorException
    {
        private readonly ulong m_VariableMask;
        
        /// <summary>
        /// 
        /// </summary>
        public ulong VariableMask
        {
            get { return m_VariableMask; }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="varMask"></param>
        /// <param name="message"></param>
        public SscpNoSuchVariable(ulong varMask, string message)
            : base(ErrorCodes.NoSuchVariable, message)
        {
            
            // The mask is stored as given; the error code is always NoSuchVariable.
            m_VariableMask = varMask;
        }
    }
    /// <summary>
    /// 
    /// </summary>
    public class SscpTooLongException : SscpErrorException
    {
        private readonly uint m_Position;

        /// <summary>
        /// 
        /// </summary>
        public uint Position
        {
            get { return m_Position; }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="position"></param>
        /// <param name="message"></param>
        public SscpTooLongException(uint position, string message)
            : base(ErrorCodes.DataTooLong, message)
        {
            
            // The position is stored as given; the error code is always DataTooLong.
            m_Position = position;
        }
    }
}
