/*
 * Reads weather forecast values through RcWeatherImplementation.GetWeatherData and writes them
 * into the runtime's communication variables. UpdateItem relies on the channel from
 * AssociatedChannel and the list from RegisterData, and reads the parameters set through
 * DriverParameters or LoadFromXML. Each address is throttled by a next-reading time, so it is
 * fetched at most once per minute; inside that window the item's previous value is written back as
 * good. A successful fetch updates every registered item with the same Variable and FcstHour and
 * stamps their next-reading times. Failures are logged to the channel and raised through
 * OnCommunicationError.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Threading;
using System.Net;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.RcWeather
{
    public class RcWeatherDriver : IClientUpdatesDriver, IDataUpdatingDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the synchronous UpdateItem to completion, including any retry pause of up to about
        /// 40 seconds, before it returns an already finished task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "rcWeatherDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new RcWeatherParameters();
        public static readonly Guid DriverGUID = new Guid("D59D218E-3C36-4470-9C53-3E68A4F5A377");
        /// <summary>
        /// One minute. SetValueAndUpdateNextReadingTime adds it to the fetch time to give the
        /// earliest time the next request may be made for an address.
        /// </summary>
        private static readonly TimeSpan m_MinReadingDelay = new TimeSpan(0, 1, 0);
        #region constructor
        public RcWeatherDriver()
        {
            m_DriverParameters = new RcWeatherParameters();
            // Keyed by the address object itself. RcWeatherHwAddress does not override Equals or
            // GetHashCode, so two address instances with equal fields get separate entries.
            m_NextReadingTime = new Dictionary<RcWeatherHwAddress, DateTime>();
            this.m_Random = new Random();
            m_WeatherDataService = null;
        }
        #endregion

        #region variable fields
        private IDataUpdateChannel m_ClientChannel;
        private UpdaterItemsList m_RegisteredItems;
        private RcWeatherParameters m_DriverParameters;
        private RcWeatherImplementation m_WeatherDataService;
        private Random m_Random;
        private Dictionary<RcWeatherHwAddress, DateTime> m_NextReadingTime;
        #endregion

        #region interface IClientUpdatesDriver member functions
        public void UpdateItem(UpdaterItem item_to_update)
        {
            RcWeatherHwAddress rc_wha = item_to_update.CommVariable.CommunicationParameters as RcWeatherHwAddress;
            try
            {
                if (rc_wha != null)
                {
                    DateTime utcNow = DateTime.UtcNow;
                    // Every call is reported on the channel, including calls answered from the
                    // previous value.
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        "UpdateItem called: " + rc_wha.ToString()));
                    int errorCode;
                    // don't update until Minimum Delay Time has elapsed - use previous value
                    if(m_NextReadingTime.ContainsKey(rc_wha) && utcNow < m_NextReadingTime[rc_wha])
                    {
                        RuntimeValueAttributes attr;
                        // The raw value is read and written back unchanged with NowAndGood, which
                        // refreshes its timestamp and quality without contacting the service.
                        double prevValue = item_to_update.CommVariable.GetDouble(ValueSelection.Real, out attr, ValueTransformation.Raw);
                        item_to_update.CommVariable.SetDoubleValue(ValueSelection.Real, prevValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                    }
                    else
                    {
                        // read from the device for the first time or if the request returned bad value or if Minimum Delay Time has elapsed
                        float dummyQualityCode = 1f;

                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                            "Making request"));

                        // Don't make repeated queries to the WeatherData web service - wait a pause before a repeated request - this prevents 
                        // repeated queries to the web service  during WCC downloads.
                        if(m_NextReadingTime.ContainsKey(rc_wha))
                        {
                            // Random.Next(30000) returns 0 to 29999, so the calling thread blocks
                            // for between 10 and just under 40 seconds.
                            System.Threading.Thread.Sleep(10000 + m_Random.Next(30000));
                        }
                        double result =
                            RcWeatherImplementation.GetWeatherData(m_DriverParameters, 
                                                                   rc_wha.Variable, rc_wha.FcstHour,
                                                                   out errorCode);

                        // A non-zero error code leaves every value and next-reading time
                        // untouched, so the next call for this address tries again.
                        if (errorCode == 0)
                        {
                            // Update all OPC items with similar drive to this one.
                            for (int i = 0; i < m_RegisteredItems.Count; i++)
                            {
                                // Items whose parameters are not RcWeatherHwAddress give null here
                                // and are skipped.
                                RcWeatherHwAddress regItemHW = m_RegisteredItems[i].CommVariable.CommunicationParameters as RcWeatherHwAddress;

                                // Matching compares the Variable string and the FcstHour double
                                // for exact equality. The requested item is updated this way too
                                // if it is in the registered list.
                                if (regItemHW != null &&
                                    regItemHW.Variable == rc_wha.Variable &&
                                    regItemHW.FcstHour == rc_wha.FcstHour)
                                {
                                    // Quality items do not receive the fetched number. They get
                                    // the constant 1 set above.
                                    if (regItemHW.IsQuality)
                                    {
                                        SetValueAndUpdateNextReadingTime(m_RegisteredItems[i].CommVariable, utcNow, dummyQualityCode, regItemHW);
                                    }
                                    else
                                    {
                                        SetValueAndUpdateNextReadingTime(m_RegisteredItems[i].CommVariable, utcNow, result, regItemHW);
                                    }
                                }
                            }
                        }
                        else if (OnCommunicationError != null)
                        {
                            OnCommunicationError(this, item_to_update);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                    "Exception occurred: " + e.ToString()));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, item_to_update);
                }
            }
        }

        /// <summary>
        /// Writes a fetched value and starts the throttle window for the matching item's address
        /// object. For example, a value fetched at 12:00:00 UTC blocks new requests for that object
        /// until 12:01:00, so a call at 12:00:30 reuses the stored value.
        /// </summary>
        private void SetValueAndUpdateNextReadingTime(CommunicationVariable commVar, DateTime utcNow, double value, RcWeatherHwAddress rc_wha)
        {
            // Scaled is used here, while the throttled branch in UpdateItem rewrites the value as
            // Raw.
            commVar.SetDoubleValue(ValueSelection.Real, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Scaled);
            // update the next reading delay time  
            m_NextReadingTime[rc_wha] = utcNow + m_MinReadingDelay;
        }

        public bool WriteItem(UpdaterItem item_to_write)
        {
            return true;
        }

        public event CommunicationErrorDelegate OnCommunicationError;
        #endregion

        #region interface IDataUpdatingDriver member functions
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Guarantees parameters exist before the Expect100Continue setting is read from them.
            CheckDriverParams();
            this.m_WeatherDataService = new RcWeatherImplementation();
            // apply expect 100 continue settings
            System.Net.ServicePointManager.Expect100Continue = m_DriverParameters.Enable100ContinueExpectation;

        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Ignores both arguments and returns every registered item. RegisterData must have been
        /// called first, because a null list makes the foreach throw.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList items_list = new ArrayList();
            foreach (UpdaterItem reg_item in m_RegisteredItems)
            {
                items_list.Add(reg_item);
            }
            return (UpdaterItem[])items_list.ToArray(typeof(UpdaterItem));
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            // UpdateItem scans this list to spread one fetched value to every item with the same
            // address.
            m_RegisteredItems = items_list;
        }

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public void StopDriver()
        {
            m_WeatherDataService = null;
        }
        #endregion

        #region Driver tags and communication parameters relation
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            variable.CommunicationParameters = new RcWeatherHwAddress();
        }
        #endregion

        #region interface IDriver member functions
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                m_ClientChannel = value;
            }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // Any other type, and null, is ignored, and the current parameters stay in place.
                if (value is RcWeatherParameters)
                {
                    m_DriverParameters = (RcWeatherParameters)value;
                }
            }
        }


        /// <summary>
        /// This isn't necessarily the name that appears when one wants to choose the driver in project.
        /// </summary>
        public string DriverDescription
        {
            get
            {
                return "JalmeDor Weather Forecast";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only this one channel type is accepted. Every other GUID returns false.
            if (channel_type_guid == (new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1")))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region parameters saving
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Starting from a new address means fields missing from the XML keep the constructor
            // defaults.
            RcWeatherHwAddress hw_address = new RcWeatherHwAddress();
            hw_address.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = hw_address;
        }

        public void LoadFromXML(System.Xml.XmlReader reader)
        {
            // Reads until the DriverParams end element. Only a non-empty WeatherParameters element
            // replaces the parameters, and unknown elements are passed over.
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (reader.LocalName == "WeatherParameters")
                    {
                        m_DriverParameters = RcWeatherParameters.LoadFromXML(reader);
                    }
                }
                // This check runs for every node, so the loop stops at the closing DriverParams
                // tag whether or not any WeatherParameters element was seen.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            // Ensures something is always written, even if a null was never replaced.
            CheckDriverParams();
            m_DriverParameters.SaveToXML(writer);
        }

        private void CheckDriverParams()
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new RcWeatherParameters();            
        }
        #endregion
    }
}
