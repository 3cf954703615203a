/*
 * Common base for remote access requests. It holds credentials and culture, serializes them under
 * a separate auth namespace, and offers an empty validation hook for subclasses. It also builds OK
 * and error global responses. Subclasses override ReadFrom and WriteTo, call the base first, and
 * add their own values under RequestXmlNamespace.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "requestBase")]
    public abstract class RequestBase : IRalrovoSerializable, ISimpleValidatable, IServerCredentialsEnvelope
    {
        /// <summary>
        /// Namespace that subclasses such as LogoutRequest use for the values they add in their own
        /// ReadFrom and WriteTo.
        /// </summary>
        public const string RequestXmlNamespace = "http://dev.vendor.example/scada/request";

        /// <summary>
        /// The namespace the server (292) writes a request's global response under.
        /// </summary>
        public const string XmlNamespace_ScadaNs = "http://dev.vendor.example/scada";

        /// <summary>
        /// The OK answer to a request, without data.
        /// </summary>
        public static RALROVO.Core.Rest.RemoteData.GlobalResponse<T> CreateOkResponse<T>(T request) where T : RequestBase
        {
            // The request argument is not read; the result depends only on T.
            return RALROVO.Core.Rest.RemoteData.GlobalResultPredefined.EmptyOk<T>();
        }

        /// <summary>
        /// The failed answer to a request, with the error text.
        /// </summary>
        public static RALROVO.Core.Rest.RemoteData.GlobalResponse<T> CreateErrorResponse<T>(T request, string error) where T : RequestBase
        {
            // Every error is reported with the InternalError code and the given text; the request
            // argument is not read.
            return new RALROVO.Core.Rest.RemoteData.GlobalResponse<T>(new RALROVO.Core.Rest.RemoteData.Result(RALROVO.Core.Rest.RemoteData.GlobalResultCode.InternalError, error));
        }

        /// <summary>
        /// Culture name sent with the request; WriteTo writes it with null as its default value.
        /// </summary>
        [DataMember(Name = "culture")]
        public string Culture;

        /// <inheritdoc />
        [DataMember(Name = "cred")]
        public ServerCredentials Credentials { get; set; }

        /// <inheritdoc />
        public virtual string DefaultName => "reqBase";

        /// <inheritdoc />
        public virtual void SimpleValidate(string path, SimpleValidator validator)
        {
            
        }

        /// <inheritdoc />
        public virtual Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <inheritdoc />
        public virtual void ReadFrom(IReader reader)
        {
            // Credentials and culture live in their own namespace, apart from RequestXmlNamespace.
            // WriteTo repeats the same constant and names so that reading and writing stay
            // symmetric.
            const string namespaceAuth = "http://dev.vendor.example/auth";
            Credentials = reader.ReadObject<ServerCredentials>(namespaceAuth, "cred");
            Culture = reader.ReadValueAsAttribute<string>(namespaceAuth, "culture");
        }

        /// <inheritdoc />
        public virtual void WriteTo(IWriter writer)
        {
            const string namespaceAuth = "http://dev.vendor.example/auth";
            writer.WriteObject(namespaceAuth, "cred", Credentials);
            writer.WriteValueAsAttribute<string>(namespaceAuth, "culture", Culture, null);
        }
    }
}
