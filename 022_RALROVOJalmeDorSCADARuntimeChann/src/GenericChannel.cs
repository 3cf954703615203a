/*
 * Provides a data update channel with no transport of its own: Open, Close, ClearInput, IoControl
 * and CancelAllAsyncOperations do nothing, Opened always reports true, and the two parameter
 * properties return null and ignore assignments. Its only state is a name, a host type, an
 * instance GUID, a table of dependent GUIDs and a volatile port-monitor flag. Persistence goes
 * through LegacyXmlSerialization, which is given LoadFromXML and SaveToXML as callbacks.
 * LoadFromXML only skips content up to the closing ChannelParams element, and SaveToXML writes
 * nothing. Callers raise OnDataTransmitted through LaunchDataTransmissionEvent.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.CompilerServices;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.GenericChannel
{
    /// <summary>
    /// GenericChannel - универсальный канал
    /// (обычно для программных драйверов, например SQL или WS)
    /// </summary>
    public class GenericChannel : IDataUpdateChannel
    {
        public void CancelAllAsyncOperations() { }
        /// <summary>
        /// Runs the synchronous Open and returns an already completed task, so awaiting it finishes
        /// at once.
        /// </summary>
        public System.Threading.Tasks.Task OpenAsync() { Open(); return System.Threading.Tasks.Task.FromResult(true); }
        public string DefaultName => "genericChannel";
        /// <summary>
        /// LoadFromXML is passed as the callback, so reading consumes the parameter section without
        /// storing any value from it.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Comes from the runtime type, so a derived class reports its own GUID. ChannelGuid
        /// instead returns the same static constant for every instance.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Выставляеться к true когда драйвер хочет монитора порт,
        /// ставиться к false, когда хочет не мониторить порт
        /// </summary>
        private volatile bool m_PortMonitorActive;

        private HostType m_HostType;
        private Guid m_InstanceGuid;
        private string m_Name;
        private Hashtable m_ChannelDependentGuids;
	    
        /// <summary>
        /// The same value is returned by ChannelGuid for all instances. It differs from
        /// InstanceGUID, which is per object.
        /// </summary>
        public static readonly Guid ChannelGUID = new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");

        /// <summary>
        /// InstanceGUID is not set here, so it stays Guid.Empty until a caller assigns it.
        /// </summary>
        public GenericChannel()
        {
			m_Name = "GenericChannel";
			m_HostType = HostType.Acceptor;
			m_ChannelDependentGuids = new Hashtable();
            m_PortMonitorActive = false;
        }

        /// <summary>
        /// Вызывается после того, как ФЧ _успешно_ установило связь с УСО
        /// </summary>
        private ConnectDelegate OnConnectEvenet;
        public event ConnectDelegate OnConnect
        {
            // Synchronized on an instance accessor locks on this object, so concurrent add and
            // remove calls cannot lose a handler during the read-modify-write of the delegate
            // field.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnConnectEvenet += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnConnectEvenet -= value; }
        }

        /// <summary>
        /// Вызывается после того, как ФЧ _успешно_ разорвало связь с УСО
        /// </summary>
        private DisconnectDelegate OnDisconnectEvent;
        public event DisconnectDelegate OnDisconnect
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnDisconnectEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnDisconnectEvent -= value; }
        }

        /// <summary>
        /// Вызывается в случае обнаружения ошибки ФЧ
        /// </summary>
        private ErrorDelegate OnErrorEvent;
        public event ErrorDelegate OnError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnErrorEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnErrorEvent -= value; }
        }

        /// <summary>
        /// Вызывается после передачи сообщения
        /// </summary>
        private DataTransmittedDelegate OnDataTransmittedEvent;
        public event DataTransmittedDelegate OnDataTransmitted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { OnDataTransmittedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { OnDataTransmittedEvent -= value; }
        }


        public Guid ChannelGuid
        {
            get { return GenericChannel.ChannelGUID; }
        }

        public Guid InstanceGUID
        {
            get { return m_InstanceGuid; }
            set { m_InstanceGuid = value; }
        }

        /// <summary>
        /// Returns the internal Hashtable itself, so changes made by callers change this channel's
        /// table.
        /// </summary>
        public Hashtable ChannelDependentGuids
        {
            get { return m_ChannelDependentGuids; }
        }

        public IUpdateChannelSetParameters ChannelParameters
        {
            get 
            { 
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reports true whether or not Open or Close has been called.
        /// </summary>
        public bool Opened
        {
            get { return true; }
        }

        public IUpdateChannelOpenParameters OpenParameters
        {
            get
            { 
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Clear input buffer
        /// </summary>
        public void ClearInput()
        {
        }

        /// <summary>
        /// Send request for port driver
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="value"></param>
        public void IoControl(int requestCode, int value)
        {
        }

        public HostType Host
        {
            get 
            { 
                return m_HostType;
            }
            set
            { 
                m_HostType = value;
            }
        }

        public void Open()
        {
        }


        public void Close()
        {
        }

        public string Name
        {
            get
            { 
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public string Description
        {
            get { return "Generic channel (usually for SW drivers like SQL or WS)"; }
        }
        
        public void LoadFromXML(XmlReader channel_params_reader)
        {
            // Each pass calls Auxiliary.ReadAndMoveToContent, and the loop ends when that returns
            // false. Child nodes are passed over without being read into any field.
            while( Auxiliary.ReadAndMoveToContent(channel_params_reader) )
            {
                //reading from stream (stream contains only channel params section)
	            if( channel_params_reader.LocalName == "ChannelParams" 
		            && channel_params_reader.NodeType == XmlNodeType.EndElement ) 
                {
		            // Stops at the section's own end tag so reading does not continue past the
		            // channel parameters.
		            break;
                }
            }
        }


        /// <summary>
        /// Writes nothing, so the name, host type and GUIDs are not saved through this path.
        /// </summary>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {
        }
        
        public void LaunchDataTransmissionEvent(TransmittedDataDescription dataDescription)
        {
          // With no subscribers the delegate field is null, and invoking it would throw
          // NullReferenceException.
          if ( OnDataTransmittedEvent != null)
            OnDataTransmittedEvent(dataDescription);
        }

        /// <summary>
        /// The backing field is volatile, so a value written on one thread is seen by reads on
        /// other threads.
        /// </summary>
        public bool PortMonitorActive
        {
            get { return m_PortMonitorActive; }
            set { m_PortMonitorActive = value; }
        }

    }
}
