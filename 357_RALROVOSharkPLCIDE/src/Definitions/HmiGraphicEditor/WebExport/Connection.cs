/*
 * Describes one PLC connection in the exported HMI web configuration. It holds the connection's
 * endpoint, its login and the variables the web HMI may read or write. HmiWebConfig creates one
 * instance per distinct connection name and adds variables to its list as it processes pages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.ApplicationModel.Infrastructure.Document;
using System.Security.Cryptography;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.WebExport
{
	[DataContract]
	public class Connection
	{
		/// <summary>
		/// Holds the hash and never the assigned text. It stays null until a non-null value is
		/// assigned.
		/// </summary>
		private string m_Password = null;

		public Connection()
		{
			Variables = new List<Variable>();
		}

		/// <summary>
		/// unique name - id
		/// </summary>
		[DataMember(Name = "name", Order = 0, EmitDefaultValue = false)]
		public string Name { get; set; }

		/// <summary>
		/// Ip address or hostname
		/// </summary>
		[DataMember(Name = "host", Order = 10, EmitDefaultValue = false)]
		public string Host { get; set; }

		/// <summary>
		/// port
		/// </summary>
		[DataMember(Name = "port", Order = 20, EmitDefaultValue = false)]
		public int Port { get; set; }

		[DataMember(Name = "proxyId", Order = 23, EmitDefaultValue = false)]
		public string ProxyId { get; set; }

        [DataMember(Name = "sscpAddress", Order = 25, EmitDefaultValue = false)]
        public byte SscpAddress { get; set; }

		/// <summary>
		/// username
		/// </summary>
		[DataMember(Name = "user", Order = 30, EmitDefaultValue = false)]
		public string User { get; set; }

		/// <summary>
		/// md5 hash of the password text
		/// </summary>
		[DataMember(Name = "password", Order = 40, EmitDefaultValue = false)]
		public string Password
		{
			get { return m_Password; }
			set
			{
				if (value == null)
				{
					m_Password = null;
					return;
				}
				// Every non-null assignment is hashed, including one that is already a hash. The
				// UTF-8 bytes are hashed, and BitConverter gives dash-separated uppercase hex
				// pairs, so removing the dashes leaves 32 hex characters.
				using (MD5 md5 = MD5.Create())
				{
					m_Password = BitConverter
							.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(value)))
							.Replace("-", string.Empty);
				}
			}
		}

		/// <summary>
		/// array of variables
		/// </summary>
		[DataMember(Name = "variables", Order = 50, EmitDefaultValue = false)]
		public List<Variable> Variables { get; set; }
	}
}
