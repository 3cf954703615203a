using System;
using System.Net;
using System.Web;
using Procurios.Public;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SunnyWebBox
{
    public class SunnyDriver : IClientUpdatesDriver, IDataUpdatingDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the synchronous update on the caller's thread and hands back an already completed
        /// task, matching SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SunnyDriverParameters();
        public string DefaultName => "sunnyDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Returned by DriverGuid and TypeId and by SunnyAddress.DriverGuid, tying addresses and
        /// parameters to this driver.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("BFFBB4FB-1848-476e-94CC-49093EDF3706");

        private IDataUpdateChannel m_ClientChannel;

        private UpdaterItemsList m_RegisteredItems;
        private SunnyDriverParameters m_DriverParameters;
        /// <summary>
        /// Number of UpdateItem calls still left that only sleep one second and return before the
        /// next real request is sent.
        /// </summary>
        private int m_NextRequestCount = 0;
        /// <summary>
        /// Created anew before every read and every write, and then handed to JsonUtils.
        /// </summary>
        private HttpWebRequest m_WebRequest = null;
        /// <summary>
        /// Set only in InitDriver, so a later change to WriteLimitPassword takes effect after the
        /// next InitDriver.
        /// </summary>
        private string m_WriteLimitPasswordHash = null;
        /// <summary>
        /// Built by RegisterData and stays null until then; holds the whole form body, prefixed
        /// with "RPC=".
        /// </summary>
        private string m_GetProcessDataRequestText = null;

        public SunnyDriver()
        {
            m_DriverParameters = new SunnyDriverParameters();
        }

        #region IClientUpdatesDriver Members

        public void UpdateItem(UpdaterItem item_to_update)
        {
            // Throttle: with ReadPeriod at 30 s, one call sends a request and the next 30 calls
            // each sleep 1 s, so requests come about 30 s apart when calls arrive back to back.
            if (m_NextRequestCount > 0)
            {
                Thread.Sleep(1000);
                m_NextRequestCount--;
                return;
            }
            // The cast drops fractions, so a period of 0.5 s gives 0 and falls back to 5 calls.
            m_NextRequestCount = (int)m_DriverParameters.ReadPeriod.TotalSeconds;
            if (m_NextRequestCount < 1)
            {
                m_NextRequestCount = 5;
            }

            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating: '" + item_to_update.CommVariable.Name + "' - query"));
            m_WebRequest = WebRequest.Create(String.Format("http://{0}:{1}/rpc", m_DriverParameters.Host, m_DriverParameters.Port)) as HttpWebRequest;
            // Turns off the 100-Continue handshake, so the request body goes out without first
            // waiting for the server's interim reply.
            m_WebRequest.ServicePoint.Expect100Continue = false;

            if (m_WebRequest == null)
                throw new ArgumentException("Invalid web request.");

            try
            {
                bool is_readed = false;
                // A variable whose parameters are not a SunnyAddress leaves is_readed false, which
                // ends in the "Answer error" path below.
                SunnyAddress hwAddr = item_to_update.CommVariable.CommunicationParameters as SunnyAddress;
                if (hwAddr != null)
                {
                    // PowerReducerBox variables are write-only here: polling one hits the default
                    // branch, and the throw is caught and reported as a communication error.
                    switch (hwAddr.DeviceType)
                    {
                        case DeviceType.WebBox:
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Device - WebBox"));
                            is_readed = ReadPlantData(hwAddr);
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Data updated with result: " + is_readed.ToString()));
                            break;
                        case DeviceType.PlantDevice:
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Device - Plant"));
                            // One process data request covers every registered plant device, so
                            // whichever item triggers it, all PlantDevice variables get updated.
                            is_readed = ReadProcessData();
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Data updated with result: " + is_readed.ToString()));
                            break;
                        default:
                            throw new ArgumentException("Invalid device type.");
                    }
                }
                if (!is_readed)
                    throw new ArgumentException("Answer error.");
            }
            catch (Exception ex)
            {
                // Every failure, network faults included, is logged to the port monitor and raised
                // through OnCommunicationError with the item; nothing is rethrown to the caller.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, item_to_update);
            }
        }

        /// <summary>
        /// Each reply entry is a table holding "key" and "channels"; each device's channel list
        /// goes to UpdateValues under that key. Returns true whenever a reply list came back, even
        /// an empty one.
        /// </summary>
        private bool ReadProcessData()
        {
            ArrayList vals = JsonUtils.GetProcessData(m_WebRequest, m_GetProcessDataRequestText);
            if (vals != null)
            {
                foreach (Hashtable vars in vals)
                {
                    UpdateValues(DeviceType.PlantDevice, vars["key"] as string, vars["channels"] as ArrayList);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overview entries go in with a null key, which lets the key filter in UpdateValues pass
        /// every WebBox variable.
        /// </summary>
        private bool ReadPlantData(SunnyAddress hwAddr)
        {
            bool is_readed = false;
            ArrayList vals = JsonUtils.GetPlantOverview(m_WebRequest);
            if (vals != null)
            {
                is_readed = UpdateValues(DeviceType.WebBox, null, vals);
            }
            return is_readed;
        }

        //Обновить значения переменных
        private bool UpdateValues(DeviceType deviceType, string deviceKey, ArrayList values)
        {
            //Проверим, есть ли значения
            if (values == null)
                return false;

            // Its Time serves as the start of this pass: in the second loop, any variable still
            // older than it got no value from this reply.
            RuntimeValueAttributes goodAttributes = RuntimeValueAttributes.NowAndGood;

            //Устраним проблему с пустыми значениями
            foreach (Hashtable var in values)
            {
                string meta = var["meta"] as string;
                // A missing or non-string value becomes an empty string and is then handled as "no
                // value".
                string data = var["value"] as string;
                if (data == null)
                    data = string.Empty;

                bool isNoValue = data == string.Empty;

                double val;
                // A parse failure leaves val at 0. With NumberStyles.Any and the invariant
                // culture, "1,234.5" reads as 1234.5. The raw text is kept in data for string
                // variables.
                double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                //Установим переменные
                for (int i = 0; i < m_RegisteredItems.Count; i++)
                { 
                    SunnyAddress var_params = m_RegisteredItems[i].CommVariable.CommunicationParameters as SunnyAddress;
                    if (var_params != null)
                    {
                        // A null key (plant overview) matches variables with any DeviceKey;
                        // otherwise the keys must match exactly, case included.
                        if (deviceKey == null || (deviceKey != null && deviceKey == var_params.DeviceKey))
                        {
                            // Meta is compared without regard to case, so "pac" and "Pac" both
                            // match.
                            if (var_params.DeviceType == deviceType && String.Compare(var_params.Meta, meta, true) == 0)
                            {
                                if (isNoValue)
                                {
                                    switch (var_params.NoValueAction)
                                    {
                                        case NoValueAction.SetZero:
                                            val = 0;
                                            break;
                                        // data is already empty here, so string variables receive
                                        // "" while double variables receive 0.
                                        case NoValueAction.SetEmptyString:
                                            val = 0;
                                            break;
                                        // Reads the variable's current original value both as a
                                        // number and as text and writes it back below, which
                                        // re-stamps the old value as good.
                                        case NoValueAction.KeepLastValue:
                                            {
                                                RuntimeValueAttributes gAttrs;
                                                RuntimeValueAttributes bAttrs;
                                                double val1 = m_RegisteredItems[i].CommVariable.GetDouble(ValueSelection.OriginalValue, out gAttrs, ValueTransformation.None);
                                                string val2 = m_RegisteredItems[i].CommVariable.GetString(ValueSelection.OriginalValue, out bAttrs, ValueTransformation.None);
                                                val = val1;
                                                data = val2;
                                            }
                                            break;
                                    }
                                }
                                // Only variables of double type get the parsed number; every other
                                // type receives the text.
                                if (m_RegisteredItems[i].CommVariable.UnderlyingType == typeof(double))
                                {
                                    m_RegisteredItems[i].CommVariable.SetDoubleValue(ValueSelection.OriginalValue, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.Full);
                                }
                                else
                                {
                                    m_RegisteredItems[i].CommVariable.SetStringValue(ValueSelection.OriginalValue, data, RuntimeValueAttributes.NowAndGood, ValueTransformation.Full);
                                }
                            }
                        }
                    }
                }
            }

            //Установим все переменные, с устаревшими значениями явно
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                // Second pass: a variable of this device type whose timestamp predates the pass
                // got no matching entry, and is rewritten with its old value and NowAndBad. The
                // key is compared with == here, so a null key matches only variables whose
                // DeviceKey is null.
                RuntimeValueAttributes attributes;
                object val = m_RegisteredItems[i].CommVariable.GetValue(ValueSelection.OriginalValue, out attributes, ValueTransformation.None);
                if (attributes.Time < goodAttributes.Time)
                {
                    SunnyAddress var_params = m_RegisteredItems[i].CommVariable.CommunicationParameters as SunnyAddress;
                    if (var_params != null && var_params.DeviceType == deviceType && var_params.DeviceKey == deviceKey)
                    {
                        m_RegisteredItems[i].CommVariable.SetValue(ValueSelection.OriginalValue, val, RuntimeValueAttributes.NowAndBad, ValueTransformation.None);
                    }
                }
            }
            // Once values is non-null the result is always true, whether or not any variable
            // matched.
            return true;
        }

        /// <summary>
        /// Sends a request only for a power reducer box whose PowerControl is set; any other
        /// address returns true without I/O. Non-SunnyAddress parameters throw on the null access,
        /// and the catch turns that into false.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            try
            {
                SunnyAddress hwAddr = item_to_write.CommVariable.CommunicationParameters as SunnyAddress;
                if (hwAddr.DeviceType == DeviceType.PowerReducerBox && hwAddr.PowerControl != PowerControlType.None)
                {
                    m_WebRequest = WebRequest.Create(String.Format("http://{0}:{1}/rpc", m_DriverParameters.Host, m_DriverParameters.Port)) as HttpWebRequest;
                    m_WebRequest.ServicePoint.Expect100Continue = false;
                    RuntimeValueAttributes attributes;
                    // Takes the pending modified value, without transformation, as the setpoint to
                    // send.
                    double val = item_to_write.CommVariable.GetDouble(ValueSelection.ModifiedValue, out attributes, ValueTransformation.RAW);
                    if (hwAddr.PowerControl == PowerControlType.CosPhi)
                    {
                        // cos φ is sent in ten-thousandths, so 0.95 becomes 9500. In both modes
                        // the int cast below drops any fraction, so 75.6 is sent as 75.
                        val *= 10000;
                    }

                    string result = JsonUtils.SetLimit(m_WebRequest, m_DriverParameters, m_WriteLimitPasswordHash, hwAddr.PowerControl, (int)val);
                    // An empty reply counts as failure. A null reply would throw, and the catch
                    // turns that into false.
                    if (result.Length == 0)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem: No response"));
                        return false;
                    }

                    // Any reply containing the text "error" anywhere counts as a rejected write.
                    if (result.Contains("error"))
                    {
                        if (m_ClientChannel.PortMonitorActive)
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem: Error - " + result));
                        return false;
                    }
                    // These result messages are emitted only while the port monitor is active, but
                    // the exception message below is always emitted.
                    if (m_ClientChannel.PortMonitorActive)
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem: Success" + result));
                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unexpected failure: " + ex.Message));
                return false;
            }
        }
        #endregion

        #region IDataUpdatingDriver inplementation
        /// <summary>
        /// Groups the PlantDevice variables by DeviceKey into one device entry each, with channels
        /// set to null. For example, keys A, A and B give two entries. It then builds the
        /// GetProcessData JSON-RPC envelope. The devices come out in the Hashtable's own
        /// enumeration order.
        /// </summary>
        private void PrepareProcessDataRequestText()
        {
            Hashtable ht1 = new Hashtable();
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                SunnyAddress hwAddr = m_RegisteredItems[i].CommVariable.CommunicationParameters as SunnyAddress;
                if (hwAddr != null && hwAddr.DeviceType == DeviceType.PlantDevice)
                {
                    Hashtable ht2 = ht1[hwAddr.DeviceKey] as Hashtable;
                    if (ht2 == null)
                    {
                        ht2 = new Hashtable();
                        ht1.Add(hwAddr.DeviceKey, ht2);
                        ht2.Add("key", hwAddr.DeviceKey);
                        ht2.Add("channels", null);
                    }
                }
            }

            Hashtable data = new Hashtable();
            Hashtable p = new Hashtable();
            data.Add("version", "1.0");
            data.Add("proc", "GetProcessData");
            // The passwd field is added only when a password is set, and it carries the MD5 hex
            // digest rather than the plain text.
            if (!String.IsNullOrEmpty(m_DriverParameters.Password))
            {
                string md5Password = CalculateMD5Hash(m_DriverParameters.Password);
                if (md5Password != string.Empty)
                    data.Add("passwd", md5Password);
            }
            data.Add("id", "1");
            data.Add("format", "JSON");
            data.Add("params", p);
            p.Add("devices", new ArrayList(ht1.Values));
            m_GetProcessDataRequestText = "RPC=" + JsonParser.JsonEncode(data);
        }

        /// <summary>
        /// Resetting the countdown makes the first UpdateItem after init send a request at once.
        /// Only a channel open failure is caught; it reports an error with a null item.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            m_NextRequestCount = 0;

            try
            {
                // Parameters can be null after the DriverParameters setter received an object of
                // another type; defaults are used then.
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new SunnyDriverParameters();
                }
                m_WriteLimitPasswordHash = CalculateMD5Hash(m_DriverParameters.WriteLimitPassword);
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                m_WebRequest = null;
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        public Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }

        /// <summary>
        /// Mutually related items are all registered items, since a single reply can update any of
        /// them. Every other relation gets an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            List<UpdaterItem> m_RelatedItems = new List<UpdaterItem>();

            switch (relation)
            {
                case ItemRelation.MutuallyRelatedItems:
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        m_RelatedItems.Add(m_RegisteredItems[i]);
                    }
                    break;
            }

            return m_RelatedItems.ToArray();
        }

        /// <summary>
        /// Must run before UpdateItem, which reads m_RegisteredItems and the request text. The text
        /// is built only here, so a changed item set needs another RegisterData call.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
            PrepareProcessDataRequestText();
        }

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // The driver has no special functions and always returns null.
            out_params = null;
        }

        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        public event CommunicationErrorDelegate OnCommunicationError;

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = new SunnyAddress();
        }

        #endregion //IDataUpdatingDriver inplementation

        #region IDriver members
        /// <summary>
        /// Port, ReadPeriod, GroupCount, WriteLimitReference and UrlEncoding are written only when
        /// they differ from the constructor defaults. LoadFromXML starts from a fresh
        /// SunnyDriverParameters, so omitted values come back as those same defaults.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new SunnyDriverParameters();
            }
            writer.WriteElementString("Host", m_DriverParameters.Host);
            if (m_DriverParameters.Port != 80)
                writer.WriteElementString("Port", XmlConvert.ToString(m_DriverParameters.Port));

            writer.WriteElementString("Passwd", m_DriverParameters.Password);

            if (m_DriverParameters.ReadPeriod != TimeSpan.FromSeconds(30))
                writer.WriteElementString("ReadPeriod", XmlConvert.ToString(m_DriverParameters.ReadPeriod));

            if (m_DriverParameters.GroupCount != 5)
                writer.WriteElementString("GroupCount", XmlConvert.ToString(m_DriverParameters.GroupCount));

            writer.WriteElementString("HwAddress", m_DriverParameters.HWAddress);
            writer.WriteElementString("WriteLimitPasswd", m_DriverParameters.WriteLimitPassword);
            if (m_DriverParameters.WriteLimitReference != WriteLimitReferenceParameter.PLimit)
                writer.WriteElementString("ReferenceParameter", m_DriverParameters.WriteLimitReference.ToString());
            if (!m_DriverParameters.UrlEncoding)
                writer.WriteElementString("UrlEncoding", XmlConvert.ToString(m_DriverParameters.UrlEncoding));
        }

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
                // The "as" cast turns a parameters object of any other type into null, which
                // InitDriver and SaveToXML later replace with defaults.
                m_DriverParameters = value as SunnyDriverParameters;
            }
        }

        public string DriverDescription
        {
            get { return "Sunny WebBox"; }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only this one channel type is accepted.
            return channel_type_guid == new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        }

        public void LoadFromXML(XmlReader reader)
        {
            // Each element is parsed on its own inside an empty catch, so a malformed value just
            // leaves the default or an earlier value in place. Enum.Parse here is case-sensitive,
            // unlike the one in SunnyAddress.
            m_DriverParameters = new SunnyDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "Host": try { m_DriverParameters.Host = reader.ReadString(); } catch { } break;
                        case "Port": try { m_DriverParameters.Port = XmlConvert.ToInt32(reader.ReadString()); } catch { } break;
                        case "Passwd": try { m_DriverParameters.Password = reader.ReadString(); } catch { } break;
                        case "ReadPeriod": try { m_DriverParameters.ReadPeriod = XmlConvert.ToTimeSpan(reader.ReadString()); } catch { } break;
                        case "GroupCount": try { m_DriverParameters.GroupCount = XmlConvert.ToInt32(reader.ReadString()); } catch { } break;
                        case "HwAddress":
                        case "HWAddress": try { m_DriverParameters.HWAddress = reader.ReadString(); } catch { } break;
                        case "WriteLimitPasswd": try { m_DriverParameters.WriteLimitPassword = reader.ReadString(); } catch { } break;
                        case "ReferenceParameter":
                        case "WriteLimitReference": try { m_DriverParameters.WriteLimitReference = (WriteLimitReferenceParameter)Enum.Parse(typeof(WriteLimitReferenceParameter), reader.ReadString()); } catch { } break;
                        case "UrlEncoding": try { m_DriverParameters.UrlEncoding = XmlConvert.ToBoolean(reader.ReadString()); } catch { } break;
                    }
                }
                // Stops at the DriverParams end tag, leaving the reader there for the caller;
                // otherwise reading continues until ReadAndMoveToContent returns false.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        public void LoadCommunicationParametersFromXML(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
            // Each variable gets a fresh address object filled only from its own CommParams block.
            SunnyAddress sunnyAddr = new SunnyAddress();
            sunnyAddr.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = sunnyAddr;
        }
        #endregion IDriver members

        #region Private members
        /// <summary>
        /// Returns the MD5 of the ASCII bytes as 32 lowercase hex digits, two per byte through
        /// {0:x2}. ASCII encoding turns non-ASCII characters into '?' before hashing.
        /// </summary>
        private string CalculateMD5Hash(string password)
        {
            string result = String.Empty;
            using (MD5CryptoServiceProvider md5SumObj = new MD5CryptoServiceProvider())
            {
                Byte[] hash = md5SumObj.ComputeHash(Encoding.ASCII.GetBytes(password));
                if (hash != null)
                {
                    StringBuilder strPasswordHash = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        strPasswordHash.AppendFormat("{0:x2}", hash[i]);
                    }
                    result = strPasswordHash.ToString();
                }
            }
            return result;
        }
        #endregion Private members
    }
}
