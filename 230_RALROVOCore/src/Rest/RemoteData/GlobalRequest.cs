/*
 * Wraps a CommonRequest and a typed payload into one request envelope, named globalRequest both as
 * a data contract and for the custom serializer. Logging merges the CommonRequest items with the
 * payload's own items. Serialization writes the CommonRequest first and the payload under data
 * after it, and reads them back in that same order.
 */
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
    [SerializationGuid("FCA825F2-8814-49EE-B721-20AB0D903FF7")]
    [DataContract(Name = "globalRequest")]
    public sealed class GlobalRequest<T> : IRalrovoSerializable, ILogScopeItems
    {
        [DataMember(Name = "commonRequest")]
        public CommonRequest CommonRequest { get; set; }

        [DataMember(Name = "data")]
        public T Data { get; set; }

        /// <summary>
        /// A static copy of DefaultName that can be used before any instance exists.
        /// </summary>
        public static string DefaultNameForRoot
        {
            get { return "globalRequest"; }
        }

        public GlobalRequest()
        {
        }

        public GlobalRequest(CommonRequest commonRequest)
        {
            CommonRequest = commonRequest;
        }

        public GlobalRequest(CommonRequest commonRequest, T data)
            : this(commonRequest)
        {
            Data = data;
        }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            logItems.AddSubItems(null, CommonRequest, level);
            // This tests the runtime type of Data, so even when T is object, a payload that
            // implements ILogScopeItems is still logged.
            if (Data is ILogScopeItems)
            {
                logItems.AddSubItems(null, (ILogScopeItems)Data, level);
            }
        }

        #region IRalrovoSerializable

        [IgnoreDataMember]
        public string DefaultName
        {
            get { return "globalRequest"; }
        }

        [IgnoreDataMember]
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/core/globalRequestResponse", "commonRequest", CommonRequest);
            // Data is written only when T implements IRalrovoSerializable. For any other T it is
            // left out of the output, and ReadFrom leaves Data at its default.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                // The cast goes through object because T has no constraint; a null Data is passed
                // on as null.
                writer.WriteAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data", (IRalrovoSerializable)(object)Data);
            }
        }

        public void ReadFrom(IReader reader)
        {
            CommonRequest = reader.ReadObject<CommonRequest>("http://dev.vendor.example/core/globalRequestResponse", "commonRequest");
            // The check is on the declared T, not on the runtime Data, and the object read back is
            // cast to T, which throws InvalidCastException if it has another type.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                Data = (T)(object)reader.ReadAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data");
            }
        }

        #endregion IRalrovoSerializable
    }
}
