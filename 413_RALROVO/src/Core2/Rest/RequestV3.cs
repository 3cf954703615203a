/*
 * Defines the version 3 request envelope and its credentials, plus a wrapper that tells a JSON
 * property that is absent apart from one that is explicitly null. The envelope validates itself
 * through the validation context: credentials only when the options ask for it, and its other
 * parts as optional values. Credential checking is passed to CredentialsHelper. On success it
 * writes the normalized values back into the credentials object, so validation also changes the
 * request.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.Core2.Rest;
using Newtonsoft.Json;
using System;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// With the converter, the wrapper has three states: a null reference when the property was
    /// missing, a wrapper holding null for an explicit JSON null, and a wrapper holding a value.
    /// </summary>
    [JsonConverter(typeof(NullableWrapperConverter))]
    public class NullableWrapper<T>
    {
        public T Value { get; set; }

        [JsonConstructor]
        NullableWrapper(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns null for a null value, so code can only create the Missing or Value states. The
        /// held-null state comes only from JSON reading through the private constructor.
        /// </summary>
        public static NullableWrapper<T> New(T value)
        {
            if (value == null)
                return null;

            return new NullableWrapper<T>(value);
        }
    }

    public static class NullableWrapperExtensions
    {
        public static NullableWrapperStatus GetStatus<T>(this NullableWrapper<T> n)
        {
            if (n == null)
                return NullableWrapperStatus.Missing;

            if (n.Value == null)
                return NullableWrapperStatus.Null;

            return NullableWrapperStatus.Value;
        }

        public static bool IsSet<T>(this NullableWrapper<T> n)
        {
            return n != null;
        }

        /// <summary>
        /// "N/A" marks a missing property and "null" an explicit null, which keeps the two cases
        /// apart in logs.
        /// </summary>
        public static string ToLogString<T>(this NullableWrapper<T> n)
        {
            if (n == null)
                return "N/A";
            if (n.Value == null)
                return "null";
            return n.Value.ToString();
        }
    }

    /// <summary>
    /// It writes and reads the wrapped value directly instead of an object with a Value property.
    /// </summary>
    public class NullableWrapperConverter : JsonConverter
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The JSON holds only the inner value; an explicit null yields a wrapper holding null.
            var inner = objectType.GetGenericArguments()[0];
            var v = reader.TokenType == JsonToken.Null ? null : serializer.Deserialize(reader, inner);
            // Finds the private single-argument constructor whose parameter is the inner type and
            // calls it; this is the same constructor that New uses.
            return objectType.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { inner }, null).Invoke(new[] { v });
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // value is instance of non-null NullableWrapper type

            object v = null;
            // The property is read by reflection because the closed generic type is known only at
            // run time.
            if (value != null)
                v = value.GetType().GetProperty(nameof(NullableWrapper<object>.Value)).GetValue(value);

            if (v != null)
                serializer.Serialize(writer, v);
            else
                writer.WriteNull();
        }
    }

    #region V3 request/reqsponse classes
    public class RequestV3<T> : IRalrovoValidatable where T: BaseRequestDataV3
    {
        [JsonProperty("credentials")]
        public ServerCredentialsV3 CredentialsV3 { get; set; }
        public T Request { get; set; }  

        public RequestResponseSegmentation Segmentation { get; set; } // if response data cannot be returned in one response
        public RequestDataSpecification DataSpecification { get; set; } // what data will be included in the response
        public RequestDiagnostics Diagnostics { get; set; } // diagnostics options for request processing

        public RequestV3()
        {
            Request = default(T);
        }

        public virtual void SetRequestData(T requestData)
        {
            Request = requestData;
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Credentials are checked only when Options is a ValidationOptionsV3 with
            // ValidateCredentials set. In that case they are required, so a missing object yields
            // "Cannot be null."; the remaining parts may be null.
            if ((ctx.Options as ValidationOptionsV3)?.ValidateCredentials ?? false)
                ctx.ValidateObject("credentials", CredentialsV3, false);

            // Request is validated through its own methods when its runtime object implements
            // IRalrovoValidatable. Otherwise it is checked only by a validator registered for the
            // static type T.
            ctx.ValidateObject("request", Request, true);
            ctx.ValidateObject("dataSpecification", DataSpecification, true);
            ctx.ValidateObject("segmentation", Segmentation, true);
            ctx.ValidateObject("diagnostics", Diagnostics, true);
        }

        /// <summary>
        /// Registers nothing, so parts without their own validation are checked only by validators
        /// registered elsewhere on the root.
        /// </summary>
        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }
    }

    public class ServerCredentialsV3 : IRalrovoValidatable
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public string Token { get; set; } // if token is set name and password must not by used
        public string Domain { get; set; }
        [JsonIgnore]
        public Guid? UserId { get; set; } // will be set by server
        [JsonIgnore]
        public Guid? DomainId { get; set; } // will be set by server

        /// <summary>
        /// For example, Domain "corp" and Name "bob" give "corp\bob"; a blank domain returns the
        /// name alone.
        /// </summary>
        public string GetFullName()
        {
            if (!string.IsNullOrWhiteSpace(Domain))
                return $"{Domain}\\{Name}";
            return Name;
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        /// <summary>
        /// Maps Name to the login. On success it overwrites all four properties with the normalized
        /// values, so a token login clears Name, Password and Domain.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            var options = ctx.Options as ValidationOptionsV3;
            
            var input = new CredentialsItems()
            {
                Token = Token,
                Domain = Domain,
                Login = Name,
                Password = Password
            };

            var result = CredentialsHelper.CanonizeCredentials(input, options?.CredentialsOptions);
            if (result.Ok)
            {
                Token = result.Credentials.Token;
                Domain = result.Credentials.Domain;
                Name = result.Credentials.Login;
                Password = result.Credentials.Password;
            }
            else
            {
                // A null name places the message at this context's path. For a request validated
                // under the name "req", this gives "req.credentials: Missing authentication
                // token.".
                ctx.AddInvalidMessage(null, result.ErrorMessage);
            }
        }
    }

    public class RequestDataSpecification
    {
        public RequestLimits Limits { get; set; }

        public class RequestLimits
        {
            public int Count { get; set; }
        }
    }

    public class RequestDiagnostics
    {
    }

    public class RequestResponseSegmentation
    {
        public string RequestState { get; set; }

        [Obsolete("Use RequestState instead. HistoryState will be working some time due to compatibility for Northwind (probably only for API api/v3/get/history).")]
        public string HistoryState { get; set; }
        public string ServerState { get; set; }
    }

    public class BaseRequestDataV3
    {
    }

    public abstract class ProjectIdsIncludedRequest : BaseRequestDataV3
    {
        public abstract System.Collections.Generic.List<Guid> GetProjectIdsFromData();

        public abstract ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(System.Collections.Generic.List<Guid> projectIds) where T : BaseRequestDataV3, new();
    }

    public abstract class ProjectIdIncludedRequest : BaseRequestDataV3
    {
        public abstract Guid GetProjectId();
    }

    /// <summary>
    /// Read by CredentialsHelper.CanonizeCredentials. A null options object allows both methods and
    /// does not ignore the password method.
    /// </summary>
    public class CredentialsValidationOptions
    {
        public bool DisallowPasswordMethod;
        public bool DisallowTokenMethod;
        public bool IgnorePasswordMethodIfTokenExists;
    }
    #endregion
}
