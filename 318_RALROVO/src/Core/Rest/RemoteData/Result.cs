/*
 * Describes the outcome of a service call as a numeric code, its text, a description and an
 * optional data type label, and carries that outcome through serialization. The GlobalResultCode
 * constructors fill the code text from the enum member's name, so CodeTxt matches Code on those
 * paths; the int constructors accept any pair. GlobalResponse writes and reads this object under
 * the name result, and ResponseException and GlobalResultPredefined build their responses from
 * these constructors.
 */
namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Runtime.Serialization;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Result of service execution.
    /// Description is used to provided additional info in case of problems.
    /// For successful execution <code>desc</code> is generally empty.
    /// </summary>
    [SerializationGuid("819E40C2-B318-448B-AE00-50360779A579")]
    [DataContract(Name = "result")]
    public sealed class Result : IRalrovoSerializable
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }
        [DataMember(Name = "codeTxt")]
        public string CodeTxt { get; set; }
        [DataMember(Name = "desc")]
        public string Desc { get; set; }
        /// <summary>
        /// Optional attribute with short string description of request subject.
        /// Helping service consumers to determine what's up in a case when data is absent.
        /// </summary>
        [DataMember(Name = "dataType")]
        public string DataType { get; set; }

        public Result()
        {
        }

        /// <summary>
        /// The other constructors chain to this one; no constructor sets DataType, so it stays null
        /// until it is assigned.
        /// </summary>
        public Result(int code, string codeTxt, string desc)
        {
            this.Code = code;
            this.CodeTxt = codeTxt;
            this.Desc = desc;
        }

        public Result(int code, string codeTxt)
            : this(code, codeTxt, string.Empty)
        { }

        /// <summary>
        /// Uses the enum member name as CodeTxt and an empty description, e.g.
        /// Result(GlobalResultCode.Ok) gives CodeTxt "Ok" and Desc "".
        /// </summary>
        public Result(GlobalResultCode code)
            : this((int)code, code.ToString(), string.Empty)
        { }

        public Result(GlobalResultCode code, string desc)
            : this((int)code, code.ToString(), desc)
        { }

        /// <inheritdoc />
        public override string ToString()
        {
            // Concatenates the parts with no separator after the parentheses, e.g. code 7, text
            // "X" and desc "bad" yield "7(X)bad".
            return string.Format("{0}({1}){2}", Code, CodeTxt, Desc);
        }

        #region IRalrovoSerializable Members

        /// <inheritdoc/>
        [IgnoreDataMember]
        public string DefaultName
        {
            get { return "result"; }
        }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            // Writes all four fields as attributes in the shared namespace; ReadFrom must use the
            // same names, or a round trip loses them.
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "code", this.Code);
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "codeTxt", this.CodeTxt);
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "desc", this.Desc);
            writer.WriteValueAsAttribute("http://dev.vendor.example/core/globalRequestResponse", "dataType", this.DataType);
        }

        public void ReadFrom(IReader reader)
        {
            // The defaults passed here, -1 for the code and empty strings for the text fields, are
            // the fallbacks the reader is given for each attribute.
            this.Code = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/core/globalRequestResponse", "code", -1);
            this.CodeTxt = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "codeTxt", "");
            this.Desc = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "desc", "");
            this.DataType = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/core/globalRequestResponse", "dataType", "");
        }

        #endregion
    }
}
