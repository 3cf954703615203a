/*
 * Status value sent back to clients: Code is Ok or Exception, and Message carries the text. It can
 * travel in two ways. One is through the data contract members "errorCode" and "errorMessage". The
 * other is through IRalrovoSerializable, where ReadFrom and WriteTo store the same two fields as
 * "code" and "message" attributes in ErrorResultXmlNamespace.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Text;
using RALROVO.Core.ExceptionFormatter;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [ SerializationGuid( "5ABC9086-A81D-4351-A096-61E6536E5613" ) ]
    [ DataContract( Name = "errorResult" ) ]
    public struct ErrorResult : IRalrovoSerializable
    {
        public enum ErrorCode
        {
            Ok,
            Exception
        }

        public const String ErrorResultXmlNamespace = "http://schemas.example/scada/error-reporting";

        [ DataMember( Name = "errorCode" ) ]
        public ErrorCode Code;

        [ DataMember( Name = "errorMessage" ) ]
        public String Message;

        /// <summary>
        /// Copies only the exception's message, not its type or stack trace, and always marks the
        /// result as Exception.
        /// </summary>
        public ErrorResult( Exception exc )
        {
            Code = ErrorCode.Exception;
            Message = exc.Message;
        }

        public ErrorResult( String message )
        {
            Code = ErrorCode.Exception;
            Message = message;
        }

        /// <summary>
        /// Shared success value. default(ErrorResult) also has Code Ok, but its Message is null,
        /// while this one carries "OK".
        /// </summary>
        public static readonly ErrorResult Ok = new ErrorResult() { Code = ErrorCode.Ok, Message = "OK" };

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "errorResult"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid( this.GetType() ); }
        }

        public void ReadFrom( IReader reader )
        {
            // Missing attributes fall back to Ok and an empty message, so an element without them
            // reads back as a success.
            Code = reader.ReadValueAsAttribute<ErrorCode>( ErrorResultXmlNamespace, "code",
                ErrorCode.Ok );
            Message = reader.ReadValueAsAttribute<String>( ErrorResultXmlNamespace, "message", string.Empty );
        }

        public void WriteTo( IWriter writer )
        {
            writer.WriteValueAsAttribute<ErrorCode>( ErrorResultXmlNamespace, "code", Code );
            writer.WriteValueAsAttribute<String>( ErrorResultXmlNamespace, "message", Message );
        }

        #endregion IRalrovoSerializable Members
    }
}
