using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// JSON member-name constants for member application permissions.
    /// </summary>
    public static class AmMemberAppPermissions_Def
    {
        /// <summary>Entity logical name.</summary>
        public const string Name = "AmMemberAppPermissions";

        /// <summary>Positional index for the member type.</summary>
        public const int MemberType_Index = 0;
        /// <summary>JSON property name for the member type.</summary>
        public const string MemberType_JsonName = "memberType";

        /// <summary>Positional index for the member guid.</summary>
        public const int MemberGuid_Index = 1;
        /// <summary>JSON property name for the member guid.</summary>
        public const string MemberGuid_JsonName = "memberGuid";

        /// <summary>Positional index for the member domain guid.</summary>
        public const int MemberDomainGuid_Index = 2;
        /// <summary>JSON property name for the member domain guid.</summary>
        public const string MemberDomainGuid_JsonName = "memberDomainGuid";

        /// <summary>Positional index for the application.</summary>
        public const int Application_Index = 3;
        /// <summary>JSON property name for the application.</summary>
        public const string Application_JsonName = "application";

        /// <summary>Positional index for the order.</summary>
        public const int Order_Index = 4;
        /// <summary>JSON property name for the order.</summary>
        public const string Order_JsonName = "order";

        /// <summary>Positional index for the conditions.</summary>
        public const int Conditions_Index = 5;
        /// <summary>JSON property name for the conditions.</summary>
        public const string Conditions_JsonName = "conditions";

        /// <summary>Positional index for the own permissions.</summary>
        public const int OwnPerms_Index = 6;
        /// <summary>JSON property name for the own permissions.</summary>
        public const string OwnPerms_JsonName = "ownPerms";

        /// <summary>Positional index for the effective permissions.</summary>
        public const int EffectivePerms_Index = 7;
        /// <summary>JSON property name for the effective permissions.</summary>
        public const string EffectivePerms_JsonName = "effectivePerms";

        /// <summary>Positional index for the member name.</summary>
        public const int MemberName_Index = 8;
        /// <summary>JSON property name for the member name.</summary>
        public const string MemberName_JsonName = "memberName";

        /// <summary>Positional index for the member domain name.</summary>
        public const int MemberDomainName_Index = 9;
        /// <summary>JSON property name for the member domain name.</summary>
        public const string MemberDomainName_JsonName = "memberDomainName";

        /// <summary>
        /// The set of valid JSON properties, and their positions in the corresponding
        /// Properties array, for this entity.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, int> Properties = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            {MemberType_JsonName, MemberType_Index},
            {MemberGuid_JsonName, MemberGuid_Index},
            {MemberDomainGuid_JsonName, MemberDomainGuid_Index},
            {Application_JsonName, Application_Index},
            {Order_JsonName, Order_Index},
            {Conditions_JsonName, Conditions_Index},
            {OwnPerms_JsonName, OwnPerms_Index},
            {EffectivePerms_JsonName, EffectivePerms_Index},
            {MemberName_JsonName, MemberName_Index},
            {MemberDomainName_JsonName, MemberDomainName_Index},
        });
    }
}
