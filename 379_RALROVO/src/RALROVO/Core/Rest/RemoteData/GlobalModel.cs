using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Rest.Validation;
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData {
    /// <summary>
    /// Envelope for every request: common settings plus a typed payload. The same names serve the
    /// DataContract JSON path and the IRalrovoSerializable path.
    /// </summary>
    [DataContract(Name = "globalRequest")]
    [SerializationGuid("FCA825F2-8814-49EE-B721-20AB0D903FF7")]
    public sealed class GlobalRequest<T> : IRalrovoSerializable {
        [DataMember(Name = "commonRequest")]
        public CommonRequest CommonRequest { get; set; }

        [DataMember(Name = "data")]
        public T Data { get; set; }

        public GlobalRequest() {
        }

        public GlobalRequest(CommonRequest commonRequest) {
            CommonRequest = commonRequest;
        }

        public GlobalRequest(CommonRequest commonRequest, T data)
            : this(commonRequest) {
            this.Data = data;
        }

        #region IRalrovoSerializable

        public string DefaultName {
            get { return "globalRequest"; }
        }

        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer) {
            writer.WriteObject("http://dev.vendor.example/core/globalRequestResponse", "commonRequest", CommonRequest);
            // Data is written only when T itself is IRalrovoSerializable; for any other T the
            // payload is silently left out of this format.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))) {
                writer.WriteAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data", (IRalrovoSerializable)Data);
            }
        }

        public void ReadFrom(IReader reader) {
            CommonRequest = reader.ReadObject<CommonRequest>("http://dev.vendor.example/core/globalRequestResponse", "commonRequest");
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))) {
                // Mirrors WriteTo: for a T that is not IRalrovoSerializable, Data stays at its
                // default after reading.
                Data = (T)reader.ReadAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data");
            }
        }
        #endregion
    }

    /// <summary>
    /// Has no DataContract attribute, so under DataContractJsonSerializer the whole public type is
    /// serialized by its public members.
    /// </summary>
    [SerializationGuid("70993E64-E5A9-448A-8D44-00CB0ECC0463")]
    public sealed class CommonRequest : IRalrovoSerializable {
        public double? Timeout { get; set; } // in seconds, or NULL

        public CommonRequest() {
        }

        public override string ToString() {
            return base.ToString();
        }

        #region IRalrovoSerializable

        public string DefaultName {
            get { return "commonRequest"; }
        }
        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }
        public void WriteTo(IWriter writer) {
            // Written as an attribute; a null Timeout passes straight through as the nullable
            // value.
            writer.WriteValueAsAttribute<double>("http://dev.vendor.example/core/globalRequestResponse", "timeout", Timeout);
        }
        public void ReadFrom(IReader reader) {
            // A missing attribute reads back as null, not zero, so "no timeout" survives a round
            // trip.
            Timeout = reader.ReadValueAsAttribute<double>("http://dev.vendor.example/core/globalRequestResponse", "timeout", default(double?));
        }
        #endregion
    }
}
