/*
 * Defines the JSON message shapes for logging in and out, impersonating another user, invalidating
 * tokens and looking up users or tokens, all marked with the Stj serialization attributes. Each
 * property is wrapped in NullableStruct. The login, logout and token-invalidation requests and the
 * invalidation response declare no properties, so they carry no fields of their own.
 */
using System;
using System.Collections.Generic;

using RALROVO.Service.Shared;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

using System.Text.Json;

namespace RALROVO.DS3.Shared
{
    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class GetTokensInfoRequest : IStjSerializable
    {
        /// <summary>
        /// Lookup input for token info: a list of token strings, wrapped as a whole rather than per
        /// item.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<List<string>> ForeignTokens { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class GetUserRequest : IStjSerializable
    {
        /// <summary>
        /// Guid of the user to fetch; the property shares its name with the System.Guid type it
        /// holds.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<Guid> Guid { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class GetUserDevicesRequest : IStjSerializable
    {
        /// <summary>
        /// Guid of the user whose devices are requested.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<Guid> UserGuid { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class GetUserByFullnameRequest : IStjSerializable
    {
        /// <summary>
        /// DomainName and Login are the two separate strings this lookup takes, not one combined
        /// name.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<string> DomainName { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<string> Login { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class ImpersonateRequest : IStjSerializable
    {
        /// <summary>
        /// Same two fields as LoginImpersonatedRequest.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<string> ImpersonatedUserDomain { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<string> ImpersonatedUserLogin { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class ImpersonateResponse : IStjSerializable
    {
        /// <summary>
        /// Token returned for the impersonation, next to the impersonated user's data.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<string> Token { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<AmUser> ImpersonatedUser { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class InvalidateUserTokensRequest : IStjSerializable
    {
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class InvalidateUserTokensResponse : IStjSerializable
    {
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class LoginImpersonatedRequest : IStjSerializable
    {
        [StjSerializableProperty]
        public virtual NullableStruct<string> ImpersonatedUserDomain { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<string> ImpersonatedUserLogin { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class LoginImpersonatedResponse : IStjSerializable
    {
        /// <summary>
        /// Unlike ImpersonateResponse, this response also returns LoggedUser, the user who logged
        /// in, beside the impersonated one.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<string> Token { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<AmUser> LoggedUser { get; set; }

        [StjSerializableProperty]
        public virtual NullableStruct<AmUser> ImpersonatedUser { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class LoginRequest : IStjSerializable
    {
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class LoginResponse : IStjSerializable
    {
        [StjSerializableProperty]
        public virtual NullableStruct<string> Token { get; set; }

        /// <summary>
        /// The wrapper holds a DateTime?, so the inner date can itself be null: two layers of
        /// absence, the wrapper's and the nullable date's.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<DateTime?> ChangePwdBefore { get; set; }

        /// <summary>
        /// User data for the account that logged in, returned together with its token.
        /// </summary>
        [StjSerializableProperty]
        public virtual NullableStruct<AmUser> LoggedUser { get; set; }
    }

    [StjSerializableObject( GenerateDefinitionClass = true )]
    public partial class LogoutRequest : IStjSerializable
    {
    }
}
