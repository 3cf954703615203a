/*
 * Request bodies that carry a project's data points to the server. SetProjectDataRequest pairs a
 * project id and ServerCredentials with a DataPointsCollection, an optional list of ProjectDataP
 * entries and several boolean options. ProjectDataP ties one DataPointsCollection to an integer
 * PIndex. Options and data use the datapoints namespace while the credentials use a separate auth
 * namespace, so reader and writer must agree on both.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("5236800A-A221-4BE5-BE25-09DB70778C01")]
    public struct SetProjectDataRequest : IRalrovoSerializable
    {
        public string DefaultName { get { return "setProjectDataRequest"; } }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public Guid ProjectId;
        public ServerCredentials Credentials;
        public DataPointsCollection ProjectData;
        /// <summary>
        /// Null when the input has no readable dataPList; WriteTo then omits it.
        /// </summary>
        public IList<ProjectDataP> ProjectDataPList;
        public bool DeleteDataX;
        public bool DeleteDataXAlarms;
        public bool DeleteDataP;
        public bool ForceStart;
        public bool StoreDataOnly;

        /// <summary>
        /// Absent flags read as false and an absent projId as Guid.Empty.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", Guid.Empty);
            DeleteDataX = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataX", false);
            DeleteDataXAlarms = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataXAlarms", false);
            DeleteDataP = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataP", false);
            ForceStart = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "forceStart", false);
            StoreDataOnly = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "storeDataOnly", false);
            Credentials = reader.ReadObject<ServerCredentials>("http://dev.vendor.example/auth", "cred");
            // Read with a null default when the data element is missing.
            ProjectData = reader.ReadObject<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data", null);
            // Any exception while reading the optional dataPList is caught and leaves
            // ProjectDataPList null. The request then still holds the id, flags, credentials and
            // data already read above.
            try
            {
                ProjectDataPList = reader.ReadListOfObjects<ProjectDataP>("http://dev.vendor.example/scada/datapoints", "dataPList");
            }
            catch
            {
                ProjectDataPList = null;
            }
        }

        /// <summary>
        /// Credentials and data are always written, but dataPList is written only when the list is
        /// non-null, which matches ReadFrom's null for a missing list.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://dev.vendor.example/scada/datapoints", "projId", ProjectId);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataX", DeleteDataX);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataXAlarms", DeleteDataXAlarms);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "deleteDataP", DeleteDataP);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "forceStart", ForceStart);
            writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "storeDataOnly", StoreDataOnly);
            writer.WriteObject("http://dev.vendor.example/auth", "cred", Credentials);
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "data", ProjectData);
            if(ProjectDataPList != null)
                writer.WriteListOfObjects<ProjectDataP>("http://dev.vendor.example/scada/datapoints", "dataPList", ProjectDataPList);
        }
    }

    [SerializationGuid("0D4CB994-F232-4824-A148-F048DE6C9E93")]
    public struct ProjectDataP : IRalrovoSerializable
    {
        public string DefaultName { get { return "dataP"; } }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public int PIndex;
        public DataPointsCollection ProjectData;

        public void ReadFrom(IReader reader)
        {
            // PIndex defaults to 0 and the data collection to null when absent.
            PIndex = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "pIndex", 0);
            ProjectData = reader.ReadObject<DataPointsCollection>("http://dev.vendor.example/scada/datapoints", "data", null);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int>("http://dev.vendor.example/scada/datapoints", "pIndex", PIndex);
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "data", ProjectData);
        }
    }
}
