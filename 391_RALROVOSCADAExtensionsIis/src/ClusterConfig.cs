/*
 * Describes a cluster as a list of SCADA servers read from and written to XML through the
 * IRalrovoSerializable reader and writer interfaces. Load opens a file and reads its clusterConfig
 * root element. That drives ClusterConfig.ReadFrom, which reads each server element of the
 * scadaServers list through ScadaServer.ReadFrom.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using System;
using System.IO;
using System.Linq;

namespace RALROVO.SCADA.Extensions.Iis
{
	[SerializationGuid("23F6ECB0-0473-40E7-BBD7-5122A9466C25")]
	public struct ScadaServer : IRalrovoSerializable
	{
		public string Id;
		public string AccessUriBase; // relative to document root of cluster website

		#region IRalrovoSerializable Members

		public string DefaultName { get { return "server"; } }
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
		public void ReadFrom(IReader reader)
		{
			// Missing id or accessUriBase attributes become empty strings rather than null.
			this.Id = reader.ReadValueAsAttribute<string>(ClusterConfig.ClusterConfigXmlNamespace, "id", String.Empty);
			this.AccessUriBase = reader.ReadValueAsAttribute<string>(ClusterConfig.ClusterConfigXmlNamespace, "accessUriBase", String.Empty);
		}
		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<string>(ClusterConfig.ClusterConfigXmlNamespace, "id", this.Id);
			writer.WriteValueAsAttribute<string>(ClusterConfig.ClusterConfigXmlNamespace, "accessUriBase", this.AccessUriBase);
		}
		#endregion
	}

	[SerializationGuid("68CDEBE8-4606-41F6-BA3D-BDB9053E7167")]
	public struct ClusterConfig : IRalrovoSerializable
	{
		/// <summary>
		/// Shared by both types for every element and attribute they read or write.
		/// </summary>
		public const string ClusterConfigXmlNamespace = "http://cluster.example/scada/cluster-config";
		public ScadaServer[] Servers;

		public ClusterConfig(ScadaServer[] servers)
		{
			this.Servers = servers;
		}

		internal static ClusterConfig Load(string filePath)
		{
			using (Stream stream = File.OpenRead(filePath))
			{
				RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(stream, null);
				// The stream is disposed when reading ends, including when ReadFrom throws.
				return serializer.ReadRoot<ClusterConfig>(ClusterConfigXmlNamespace, "clusterConfig");
			}
		}

		#region IRalrovoSerializable Members
		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }
		public string DefaultName { get { return "clusterConfig"; } }
		public void ReadFrom(IReader reader)
		{
			var servers = reader.ReadListOfObjects<ScadaServer>(ClusterConfigXmlNamespace, "scadaServers", "server");

			// A missing list or a list with no servers is rejected, so a successfully loaded
			// ClusterConfig always has at least one server.
			if (servers != null && servers.Count > 0)
			{
				this.Servers = servers.ToArray();
			}
			else
			{
				throw new ArgumentException("Bad cluster configuration.");
			}
		}

		public void WriteTo(IWriter writer)
		{
			// With null or no servers nothing is written, and reading such output back would hit
			// the rejection in ReadFrom.
			if (this.Servers != null && this.Servers.Length > 0)
			{
				writer.WriteListOfObjects<ScadaServer>(ClusterConfigXmlNamespace, "scadaServers", "server", this.Servers);
			}
		}
		#endregion
	}
}
