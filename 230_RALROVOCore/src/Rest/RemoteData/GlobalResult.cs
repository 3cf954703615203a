/*
 * Defines the response envelope (a Result plus typed Data) and helpers for building common
 * responses. Each type can be serialized two ways: DataContract attributes serve the JSON
 * serializers, and IRalrovoSerializable WriteTo/ReadFrom serve the Persistence writer and reader
 * under one fixed schema string. TypeId is looked up from the SerializationGuid attribute of the
 * runtime type. GlobalResultPredefined wraps the usual Ok, error and input-error cases and offers
 * a predicate-based input check.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.Core.Rest.RemoteData
{
    [DataContract(Name = "globalResponse")]
    [Persistence.Serialization.SerializationGuid("3F134CB0-F17D-4879-9DCA-BC70A4D8449B")]
    public sealed class GlobalResponse<T> : Persistence.Serialization.IRalrovoSerializable
    {
        [DataMember(Name = "result")]
        public Result Result { get; set; }

        [DataMember(Name = "data")]
        public T Data { get; set; }
        

        /// <summary>
        /// Needed by deserializers. Result and Data keep their defaults until set.
        /// </summary>
        public GlobalResponse() { }
        
        public GlobalResponse(Result result)
        {
            Result = result;
        }





        /// <summary>
        /// Matches the DataContract name given on the class.
        /// </summary>
        public static string DefaultNameForRoot => "globalResponse";

        public GlobalResponse(Result result, T data) : this(result)
        {
            Data = data;
        }

        [IgnoreDataMember]
        public string DefaultName { get { return DefaultNameForRoot; } }

        [IgnoreDataMember]
        public Guid TypeId { get { return Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        /// <summary>
        /// The result is always written. Data is written only when the declared T implements
        /// IRalrovoSerializable; the runtime type of Data is not checked. For example, a
        /// GlobalResponse&lt;object&gt; holding a serializable value writes no data element.
        /// </summary>
        public void WriteTo(Persistence.Serialization.IWriter writer)
        {
            const string RESULT_SCHEMA = "http://schemas.example/core/globalRequestResponse"; 

            writer.WriteObject(RESULT_SCHEMA, "result", Result);

            if(typeof(Persistence.Serialization.IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                writer.WriteAbstractObject(RESULT_SCHEMA, "data", (Persistence.Serialization.IRalrovoSerializable)Data);
            }                             
        }

        public void ReadFrom(Persistence.Serialization.IReader reader)
        {
            const string RESULT_SCHEMA = "http://schemas.example/core/globalRequestResponse";

            Result = reader.ReadObject<Result>(RESULT_SCHEMA, "result");

            // Mirrors WriteTo: when T is not serializable this way, Data keeps its default after
            // reading.
            if (typeof(Persistence.Serialization.IRalrovoSerializable).IsAssignableFrom(typeof(T)))
            {
                // The abstract object read back is cast to T, so a mismatched type throws
                // InvalidCastException.
                Data =  (T)reader.ReadAbstractObject(RESULT_SCHEMA, "data");
            }
        }
    }

    /// <summary>
    /// Holds a numeric result code, its text form, a description and a data type name, serialized
    /// under the same schema as GlobalResponse.
    /// </summary>
    [Persistence.Serialization.SerializationGuid("819E40C2-B318-448B-AE00-50360779A579")]
    [DataContract(Name = "result")]
    public sealed class Result : Persistence.Serialization.IRalrovoSerializable
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }

        [DataMember(Name = "codeTxt")]
        public string CodeTxt { get; set; }

        [DataMember(Name = "desc")]
        public string Desc { get; set; }

        [DataMember(Name = "dataType")]
        public string DataType { get; set; }


        public Result()
        {
        }

        public Result(int code, string codeTxt, string desc)
        {
            Code = code;
            CodeTxt = codeTxt;
            Desc = desc;
        }

        /// <summary>
        /// Description defaults to an empty string rather than null.
        /// </summary>
        public Result(int code, string codeTxt) : this(code, codeTxt, string.Empty) { }

        /// <summary>
        /// The enum supplies both forms: Code is its numeric value and CodeTxt its name, for
        /// example "InputError".
        /// </summary>
        public Result(GlobalResultCode code) : this((int)code, code.ToString(), string.Empty) { }
        public Result(GlobalResultCode code, string desc) : this((int)code, code.ToString(), desc) { }

        #region Overrides
        public override string ToString()
        {
            // Desc follows the parenthesis with no separator. For example, text "InputError" and
            // desc "bad id" give "N(InputError)bad id", where N is the numeric code.
            return string.Format("{0}({1}){2}", Code, CodeTxt, Desc);
        }
        #endregion

        [IgnoreDataMember]
        public string DefaultName { get { return "result"; } }

        [IgnoreDataMember]
        public Guid TypeId { get { return Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

        public void WriteTo(Persistence.Serialization.IWriter writer)
        {
            const string RESULT_SCHEMA = "http://schemas.example/core/globalRequestResponse";

            // All four members are written as attributes, including DataType, which the
            // constructors never set.
            writer.WriteValueAsAttribute<int>(RESULT_SCHEMA, "code", Code);
            writer.WriteValueAsAttribute<string>(RESULT_SCHEMA, "codeTxt", CodeTxt);
            writer.WriteValueAsAttribute<string>(RESULT_SCHEMA, "desc", Desc);
            writer.WriteValueAsAttribute<string>(RESULT_SCHEMA, "dataType", DataType);
        }

        public void ReadFrom(Persistence.Serialization.IReader reader)
        {
            const string RESULT_SCHEMA = "http://schemas.example/core/globalRequestResponse";

            // Missing attributes read back as -1 for the code and empty strings for the text
            // fields.
            Code = reader.ReadValueAsAttribute<int>(RESULT_SCHEMA, "code", /* not expected reader.ReadValueAsAttribute */-1);
            CodeTxt = reader.ReadValueAsAttribute<string>(RESULT_SCHEMA, "codeTxt", /* not expected reader.ReadValueAsAttribute */string.Empty);
            Desc = reader.ReadValueAsAttribute<string>(RESULT_SCHEMA, "desc", /* not expected reader.ReadValueAsAttribute */string.Empty);
            DataType = reader.ReadValueAsAttribute<string>(RESULT_SCHEMA, "dataType", /* not expected reader.ReadValueAsAttribute */string.Empty);
        }        
    }

    public static class GlobalResultPredefined
    {
        public static GlobalResponse<TResp> EmptyOk<TResp>()
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok));
        }

        public static GlobalResponse<TResp> OkWithData<TResp>(TResp data)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.Ok), data);
        }

        /// <summary>
        /// Only the exception's message is kept, always under InternalError.
        /// </summary>
        public static GlobalResponse<TResp> Error<TResp>(Exception ex)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, ex.Message));
        }

        public static GlobalResponse<TResp> Error<TResp>(string format, params string[] args)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InternalError, string.Format(format, args)));
        }

        public static GlobalResponse<TResp> InputError<TResp>(string format, params string[] args)
        {
            return new GlobalResponse<TResp>(new Result(GlobalResultCode.InputError, string.Format(format, args)));
        }

        /// <summary>
        /// Returns true when the input is rejected, so callers should return the filled result on
        /// true. A null object fails at once. Each predicate returns true to signal a problem, and
        /// checking stops at the first such predicate. A null predicate array only checks for null.
        /// For example, with predicate x =&gt; x.Id &lt;= 0 and Id 0, the method returns true with
        /// an InputError result carrying errorStr. For a valid object it returns false and result
        /// stays null. For value-type TReq the null test is always false.
        /// </summary>
        public static bool CheckInputs<TReq, TResp>(
          Predicate<TReq>[] checkPredicates,
          TReq objToCheck,
          string errorStr,
          out GlobalResponse<TResp> result)
        {
            result = null;
            bool isThereAnError = (objToCheck == null);

            if (!isThereAnError && checkPredicates != null)
            {
                foreach (var check in checkPredicates)
                {
                    if (check(objToCheck))
                    {
                        isThereAnError = true;
                        break;
                    }
                }
            }

            if (isThereAnError)
            {
                result = new GlobalResponse<TResp>(new Result(GlobalResultCode.InputError, errorStr));
            }

            return isThereAnError;
        }

    }
}
