/*
 * Request carrying data for one project: the project id, the delete and force-start flags, the
 * credentials, one X data collection and an optional list of ProjectDataP entries. Each
 * ProjectDataP pairs a PIndex with its own DataPointsCollection.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Shared;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Types;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("5236800A-A221-4BE5-BE25-09DB70778C01")]
	public struct SetProjectDataRequest : IRalrovoSerializable

	{
		#region IRalrovoSerializable

		public string DefaultName
		{
			get { return "setProjectDataRequest"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// The project id defaults to Guid.Empty and each of the four flags defaults to false
			// when its attribute is absent.
			this.ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            this.DeleteDataX = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataX", false);
			this.DeleteDataXAlarms = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataXAlarms", false);
            this.DeleteDataP = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataP", false);
			this.ForceStart = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "forceStart", false);

			// Credentials come from the auth namespace, separate from the datapoints namespace
			// used for everything else.
			this.Credentials = reader.ReadObject<ServerCredentials>("http://dev.vendor.example/auth", "cred");
            
			// Read X data section
			this.ProjectData = reader.ReadObject<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data", (object[])null);

			// Read P data section 
			try
			{
				// Any exception while reading the P list, not only a missing element, leaves
				// ProjectDataPList null, so code using this request must accept null here.
				this.ProjectDataPList = reader.ReadListOfObjects<ProjectDataP>("http://dev.vendor.example/scada/datapoints", "dataPList");
			}
			catch
			{
				// The element may not be present, so this is not necessarily a problem.
				this.ProjectDataPList = null;
			}
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", this.ProjectId);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataX", this.DeleteDataX);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataXAlarms", this.DeleteDataXAlarms);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataP", this.DeleteDataP);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "forceStart", this.ForceStart);

            // Credentials and X data are always written; only the P list is optional.
            writer.WriteObject("http://dev.vendor.example/auth", "cred", this.Credentials);

			writer.WriteObject("http://dev.vendor.example/scada/datapoints", "data", this.ProjectData);

			// Write P data
			if (this.ProjectDataPList != null)
			{
				writer.WriteListOfObjects<ProjectDataP>("http://dev.vendor.example/scada/datapoints", "dataPList", this.ProjectDataPList);
			}
		}

		#endregion IRalrovoSerializable

		public Guid ProjectId;
		public ServerCredentials Credentials;
		public DataPointsCollection ProjectData;
		/// <summary>
		/// Null when the P list is absent or could not be read; WriteTo then omits it.
		/// </summary>
		public IList<ProjectDataP> ProjectDataPList;
		public bool DeleteDataX;
		public bool DeleteDataXAlarms;
        public bool DeleteDataP;
		public bool ForceStart;
	}

	/// <summary>
	/// One entry of the P data list: a PIndex attribute, 0 when absent, and a data collection under
	/// the data element.
	/// </summary>
	[SerializationGuid("0D4CB994-F232-4824-A148-F048DE6C9E93")]
	public struct ProjectDataP : IRalrovoSerializable
	{
		#region IRalrovoSerializable

		public string DefaultName
		{
			get { return "dataP"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			this.PIndex = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "pIndex", 0);
			this.ProjectData = reader.ReadObject<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data", (object[])null);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "pIndex", this.PIndex);
			writer.WriteObject("http://dev.vendor.example/scada/datapoints", "data", this.ProjectData);
		}

		#endregion IRalrovoSerializable

		public int PIndex;
		public DataPointsCollection ProjectData;
	}
}
