/*
 * Defines the data contracts for the HMI web panel configuration, with HmiWebConfig as the root,
 * which holds credentials, schemas, connections and features. Connections carry variables and
 * alarm points. Constructors create empty lists so callers can add items right away, and
 * EmitDefaultValue false drops null, zero and false members from the output. The Connection
 * password is stored only as an MD5 hex digest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel
{
    /// <summary>
    /// Describes an alarm point by name, communication id, and offset and length, plus a
    /// description, and every member is always emitted.
    /// </summary>
    [DataContract]
    public class AlarmPointVariable
    {
        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; }

        [DataMember(Name = "commId", Order = 10)]
        public uint CommId { get; set; }

        [DataMember(Name = "offset", Order = 20)]
        public uint Offset { get; set; }

        [DataMember(Name = "length", Order = 30)]
        public uint Length { get; set; }

        [DataMember(Name = "desc", Order = 40)]
        public string Description { get; set; }
    }

    [DataContract]
    public class Connection
    {
        /// <summary>
        /// Holds the hex digest computed by the Password setter, never the plain text.
        /// </summary>
        private string m_Password;

        public Connection()
        {
            this.Variables = new List<Variable>();
        }

        [DataMember(Name = "name", Order = 0, EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "host", Order = 10, EmitDefaultValue = false)]
        public string Host { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a port of 0, ssl false and sscpAddress 0 are all left out
        /// of the output.
        /// </summary>
        [DataMember(Name = "port", Order = 20, EmitDefaultValue = false)]
        public int Port { get; set; }

        [DataMember(Name = "ssl", Order = 22, EmitDefaultValue = false)]
        public bool Ssl { get; set; }

        [DataMember(Name = "proxyId", Order = 23, EmitDefaultValue = false)]
        public string ProxyId { get; set; }

        /// <summary>
        /// The single byte limits this address to the range 0 to 255.
        /// </summary>
        [DataMember(Name = "sscpAddress", Order = 25, EmitDefaultValue = false)]
        public byte SscpAddress { get; set; }

        [DataMember(Name = "user", Order = 30, EmitDefaultValue = false)]
        public string User { get; set; }

        /// <summary>
        /// The getter returns the digest, so assigning the getter's value back hashes it a second
        /// time and stores a different value.
        /// </summary>
        [DataMember(Name = "password", Order = 40, EmitDefaultValue = false)]
        public string Password
        {
            get
            {
                return m_Password;
            }
            set
            {
                // Null clears the stored digest, and it is then omitted from the output.
                if (value == null)
                {
                    m_Password = null;
                    return;
                }

                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
                    byte[] hash = md5.ComputeHash(bytes);
                    // Hashes the UTF-8 bytes with MD5 and renders the 16-byte result as hex
                    // without dashes; for example, 9F-86-... becomes 9F86..., which is 32
                    // uppercase characters.
                    m_Password = BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }
        }

        [DataMember(Name = "timeZone", Order = 45, EmitDefaultValue = false)]
        public string TimeZone { get; set; }

        [DataMember(Name = "variables", Order = 50, EmitDefaultValue = false)]
        public List<Variable> Variables { get; set; }

        [DataMember(Name = "alarmPoints", Order = 60, EmitDefaultValue = false)]
        public List<AlarmPointVariable> AlarmPoints { get; set; }
    }

    [DataContract]
    public class Credentials
    {
        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; }

        /// <summary>
        /// Stores whatever the caller assigns, with no hashing in this class.
        /// </summary>
        [DataMember(Name = "pass", Order = 1)]
        public string Pass { get; set; }

        /// <summary>
        /// A false Admin is left out, so only administrator entries carry this member.
        /// </summary>
        [DataMember(Name = "admin", Order = 3, EmitDefaultValue = false)]
        public bool Admin { get; set; }
    }

    [DataContract]
    public class Feature
    {
        public Feature()
        {
            // An empty Access list is still emitted, because EmitDefaultValue only skips a null
            // value.
            this.Access = new List<string>();
        }

        [DataMember(Name = "key", Order = 0)]
        public string Key { get; set; }

        [DataMember(Name = "access", Order = 10, EmitDefaultValue = false)]
        public List<string> Access { get; set; }
    }

    [DataContract]
    public class HmiWebConfig
    {
        /// <summary>
        /// All four lists start empty rather than null, so a new config writes each of them as an
        /// empty array unless a caller sets one to null.
        /// </summary>
        public HmiWebConfig()
        {
            this.Credentials = new List<Credentials>();
            this.Schemas = new List<Schema>();
            this.Connections = new List<Connection>();
            this.Features = new List<Feature>();
        }

        [DataMember(Name = "version", Order = 0)]
        public string Version { get; set; }

        /// <summary>
        /// Is always written, even when null, because EmitDefaultValue keeps its default of true.
        /// </summary>
        [DataMember(Name = "passHashType", Order = 1)]
        public string PassHashType { get; set; }

        [DataMember(Name = "credentials", Order = 2, EmitDefaultValue = false)]
        public List<Credentials> Credentials { get; set; }

        [DataMember(Name = "schemas", Order = 3, EmitDefaultValue = false)]
        public List<Schema> Schemas { get; set; }

        [DataMember(Name = "connections", Order = 4, EmitDefaultValue = false)]
        public List<Connection> Connections { get; set; }

        [DataMember(Name = "features", Order = 5, EmitDefaultValue = false)]
        public List<Feature> Features { get; set; }
    }

    [DataContract]
    public class Schema
    {
        public Schema()
        {
            // Both access lists start empty so callers can add role names without checking for
            // null first.
            this.Access = new List<string>();
            this.WriteAccess = new List<string>();
        }

        [DataMember(Name = "id", Order = 0)]
        public Guid Id { get; set; }

        [DataMember(Name = "title", Order = 1)]
        public string Title { get; set; }

        [DataMember(Name = "access", Order = 2, EmitDefaultValue = false)]
        public List<string> Access { get; set; }

        [DataMember(Name = "writeAccess", Order = 3, EmitDefaultValue = false)]
        public List<string> WriteAccess { get; set; }

        [DataMember(Name = "type", Order = 4, EmitDefaultValue = false)]
        public string Type { get; set; }
    }

    [DataContract]
    public class Variable
    {
        /// <summary>
        /// Both access lists start empty, and they are emitted as empty arrays unless set to null.
        /// </summary>
        public Variable()
        {
            this.ReadAccess = new List<string>();
            this.WriteAccess = new List<string>();
        }

        [DataMember(Name = "name", Order = 0)]
        public string Name { get; set; }

        [DataMember(Name = "commId", Order = 10)]
        public uint CommId { get; set; }

        [DataMember(Name = "offset", Order = 20)]
        public uint Offset { get; set; }

        [DataMember(Name = "length", Order = 30)]
        public uint Length { get; set; }

        [DataMember(Name = "type", Order = 40)]
        public int Type { get; set; }

        /// <summary>
        /// A null TimeZoneSource is omitted.
        /// </summary>
        [DataMember(Name = "timeZoneSource", Order = 45, IsRequired = false, EmitDefaultValue = false)]
        public string TimeZoneSource { get; set; }

        [DataMember(Name = "readAccess", Order = 50, EmitDefaultValue = false)]
        public List<string> ReadAccess { get; set; }

        [DataMember(Name = "writeAccess", Order = 60, EmitDefaultValue = false)]
        public List<string> WriteAccess { get; set; }

        /// <summary>
        /// A HistoryId of 0 is left out of the output.
        /// </summary>
        [DataMember(Name = "historyId", IsRequired = false, Order = 70, EmitDefaultValue = false)]
        public uint HistoryId { get; set; }
    }
}
