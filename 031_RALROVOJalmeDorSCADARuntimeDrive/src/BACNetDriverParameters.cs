/*
 * Holds the driver-wide BACnet settings: COV resubscription interval, pause between requests,
 * fault acknowledgement and cancel-priority options, a variable count, and the list of known
 * devices. Persistence goes through LegacyXmlSerialization. ReadFrom and WriteTo wrap LoadFromXML
 * and SaveToXML, which pass a fresh BACNetDriverImplementation and this object to the shared
 * loader and saver. The only logic of its own is looking up a device by name.
 */
using System;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet
{
  public class BACNetDriverParameters : IDriverParameters
  {
      public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new BACNetDriverImplementation(), this, reader);
      public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new BACNetDriverImplementation(), this, writer);
      public string DefaultName => "bACNetDriverParameters";
      /// <summary>
      /// The persistence reader is routed into the XML loader, so both entry points read and write
      /// one format.
      /// </summary>
      public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
      public System.Guid TypeId => GetType().GUID;
      public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
      /// <summary>
      /// These defaults apply when nothing is loaded: resubscribe every 10 minutes, no pause
      /// between requests, and 10 variables.
      /// </summary>
      private TimeSpan m_COVResubscribe = TimeSpan.FromMinutes(10);
      private bool m_AcknowledgeFaultWithNormal;
      private Guid m_CancelPriorityGuid;
      private TimeSpan m_SleepBetweenRequests = TimeSpan.FromMilliseconds(0);
      private int m_VariablesCount = 10;
      private List<BacnetDevice> m_Devices = new List<BacnetDevice>();
      private bool m_QuickUpdate;

      public bool AcknowledgeFaultWithNormal { get { return m_AcknowledgeFaultWithNormal; } set { m_AcknowledgeFaultWithNormal = value; } }
      public Guid CancelPriorityGuid { get { return m_CancelPriorityGuid; } set { m_CancelPriorityGuid = value; } }
      public TimeSpan COVResubscribe { get { return m_COVResubscribe; } set { m_COVResubscribe = value; } }
      /// <summary>
      /// The property is getter-only, so the list instance never changes; callers add or remove
      /// devices on it directly.
      /// </summary>
      public List<BacnetDevice> Devices { get { return m_Devices; } }
      public bool QuickUpdate { get { return m_QuickUpdate; } set { m_QuickUpdate = value; } }
      public TimeSpan SleepBetweenRequests { get { return m_SleepBetweenRequests; } set { m_SleepBetweenRequests = value; } }
      public int VariablesCount { get { return m_VariablesCount; } set { m_VariablesCount = value; } }

      public BACNetDriverParameters()
      {
          m_CancelPriorityGuid = Guid.Empty;
      }

      /// <summary>
      /// Lowers both names before comparing and returns the first match in list order. With "AHU1"
      /// and "ahu1" both present, the earlier one wins. If nothing matches, it throws instead of
      /// returning null.
      /// </summary>
      public BacnetDevice GetDeviceByName(string name)
      {
          for (int i = 0; i < m_Devices.Count; i++)
              if (m_Devices[i].Name.ToLower() == name.ToLower()) return m_Devices[i];
          throw new Exception("Device name '" + name + "' not found !!!");
      }
    }
}
