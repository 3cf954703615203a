/*
 * Models the body of a V3 API request: RequestV3<T> wraps a typed payload with credentials, a data
 * specification, segmentation state and client diagnostics. The data specification carries filters
 * as scoped trees of conditions, plus ordering, limits and a property selection that
 * DefaultRequestSelect turns into a single include or exclude list. Validation runs through
 * RalrovoValidationContext, where RequestV3.Validate hands each part to the context.
 * ServerCredentialsV3.Validate replaces its own fields with the canonical form returned by
 * CredentialsHelper or records an error.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RALROVO.Core2.Rest.Validation;
using RALROVO.Core2.Rest.Utils;

namespace RALROVO.Core2.Rest.RemoteData
{
    public class RequestFilters : List<RequestFilterScopeV3>
    {
    }

    public class RequestFilterScopeV3
    {
        private string m_Scope;
        /// <summary>
        /// Never returns null: both a null backing field and a null assignment read back as an
        /// empty string.
        /// </summary>
        public string Scope
        {
            get
            {
                return m_Scope ?? String.Empty;
            }
            set
            {
                m_Scope = (value == null) ? String.Empty : value;
            }
        }

        public RequestConditionV3 Condition { get; set; }

        public Dictionary<string, string> Options { get; set; }
    }

    /// <summary>
    /// Base of the condition tree; subclasses differ by operand shape, either a logic node over
    /// child conditions or a property compared with one value or with a set of values.
    /// </summary>
    public abstract class RequestConditionV3
    {
        public Dictionary<string, string> Options { get; set; }
    }

    /// <summary>
    /// Flat class holding the union of the subclasses' fields, with Operator as plain text; it does
    /// not derive from RequestConditionV3.
    /// </summary>
    public class RequestConditionV3_ForDeserializationOnly
    {
        public string Operator { get; set; }

        public string Property { get; set; }

        public RequestConditionV3 Condition { get; set; }

        public List<RequestConditionV3> Conditions { get; set; }

        public Dictionary<string, string> Options { get; set; }
    }

    public class RequestConditionLogicV3 : RequestConditionV3
    {
        public RequestConditionOperatorLogicV3 Operator { get; set; }

        public List<RequestConditionV3> Conditions { get; set; }
    }

    public class RequestConditionScalarWithScalarV3 : RequestConditionV3
    {
        public RequestConditionOperatorScalarWithScalarV3 Operator { get; set; }

        public String Property { get; set; }

        public Object Value { get; set; }
    }

    public class RequestConditionScalarWithScalarsV3 : RequestConditionV3
    {
        public RequestConditionOperatorScalarWithScalarsV3 Operator { get; set; }

        public String Property { get; set; }

        public HashSet<Object> Values { get; set; }
    }

    public class RequestConditionScalarsWithScalarsV3 : RequestConditionV3
    {
        public RequestConditionOperatorScalarsWithScalarsV3 Operator { get; set; }

        public String Property { get; set; }

        public HashSet<Object> Values { get; set; }
    }

    public class RequestOrder : List<RequestOrderPropertyV3>
    {
    }

    public class RequestOrderPropertyV3
    {
        public String Property { get; set; }

        public RequestOrderDirection Direction { get; set; }

        public String IgnoreCase { get; set; }
    }

    public class RequestSelect
    {
        public RequestSelectPropertySet InitialPropertySet { get; set; }

        public List<String> IncludeProperties { get; set; }
        public List<String> ExcludeProperties { get; set; }
    }

    public class DefaultRequestSelect
    {
        public DefaultRequestSelect() { }

        /// <summary>
        /// Turns a RequestSelect into one list plus an operation: with a non-empty
        /// IncludeProperties the list is an include list, otherwise the exclude list is used,
        /// possibly null. Two combinations collapse to a null list. AllProperties with an include
        /// list becomes Exclude with no names, so every property is used. NoProperties without an
        /// include list becomes Include with no names, so none is. The argument must not be null
        /// past the first check, since its properties are then read directly.
        /// </summary>
        public DefaultRequestSelect(RequestSelect requestSelect)
        {
            // Setting both lists is rejected as an input error before anything is assigned.
            if (requestSelect?.IncludeProperties?.Count > 0
                && requestSelect?.ExcludeProperties?.Count > 0)
                throw ApiExceptionV3.CreateInputErrorException("Usage IncludeProperties and ExcludeProperties in the same time in request select is not supported.");

            Operation = requestSelect?.IncludeProperties?.Count > 0 ? DefaultRequestSelectOperation.Include : DefaultRequestSelectOperation.Exclude;
            // True only for the DefaultProperties initial set and false for the others; this
            // constructor never leaves it null.
            MergeWithDefaultProperties = requestSelect.InitialPropertySet == RequestSelectPropertySet.DefaultProperties;
            Properties = Operation == DefaultRequestSelectOperation.Include ? requestSelect.IncludeProperties : requestSelect.ExcludeProperties;

            if (requestSelect.InitialPropertySet == RequestSelectPropertySet.AllProperties && Operation == DefaultRequestSelectOperation.Include)
            {
                // inverse that can be improved to null properties
                this.Operation = DefaultRequestSelectOperation.Exclude;
                this.Properties = null;
            }
            else if (requestSelect.InitialPropertySet == RequestSelectPropertySet.NoProperties && Operation == DefaultRequestSelectOperation.Exclude)
            {
                // inverse that can be improved to null properties
                this.Operation = DefaultRequestSelectOperation.Include;
                this.Properties = null;
            }
        }

        public bool? MergeWithDefaultProperties { get; set; }

        public DefaultRequestSelectOperation Operation { get; set; }

        public List<String> Properties { get; set; }

        /// <summary>
        /// With Include, a property counts as used when it is named; with Exclude, when it is not.
        /// With Properties null, Include answers false for every name and Exclude answers true;
        /// e.g. Exclude with ["Notes"] reports "Name" as used and "Notes" as not.
        /// </summary>
        public bool IsPropertyUsed(string propertyName)
        {
            bool contains = Properties?.Contains(propertyName) ?? false;
            bool isInclude = (Operation == DefaultRequestSelectOperation.Include);

            return ((isInclude && contains) ||
                    (contains == false && isInclude == false));
        }
    }

    /// <summary>
    /// Envelope for one typed payload; Validate checks each part under its JSON name.
    /// </summary>
    public class RequestV3<T> : Validation.IRalrovoValidatable
    {
        [JsonProperty(PropertyName = "credentials")]
        public ServerCredentialsV3 CredentialsV3 { get; set; }

        public T Request { get; set; }

        public RequestResponseSegmentation Segmentation { get; set; }

        public RequestDataSpecification DataSpecification { get; set; }

        public RequestDiagnostics Diagnostics { get; set; }

        public RequestV3()
        {
            this.Request = default(T);
        }

        /// <summary>
        /// Only helper to simplify transport of request object to DataStore calls like EsgxxxxStore.Method(requestV3, ...)  It is simple request with added metadata.
        /// </summary>
        /// <param name="requestData"></param>
        public virtual void SetRequestData(T requestData)
        {
            Request = requestData;
        }

        public void Validate(RalrovoValidationContext ctx)
        {
            // Credentials are checked only when the options are a ValidationOptionsV3 with
            // ValidateCredentials set, and then they must not be null; the payload and the other
            // parts may be null.
            if ( (ctx.Options as Validation.ValidationOptionsV3)?.ValidateCredentials == true)
                ctx.ValidateObject<ServerCredentialsV3>("credentials", this.CredentialsV3, false);

            ctx.ValidateObject<T>("request", this.Request, true);

            ctx.ValidateObject<RequestDataSpecification>("dataSpecification", this.DataSpecification, true);

            ctx.ValidateObject<RequestResponseSegmentation>("segmentation", this.Segmentation, true);

            ctx.ValidateObject<RequestDiagnostics>("diagnostics", this.Diagnostics, true);
        }

        public void RegisterValidators(Validation.RalrovoValidationContext ctx)
        {
        }
    }

    public class ServerCredentialsV3 : IRalrovoValidatable
    {
        /// <summary>
        /// This can be used by PasswordCredentials or even by future split-user (credentials:user) types.
        /// this is also info credentials used, so login/username/ AND Token in or not response
        /// </summary>
        public String Name { get; set; }

        public String Password { get; set; }

        public String Token { get; set; }

        public String Domain { get; set; }

        /// <summary>
        /// This is ralrovo domain SpecificId used for isolated user accounts.
        /// </summary>
        [JsonIgnore]
        public Guid? UserId { get; set; }

        [JsonIgnore]
        public Guid? DomainId { get; set; }

        /// <summary>
        /// Joins Domain and Name with a backslash, or returns Name alone when Domain is blank,
        /// which is the form the two static splitters below read back.
        /// </summary>
        public string GetFullName()
        {
            if (!string.IsNullOrWhiteSpace(Domain))
                return $"{Domain}\\{Name}";
            else
                return Name;
        }

        public void RegisterValidators(RalrovoValidationContext ctx)
        {
        }

        /// <summary>
        /// On success the fields are overwritten with the canonical values, so for a token login
        /// Name, Domain and Password become null and only Token stays; an empty token, domain or
        /// login also becomes null. On failure the fields stay as they were and the helper's
        /// message is recorded at this context's path.
        /// </summary>
        public void Validate(RalrovoValidationContext ctx)
        {
            var credentialsValidateOptions = ctx.Options as ValidationOptionsV3;
    
            var inputCredentials = new CredentialsItems()
            {
                Token = this.Token,
                Domain = this.Domain,
                Login = this.Name,
                Password = this.Password
            };

            var canonizedCredentials = CredentialsHelper.CanonizeCredentials(inputCredentials, credentialsValidateOptions?.CredentialsOptions);

            if (canonizedCredentials.Ok)
            {
                this.Token      = canonizedCredentials.Credentials.Token;
                this.Domain     = canonizedCredentials.Credentials.Domain; 
                this.Name       = canonizedCredentials.Credentials.Login;  
                this.Password   = canonizedCredentials.Credentials.Password;
            }
            else
            {
                ctx.AddInvalidMessage(null, canonizedCredentials.ErrorMessage);
            }
        }

        public bool HasToken()
        {
            return ! String.IsNullOrEmpty(Token);
        }

        /// <summary>
        /// A token alone is enough; otherwise it takes a non-empty name plus any non-null password,
        /// including an empty one.
        /// </summary>
        public bool HasCredentials()
        {
            return (!String.IsNullOrEmpty(this.Token)) || ( (!String.IsNullOrEmpty(this.Name)) && this.Password != null);
        }


        public static string GetLoginFromFullName(string userFullName)
        {
            if (!String.IsNullOrEmpty(userFullName))
            {
                var items = userFullName.Split('\\');

                if (items.Length == 2)
                    return items[1];
            }

            return String.Empty;
        }

        public static string GetDomainNameFromFullName(string userFullName)
        {
            if (!String.IsNullOrEmpty(userFullName))
            {
                var items = userFullName.Split('\\');

                if (items.Length == 2)
                    return items[0];
            }

            return String.Empty;
        }

    }

    public class RequestDataSpecification
    {
        public class RequestLimits
        {
            public Int32 Count { get; set; }
        }

        public RequestLimits Limits { get; set; }

        public RequestFilters Filters { get; set; }

        public RequestSelect Select { get; set; }

        public RequestOrder Order { get; set; }

        public string DataVersion { get; set; }

        public string Language { get; set; }

        public RequestMode Mode { get; set; }

        public Boolean AdministrationMode { get; set; }
    }

    public class RequestDiagnostics
    {
        public string ClientType { get; set; }
        public string ClientId { get; set; }
    }

    /// <summary>
    /// Carries the RequestState from a previous segmented response back to the server to fetch the
    /// next part.
    /// </summary>
    public class RequestResponseSegmentation
    {
        public String RequestState { get; set; }

        [Obsolete("Use RequestState instead. HistoryState will be working some time due to compatibility for Contoso (probably only for API api/v3/get/history).")]
        public String HistoryState { get; set; }

        [Obsolete("Po odstraneni ze soucasneho CI vyhodime")]
        public String ServerState { get; set; }
    }

    public class BaseRequestDataV3
    {
    }

    /// <summary>
    /// Payloads that name several projects: implementers list their project ids and build a copy
    /// restricted to a given id list.
    /// </summary>
    public abstract class ProjectIdsIncludedRequest : BaseRequestDataV3
    {
        public abstract List<Guid> GetProjectIdsFromData();
        public abstract ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds) where T : BaseRequestDataV3, new();
    }

    public abstract class ProjectIdIncludedRequest : BaseRequestDataV3
    {
        public abstract Guid GetProjectId();
    }

    public class BaseRequestV3DataWithProjectId : ProjectIdIncludedRequest
    {
        /// <summary>
        /// Public field rather than property; GetProjectId returns it unchanged, which is
        /// Guid.Empty when it was never set.
        /// </summary>
        public Guid ProjectId;

        public override Guid GetProjectId()
        {
            return ProjectId;
        }
    }
}
