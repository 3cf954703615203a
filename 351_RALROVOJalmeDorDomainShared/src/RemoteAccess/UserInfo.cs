/*
 * Describes one user account with a password and contact fields. It travels both as a data
 * contract and as XML attributes through the IRalrovoSerializable reader and writer. Equality and
 * hashing use only Id, so two records with the same Id are equal whatever their other fields hold.
 * PartialComparer supplies a looser test, used by the Matching extensions, that treats two users
 * as one when any single identifying field links them.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract]
  [SerializationGuid ("DB28F058-2841-4051-87E2-D83656CC0935")]
  public class UserInfo 
    : AuthenticationEntityInfo
    , IRalrovoSerializable
  {
    /// <summary>
    /// ReadFrom and WriteTo both use this namespace, so changing it changes where every attribute
    /// is looked up.
    /// </summary>
    public const string XML_NAMESPACE = "http://dev.jalmedor.example/DomainServer";

    #region constants
    /// <summary>
    /// ReadFrom and WriteTo pair on these names, so a value written under one name is read back
    /// only under that same name.
    /// </summary>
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
    #endregion constants

    #region private members
    /// <summary>
    /// Serialized as a data member, but not part of the XML form written by WriteTo.
    /// </summary>
    private string m_Password;

    private string m_TelephoneNumber1;
    private string m_TelephoneNumber2;
    private string m_Email1;
    private string m_Email2;
    private string m_Skype;
    private string m_Twitter;
    #endregion

    #region public properties
    [DataMember]
    public string Password
    {
      get { return m_Password; }
      set { m_Password = value; }
    }

    [DataMember]
    public string TelephoneNumber1
    {
      get { return m_TelephoneNumber1; }
      set { m_TelephoneNumber1 = value; }
    }

    [DataMember]
    public string TelephoneNumber2
    {
      get { return m_TelephoneNumber2; }
      set { m_TelephoneNumber2 = value; }
    }

    [DataMember]
    public string Email1
    {
      get { return m_Email1; }
      set { m_Email1 = value; }
    }

    [DataMember]
    public string Skype
    {
      get { return m_Skype; }
      set { m_Skype = value; }
    }

    [DataMember]
    public string Twitter
    {
      get { return m_Twitter; }
      set { m_Twitter = value; }
    }

    [DataMember]
    public string Email2
    {
      get { return m_Email2; }
      set { m_Email2 = value; }
    }
    #endregion

    /// <summary>
    /// Only Id decides equality, in step with GetHashCode. A user whose Id is Guid.Empty equals
    /// every other user whose Id is also empty.
    /// </summary>
    public override bool Equals (object obj)
    {
      return obj is UserInfo && ((UserInfo)obj).Id == Id;
    }

    public override int GetHashCode ()
    {
      return Id.GetHashCode ();
    }

    /// <summary>
    /// Every string starts as empty rather than null, so the comparer and WriteTo see empty
    /// strings.
    /// </summary>
    public UserInfo() : base(Guid.Empty, string.Empty, string.Empty)
    {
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

    /// <summary>
    /// Password is not assigned here, so it stays null.
    /// </summary>
    public UserInfo(Guid id, string name, string telephoneNumber1,
                    string telephoneNumber2, string email1, string email2,
                    string skype, string twitter, string description)
      : base(id, name, description)
    {
      m_TelephoneNumber1 = telephoneNumber1;
      m_TelephoneNumber2 = telephoneNumber2;
      m_Email1 = email1;
      m_Email2 = email2;
      m_Skype = skype;
      m_Twitter = twitter;
    }

    public UserInfo (Guid id, string name, string password,
                     string telephoneNumber1, string telephoneNumber2, 
                     string email1, string email2, string skype, 
                     string twitter, string description)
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

    public string DefaultName
    {
      get { return XML_NODE_user; }
    }

    /// <summary>
    /// A missing attribute gives Guid.Empty for the Id and an empty string for each other field,
    /// except Name, which keeps its current value. Password is not read, so it keeps whatever the
    /// constructor set.
    /// </summary>
    public void ReadFrom (IReader reader)
    {
      Id = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_userId, Guid.Empty);
      Name = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
      TelephoneNumber1 = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_phone1, "");
      TelephoneNumber2 = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_phone2, "");
      Email1 = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_email1, "");
      Email2 = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_email2, "");
      Skype = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_skype, "");
      Twitter = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_twitter, "");
      Description = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_description, "");
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
    }

    /// <summary>
    /// Writes the attributes ReadFrom reads, in the same namespace, leaving Password out.
    /// </summary>
    public void WriteTo (IWriter writer)
    {
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_userId, Id);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_name, Name);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_phone1, TelephoneNumber1);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_phone2, TelephoneNumber2);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_email1, Email1);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_email2, Email2);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_skype, Skype);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_twitter, Twitter);
      writer.WriteValueAsAttribute (XML_NAMESPACE, XML_ATTRIBUTE_description, Description);
    }
    #endregion
    /// <summary>
    /// Treats two users as the same when they are the same reference, or when both are non-null and
    /// any one field links them. A link is an equal Id; an equal non-empty name, email, Skype or
    /// Twitter value; or a phone number of the first contained in a phone number of the second.
    /// Email and phone checks also cross slots, so Email1 of one can match Email2 of the other.
    /// </summary>
    private class PartialEqualityComparer : IEqualityComparer<UserInfo>
    {
      public bool Equals (UserInfo x, UserInfo y)
      {
        // Two nulls count as equal; one null against a non-null user falls through to false.
        if (ReferenceEquals (x, y))
          return true;

        if (x != null && y != null)
        {
          // Example: x has TelephoneNumber1 555-0100 and y has TelephoneNumber2 +1 555-0100. The
          // third phone check finds the first inside the second and returns true, even if every
          // other field differs. Ids are compared without an emptiness check, so two records both
          // at Guid.Empty match.
          if (x.Id == y.Id
            || StringSpecifiedAndEquals (x.Name, y.Name)
            || StringSpecifiedAndEquals (x.Email1, y.Email1)
            || StringSpecifiedAndEquals (x.Email2, y.Email2)
            || StringSpecifiedAndEquals (x.Email1, y.Email2)
            || StringSpecifiedAndEquals (x.Email2, y.Email1)
            || StringSpecifiedAndEquals (x.Skype, y.Skype)
            || StringSpecifiedAndEquals (x.Twitter, y.Twitter)
            || StringSpecifiedAndIsMutualSubstring (x.TelephoneNumber1, y.TelephoneNumber1)
            || StringSpecifiedAndIsMutualSubstring (x.TelephoneNumber2, y.TelephoneNumber2)
            || StringSpecifiedAndIsMutualSubstring (x.TelephoneNumber1, y.TelephoneNumber2)
            || StringSpecifiedAndIsMutualSubstring (x.TelephoneNumber2, y.TelephoneNumber1))
            return true;
        }

        return false;
      }
      /// <summary>
      /// True only when the first argument is non-empty and occurs inside the second, using an
      /// ordinal Contains. The test runs one way: 0100 against 555-0100 is true, but the reverse is
      /// false.
      /// </summary>
      internal static bool StringSpecifiedAndIsMutualSubstring (string fromPartialInformation,
                                                                string realUser)
      {
        return fromPartialInformation != null
               && fromPartialInformation != string.Empty
               && realUser != null
               && realUser.Contains (fromPartialInformation);
      }

      /// <summary>
      /// True only when the first argument is non-empty and equal to the second, compared ordinally
      /// and case-sensitively, so empty or null fields never link two users.
      /// </summary>
      internal static bool StringSpecifiedAndEquals (string fromPartialInformation,
                                                     string realUser)
      {
        return fromPartialInformation != null
               && fromPartialInformation != string.Empty
               && fromPartialInformation == realUser;
      }

      /// <summary>
      /// Equality needs only one field to match, so no field can feed the hash; every user
      /// hashes alike, so records that compare equal always share a bucket.
      /// </summary>
      public int GetHashCode (UserInfo obj)
      {
        return 0;
      }
    }
    /// <summary>
    /// A single shared instance; the comparer keeps no state between calls.
    /// </summary>
    public static readonly IEqualityComparer<UserInfo> PartialComparer = new PartialEqualityComparer ();
  }
}
