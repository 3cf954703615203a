/*
 * Carries one server's monitoring snapshot: its id and its list of monitored values. It is a data
 * contract used by the service and JSON output, and it also implements the project's own
 * serialization, which writes the id as the attribute sId and the values as a vals list of v
 * elements in ServerMonitoringFileXmlNamespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.Core.ServerMonitor.Shared
{
  [DataContract]
  [RALROVO.Core.Persistence.Serialization.SerializationGuid("1FEF0ED7-2377-402C-9E5D-8697E7D828C6")]
  public struct ServerInfo : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
  {

    public const string ServerMonitoringFileXmlNamespace =
      "http://dev.example/scada/srv-monitoring";

    #region IRalrovoSerializable Members

    public string DefaultName
    {
      // Short element name used by the project's serializer for this type.
      get { return "si"; }
    }

    public Guid TypeId
    {
      get
      {
        // Returns the guid taken from the SerializationGuid attribute on this type.
        return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(this.GetType());
      }
    }

    public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
    {
      this.ServerId = reader.ReadValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "sId", string.Empty);

      IList<MonitoredValue> tmpMonitoredValues = reader.ReadListOfObjects<MonitoredValue>(
        ServerMonitoringFileXmlNamespace, "vals", "v" /*memberObjectName*/);

      // An empty or absent list is read back as null rather than as an empty list, matching
      // WriteTo, which writes nothing for an empty list.
      if (tmpMonitoredValues != null && tmpMonitoredValues.Count > 0)
        this.MonitoredValues = new List<MonitoredValue>(tmpMonitoredValues);
      else
        this.MonitoredValues = null;
    }

    public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
    {
      writer.WriteValueAsAttribute<string>(ServerMonitoringFileXmlNamespace, "sId", this.ServerId);

      if (this.MonitoredValues != null && this.MonitoredValues.Count > 0)
        writer.WriteListOfObjects<MonitoredValue>(ServerMonitoringFileXmlNamespace, "vals", "v" /*memberObjectName*/,
          this.MonitoredValues);

    }

    #endregion



    #region Public interface

    /// <summary>
    /// Starts with an empty list so that callers such as ValuesStore.GetInfo can add to it; a
    /// default-constructed struct has a null list instead.
    /// </summary>
    public ServerInfo(string serverId)
    {
      this.ServerId = serverId;
      this.MonitoredValues = new List<MonitoredValue>();
    }

    [DataMember]
    public string ServerId;

    [DataMember]
    public List<MonitoredValue> MonitoredValues;


    #endregion
  }
}
