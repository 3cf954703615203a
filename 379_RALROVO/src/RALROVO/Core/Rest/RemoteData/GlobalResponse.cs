/*
 * Defines the response envelope: a Result status and a typed Data payload. Both carry DataContract
 * names for JSON and IRalrovoSerializable writer and reader methods, all under one namespace
 * string. Data takes part in the writer and reader format only when T implements
 * IRalrovoSerializable. Result holds a numeric code, its text, a description and a data type.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData {
    /// <summary>
    /// Has no members, so as a payload type it carries no fields.
    /// </summary>
    public class EmptyData { }

    [DataContract(Name = "globalResponse")]
    [SerializationGuid("3F134CB0-F17D-4879-9DCA-BC70A4D8449B")]
    public sealed class GlobalResponse<T> : IRalrovoSerializable {
        [DataMember(Name = "result")]
        public Result Result { get; set; }

        [DataMember(Name = "data")]
        public T Data { get; set; }

        public GlobalResponse() {
        }

        public GlobalResponse(Result result) {
            Result = result;
        }

        /// <summary>
        /// Static, so the root element name is available without an instance; DefaultName returns
        /// the same value.
        /// </summary>
        public static string DefaultNameForRoot { get { return "globalResponse"; } }

        public GlobalResponse(Result result, T data)
            : this(result) {
            this.Data = data;
        }

        public string DefaultName {
            get { return DefaultNameForRoot; }
        }
        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer) {
            writer.WriteObject("http://dev.vendor.example/core/globalRequestResponse", "result", Result);
            // As in GlobalRequest, Data is written only for an IRalrovoSerializable T; other
            // payloads are dropped from this format.
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))) {
                writer.WriteAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data", (IRalrovoSerializable)Data);
            }
        }

        public void ReadFrom(IReader reader) {
            Result = reader.ReadObject<Result>("http://dev.vendor.example/core/globalRequestResponse", "result");
            if (typeof(IRalrovoSerializable).IsAssignableFrom(typeof(T))) {
                // The cast to T throws when the object that was read is not a T.
                Data = (T)reader.ReadAbstractObject("http://dev.vendor.example/core/globalRequestResponse", "data");
            }
        }

    }

    [SerializationGuid("819E40C2-B318-448B-AE00-50360779A579")]
    [DataContract(Name = "result")]
    public sealed class Result : IRalrovoSerializable {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "codeTxt")]
        public string CodeTxt { get; set; }

        [DataMember(Name = "desc")]
        public string Desc { get; set; }

        [DataMember(Name = "dataType")]
        public string DataType { get; set; }

        public Result() {
        }
        public Result(int code, string codeTxt, string desc) {
            Code = code;
            CodeTxt = codeTxt;
            Desc = desc;
        }

        public Result(int code, string codeTxt)
            : this(code, codeTxt, String.Empty) {
        }

        /// <summary>
        /// CodeTxt is the enum member's name, so GlobalResultCode.Ok gives CodeTxt "Ok", Code equal
        /// to its integer value, and an empty Desc.
        /// </summary>
        public Result(GlobalResultCode code)
            : this((int)code, code.ToString(), String.Empty) {
        }

        public Result(GlobalResultCode code, string desc)
            : this((int)code, code.ToString(), desc) {
        }

        /// <summary>
        /// For example, Code 404, CodeTxt "NotFound" and Desc "" give "404(NotFound)".
        /// </summary>
        public override string ToString() {
            return String.Format("{0}({1}){2}", Code, CodeTxt, Desc);
        }

        public string DefaultName {
            get {
                return "result";
            }
        }

        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void WriteTo(IWriter writer) {
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/core/globalRequestResponse", "code", Code);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "codeTxt", CodeTxt);
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "desc", Desc);
            // DataType is written even though no constructor sets it, so it is null unless the
            // caller assigns it.
            writer.WriteValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "dataType", DataType);
        }

        public void ReadFrom(IReader reader) {
            // Missing attributes read back as -1 for the code and "" for the strings. A Result
            // read from empty input therefore differs from new Result(), which has Code 0 and null
            // strings.
            Code = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/core/globalRequestResponse", "code", -1);
            CodeTxt = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "codeTxt", "");
            Desc = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "desc", "");
            DataType = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "dataType", "");
        }
    }
}
