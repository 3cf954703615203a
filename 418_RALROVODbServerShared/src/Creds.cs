/*
 * A serializable name-and-password pair under short member names, convertible via CreateLegacy
 * into a Credentials object.
 */
using System.Runtime.Serialization;

namespace RALROVO.Db.Server.Shared
{
    [DataContract]
    public struct Creds
    {
        [DataMember(Name = "n")] public string Name;
        [DataMember(Name = "p")] public string Password;

        public Credentials CreateLegacy() => new Credentials(Name, Password);
    }
}
