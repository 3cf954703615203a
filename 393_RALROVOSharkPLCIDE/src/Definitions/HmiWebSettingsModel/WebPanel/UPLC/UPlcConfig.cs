/*
 * Defines data contracts for the PLC's schema and variable list responses, using short member
 * names such as n, t and o. UPLCVariablesResponse keeps its connections in one array. Its
 * Connection property is a non-serialized shortcut to that array's first element.
 */
using RALROVO.Core.Persistence;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiWebSettingsModel.WebPanel.UPLC
{
    [DataContract]
    public class UPLCConnection
    {
        public UPLCConnection()
        {
        }

        [DataMember(Name = "n", Order = 0)]
        public string Name { get; set; }

        /// <summary>
        /// Because EmitDefaultValue is false, a null list is left out of the output entirely, while
        /// an empty list is still written.
        /// </summary>
        [DataMember(Name = "variables", Order = 10, EmitDefaultValue = false)]
        public List<UPLCVariable> Variables { get; set; }
    }

    [DataContract]
    public class UPLCSchema
    {
        [DataMember(Name = "i", Order = 0)]
        public Guid Id { get; set; }

        [DataMember(Name = "t", Order = 10)]
        public string Title { get; set; }
    }

    [DataContract]
    public class UPLCSchemasResponse
    {
        [DataMember(Name = "ver", Order = 0)]
        public string Version { get; set; }

        [DataMember(Name = "code", Order = 10)]
        public string Code { get; set; }

        /// <summary>
        /// A null array omits the s member, so a response with no schemas has only ver and code.
        /// </summary>
        [DataMember(Name = "s", Order = 20, EmitDefaultValue = false)]
        public UPLCSchema[] Schemas { get; set; }
    }

    [DataContract]
    public class UPLCVariable
    {
        [DataMember(Name = "n", Order = 0)]
        public string Name { get; set; }

        [DataMember(Name = "t", Order = 10)]
        public int Type { get; set; }

        [DataMember(Name = "o", Order = 20)]
        public uint Offset { get; set; }

        [DataMember(Name = "l", Order = 30)]
        public uint Length { get; set; }

        [DataMember(Name = "uId", Order = 40)]
        public uint CommId { get; set; }

        [DataMember(Name = "r", Order = 50)]
        public string Access { get; set; }
    }

    [DataContract]
    public class UPLCVariablesResponse
    {
        /// <summary>
        /// Holds the data behind both Connection and Connections, and the constructor gives it a
        /// single null slot.
        /// </summary>
        private UPLCConnection[] m_Connection;

        public UPLCVariablesResponse()
        {
            m_Connection = new UPLCConnection[1];
        }

        [DataMember(Name = "ver", Order = 0)]
        public string Version { get; set; }

        [DataMember(Name = "code", Order = 10, EmitDefaultValue = false)]
        public string Code { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so it is never serialized. It reads and writes index 0 of
        /// the shared array and throws if Connections has been set to null or to an empty array.
        /// </summary>
        public UPLCConnection Connection
        {
            get
            {
                return m_Connection[0];
            }
            set
            {
                m_Connection[0] = value;
            }
        }

        [DataMember(Name = "connections", Order = 20, EmitDefaultValue = false)]
        public UPLCConnection[] Connections
        {
            get
            {
                return m_Connection;
            }
            // Replacing the array changes what Connection returns to the first element of the new
            // array.
            set
            {
                m_Connection = value;
            }
        }
    }
}
