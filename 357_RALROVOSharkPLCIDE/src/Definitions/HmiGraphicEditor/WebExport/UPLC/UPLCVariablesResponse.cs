/*
 * Variables response that holds exactly one connection. The constructor creates a one-slot array,
 * and Connection reads and writes slot 0 of it.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport.UPLC
{
	[DataContract]
	public class UPLCVariablesResponse
	{

		public UPLCVariablesResponse()
		{
			// ensure single connection
			this.m_Connection = new UPLCConnection[1];
		}

		[DataMember(Name = "ver", Order = 0)]
		public string Version { get; set; }

		[DataMember(Name = "code", Order = 10, EmitDefaultValue = false)]
		public string Code { get; set; }

		private UPLCConnection[] m_Connection;

		[DataMember(Name = "connections", Order = 20, EmitDefaultValue = false)]
		public UPLCConnection[] Connections
		{
			get { return m_Connection; }
			set { m_Connection = value; }
		}

		/// <summary>
		/// Assigning null or an empty array to Connections makes this property throw, because it
		/// always indexes element 0.
		/// </summary>
		public UPLCConnection Connection
		{
			get { return m_Connection[0]; }
			set { m_Connection[0] = value; }
		}
	}
}
