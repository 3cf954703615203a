/*
 * Describes a user: the inherited id, name and description plus password, two phone numbers, two
 * e-mail addresses and Skype and Twitter handles. Equals and GetHashCode use only Id, while
 * PartialComparer treats two users as the same when any one identifying detail matches, which is
 * how Extensions.MatchingOrDefault finds a user from incomplete information. ReadFrom and WriteTo
 * persist every field except Password as attributes of a user element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
    /// <summary>
    /// All relevant information on a user
    /// </summary>
    [DataContract]
    [SerializationGuid("DB28F058-2841-4051-87E2-D83656CC0935")]
    public class UserInfo : AuthenticationEntityInfo, IRalrovoSerializable
    {
        /// <summary>
        /// Identity is the Id alone: records with equal Ids but different names are equal, and all
        /// records left at Guid.Empty equal one another.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is UserInfo && ((UserInfo)obj).Id == Id;
        }
        /// <summary>
        /// Consistent with Equals; since Id is settable, changing it while the instance is a
        /// dictionary key or set member hides it from lookups.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }


        private string m_Password;
        [DataMember]
        public string Password { get { return m_Password; } set { m_Password = value; } }

        private string m_TelephoneNumber1;
        [DataMember]
        public string TelephoneNumber1 { get { return m_TelephoneNumber1; } set { m_TelephoneNumber1 = value; } }

        private string m_TelephoneNumber2;
        [DataMember]
        public string TelephoneNumber2 { get { return m_TelephoneNumber2; } set { m_TelephoneNumber2 = value; } }

        private string m_Email1;
        [DataMember]
        public string Email1 { get { return m_Email1; } set { m_Email1 = value; } }

        private string m_Email2;
        [DataMember]
        public string Email2 { get { return m_Email2; } set { m_Email2 = value; } }
        
        private string m_Skype;
        [DataMember]
        public string Skype { get { return m_Skype; } set { m_Skype = value; } }
        
        private string m_Twitter;
        [DataMember]
        public string Twitter { get { return m_Twitter; } set { m_Twitter = value; } }

        /// <summary>Default constructor required for serialization</summary>
        public UserInfo() : base(Guid.Empty, string.Empty, string.Empty)
        {
            // Optional strings start empty rather than null, so unset fields serialize as empty
            // attributes.
            m_Password = string.Empty;
            m_TelephoneNumber1 = string.Empty;
            m_TelephoneNumber2 = string.Empty;
            m_Email1 = string.Empty;
            m_Email2 = string.Empty;
            m_Skype = string.Empty;
            m_Twitter = string.Empty;
        }
        
        public UserInfo(Guid id, string name, string description)
            : base(id, name, description)
        {
            m_Password = string.Empty;
            m_TelephoneNumber1 = string.Empty;
            m_TelephoneNumber2 = string.Empty;
            m_Email1 = string.Empty;
            m_Email2 = string.Empty;
            m_Skype = string.Empty;
            m_Twitter = string.Empty;
        }
        public UserInfo(Guid id, string name, string telephoneNumber1, string telephoneNumber2, string email1, string email2, string skype, string twitter, string description)
            : base(id, name, description)
        {
            m_TelephoneNumber1 = telephoneNumber1;
            m_TelephoneNumber2 = telephoneNumber2;
            m_Email1 = email1;
            m_Email2 = email2;
            m_Skype = skype;
            m_Twitter = twitter;
        }
        /// <summary>
        /// Arguments are stored as given, nulls included.
        /// </summary>
        public UserInfo(Guid id, string name, string password, string telephoneNumber1, string telephoneNumber2, string email1, string email2, string skype, string twitter, string description)
            : base(id, name, description)
        {
            m_Password = password;
            m_TelephoneNumber1 = telephoneNumber1;
            m_TelephoneNumber2 = telephoneNumber2;
            m_Email1 = email1;
            m_Email2 = email2;
            m_Skype = skype;
            m_Twitter = twitter;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        /// Same namespace string as GroupInfo.XML_NAMESPACE.
        /// </summary>
        public const string XML_NAMESPACE = "http://dev.example/DomainServer";
        public const string XML_NODE_user = "user";
        public const string XML_ATTRIBUTE_userId = "userId";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_phone1 = "phone1";
        public const string XML_ATTRIBUTE_phone2 = "phone2";
        public const string XML_ATTRIBUTE_email1 = "email1";
        public const string XML_ATTRIBUTE_email2 = "email2";
        public const string XML_ATTRIBUTE_skype = "skype";
        public const string XML_ATTRIBUTE_twitter = "twitter";
        public const string XML_ATTRIBUTE_description = "description";
        
        public string DefaultName { get { return XML_NODE_user; } }

        /// <summary>
        /// Missing attributes reset Id to Guid.Empty and the other strings to empty, apart from
        /// Name, so reading into a reused instance clears stale details. Password is not read, so
        /// it keeps whatever value the instance already had.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Id = reader.ReadValueAsAttribute<Guid>(XML_NAMESPACE, XML_ATTRIBUTE_userId, Guid.Empty);
            Name = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, Name); // do not return to default if not specified
            TelephoneNumber1 = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_phone1, string.Empty);
            TelephoneNumber2 = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_phone2, string.Empty);
            Email1 = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_email1, string.Empty);
            Email2 = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_email2, string.Empty);
            Skype = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_skype, string.Empty);
            Twitter = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_twitter, string.Empty);
            Description = reader.ReadValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_description, string.Empty);
        }

        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        /// <summary>
        /// Writes the same attributes ReadFrom reads; Password is left out of the element.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>(XML_NAMESPACE, XML_ATTRIBUTE_userId, Id);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_phone1, TelephoneNumber1);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_phone2, TelephoneNumber2);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_email1, Email1);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_email2, Email2);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_skype, Skype);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_twitter, Twitter);
            writer.WriteValueAsAttribute<string>(XML_NAMESPACE, XML_ATTRIBUTE_description, Description);
        }

        #endregion

        #region Partial comparison

        /// <summary>Considers two users equal when any of their specified identifying details match</summary>
        public static readonly IEqualityComparer<UserInfo> PartialComparer = new PartialEqualityComparer();

        private class PartialEqualityComparer : IEqualityComparer<UserInfo>
        {
            /// <summary>
            /// True when both references are the same (both null included), or when both are
            /// non-null and any one clause holds: equal Ids, an equal specified name, Skype or
            /// Twitter handle, an equal specified e-mail in either slot, or a specified phone
            /// number of x found inside either of y's. Example: x.TelephoneNumber1 "1234" and
            /// y.TelephoneNumber2 "55 1234" match through the third phone clause.
            /// </summary>
            public bool Equals(UserInfo x, UserInfo y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x != null && y != null)
                {
                    // Equal Ids alone suffice, so a partial record left at Guid.Empty matches any
                    // user whose Id is also Guid.Empty. Phone clauses test only whether y's number
                    // contains x's, so swapping the arguments can change the result: "1234"
                    // against "55 1234" is true, the reverse false.
                    if (x.Id == y.Id
                        || StringSpecifiedAndEquals(x.Name, y.Name)
                        || StringSpecifiedAndEquals(x.Email1, y.Email1)
                        || StringSpecifiedAndEquals(x.Email2, y.Email2)
                        || StringSpecifiedAndEquals(x.Email1, y.Email2)
                        || StringSpecifiedAndEquals(x.Email2, y.Email1)
                        || StringSpecifiedAndEquals(x.Skype, y.Skype)
                        || StringSpecifiedAndEquals(x.Twitter, y.Twitter)
                        || StringSpecifiedAndIsMutualSubstring(x.TelephoneNumber1, y.TelephoneNumber1)
                        || StringSpecifiedAndIsMutualSubstring(x.TelephoneNumber2, y.TelephoneNumber2)
                        || StringSpecifiedAndIsMutualSubstring(x.TelephoneNumber1, y.TelephoneNumber2)
                        || StringSpecifiedAndIsMutualSubstring(x.TelephoneNumber2, y.TelephoneNumber1))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Equality needs only one field to match, so no field can feed the hash; every user
            /// hashes alike, so records that compare equal always share a bucket.
            /// </summary>
            public int GetHashCode(UserInfo obj)
            {
                // With every user in one bucket, a HashSet or Dictionary using this comparer
                // checks each lookup against every stored user.
                return 0;
            }

            /// <summary>
            /// A null or empty first argument never matches; otherwise true when the second
            /// contains the first as an ordinal substring, e.g. "1234" inside "551234".
            /// </summary>
            internal static bool StringSpecifiedAndIsMutualSubstring(string fromPartialInformation, string realUser)
            {
                return fromPartialInformation != null && fromPartialInformation != string.Empty && realUser != null && realUser.Contains(fromPartialInformation);
            }

            /// <summary>
            /// A null or empty first argument counts as unspecified and never matches, even when
            /// the second is equally empty; otherwise an exact, case-sensitive comparison.
            /// </summary>
            internal static bool StringSpecifiedAndEquals(string fromPartialInformation, string realUser)
            {
                return fromPartialInformation != null && fromPartialInformation != string.Empty && fromPartialInformation == realUser;
            }
        }

        #endregion
    }
}
