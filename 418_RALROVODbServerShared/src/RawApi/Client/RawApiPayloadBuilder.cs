/*
 * Builds a RawPayload, one header plus a list of bodies, through a chain of nested fluent
 * builders. Each builder wraps one object of the payload tree and returns its parent from Done, so
 * a chain runs payload, body, then request metadata, or payload, body, raw data, record, value,
 * and back up. Every builder writes straight into the shared payload objects, so nothing has to be
 * copied when returning to a parent. The payload builder also keeps one request kind for the whole
 * payload: the first body that sets SaveData or GetData metadata fixes it, and a body asking for
 * the other kind later throws. Build hands out the assembled payload and Serialize writes it to an
 * IContent.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.Shared.RawApi.Client;

public class RawApiPayloadBuilder
{
    #region public enum PayloadType

    /// <summary>
    /// Kind of request the payload carries; None means no body has set request metadata yet, which
    /// is what lets the Type setter accept a first value.
    /// </summary>
    public enum PayloadType
    {
        None = 0,
        SaveData,
        GetData
    }

    #endregion

    /// <summary>
    ///     Default version of the payload header.
    /// </summary>
    private const string DefaultHeaderVersion = "1";

    private readonly RawPayload m_Payload;
    /// <summary>
    /// Request kind shared by all bodies; written only through the Type setter so it can change at
    /// most once away from None.
    /// </summary>
    private PayloadType m_Type;

    public PayloadType Type
    {
        get => m_Type;
        // Accepts any value while still None and silently accepts the same value again. A
        // different value throws, e.g. body one sets SaveData and body two then asks for GetData.
        // Setting None back after a kind is fixed also throws, because None differs from the
        // stored kind.
        set
        {
            if (m_Type == PayloadType.None)
            {
                m_Type = value;
            }
            else
            {
                if (m_Type != value)
                {
                    throw new InvalidOperationException($"Type of payload was already set to {m_Type} and can't be changed.");
                }
            }
        }
    }

    /// <summary>
    /// Starts with a header at the default version and no bodies, so a payload is buildable even if
    /// no header method is called.
    /// </summary>
    public RawApiPayloadBuilder()
    {
        m_Payload = new RawPayload
                    {
                        Header = new RawHeader
                                 {
                                     Version = DefaultHeaderVersion
                                 }
                    };
    }

    /// <summary>
    /// Writes into whichever header object is current, so calling this before AddHeader is lost
    /// when AddHeader swaps the header out.
    /// </summary>
    public RawApiPayloadBuilder SetHeaderVersion(string version = DefaultHeaderVersion)
    {
        m_Payload.Header.Version = version;
        return this;
    }

    /// <summary>
    /// Replaces the whole header, including the default version set by the constructor, rather than
    /// merging into it.
    /// </summary>
    public RawApiPayloadBuilder AddHeader(RawHeader rawHeader)
    {
        m_Payload.Header = rawHeader;
        return this;
    }

    /// <summary>
    /// Appends an empty body to the payload at once, before it is configured; the returned builder
    /// edits that same body object, so later changes show up in the payload without any further
    /// call.
    /// </summary>
    public RawApiBodyBuilder AddBody()
    {
        var rawBody = new RawBody();
        m_Payload.Bodies.Add(rawBody);

        return new RawApiBodyBuilder(this, rawBody);
    }

    /// <summary>
    /// Appends a body built elsewhere as is; unlike the other overload it sets no request kind and
    /// returns the payload builder for further chaining.
    /// </summary>
    public RawApiPayloadBuilder AddBody(RawBody rawBody)
    {
        m_Payload.Bodies.Add(rawBody);
        return this;
    }


    /// <summary>
    /// Reaches only bodies already in the list, so bodies added after this call get no credentials.
    /// One RawKeys instance is assigned to every body, so all bodies share it.
    /// </summary>
    public RawApiPayloadBuilder AddCredentialsToAll(Credentials credentials)
    {
        var rawKeys = new RawKeys();
        rawKeys.Add("Name", credentials.Name);
        rawKeys.Add("Password", credentials.Password);

        foreach (var rawBody in m_Payload.Bodies)
        {
            rawBody.Metadata.Credentials = rawKeys;
        }

        return this;
    }

    /// <summary>
    /// Rejects a blank user or password before anything is changed; otherwise it works like the
    /// Credentials overload, sharing one RawKeys instance across the bodies present now.
    /// </summary>
    public RawApiPayloadBuilder AddCredentialsToAll(string user, string password)
    {
        if (string.IsNullOrWhiteSpace(user))
        {
            throw new ArgumentException("Username can't be null or empty");
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            throw new ArgumentException("Password can't be null or empty");
        }

        var rawKeys = new RawKeys();
        rawKeys.Add("Name", user);
        rawKeys.Add("Password", password);

        foreach (var rawBody in m_Payload.Bodies)
        {
            rawBody.Metadata.Credentials = rawKeys;
        }

        return this;
    }

    /// <summary>
    /// Returns the builder's own payload object rather than a copy, so further builder calls still
    /// change what the caller received.
    /// </summary>
    public RawPayload Build()
    {
        return m_Payload;
    }

    /// <summary>
    /// Writes the current payload straight through a WriteContext over the given content; calling
    /// Build first is not needed.
    /// </summary>
    public void Serialize(IContent content)
    {
        var writeContext = new WriteContext(content);
        m_Payload.WriteTo(writeContext);
    }

    /// <summary>
    /// Appends each pair to target in order. With checkIdKeys set, the first pair whose IsId is
    /// false throws, but pairs before it have already been added, so target can be left partly
    /// filled.
    /// </summary>
    private static void AddKeysInternal(RawKeys target, IEnumerable<KeyValuePair> keyList, bool checkIdKeys = false)
    {
        foreach (var keyValuePair in keyList)
        {
            if (checkIdKeys && !keyValuePair.IsId)
            {
                throw new ArgumentException($"Tried to add Non-IdKey as IdKey. {keyValuePair}");
            }

            target.Add(keyValuePair.Key, keyValuePair.Value);
        }
    }


    #region Body

    /// <summary>
    /// Edits one body that is already in the parent payload's list; it chooses the body's metadata
    /// kind and its raw data.
    /// </summary>
    public class RawApiBodyBuilder
    {
        private readonly RawApiPayloadBuilder m_Parent;
        private readonly RawBody m_Body;

        public RawApiBodyBuilder(RawApiPayloadBuilder parent, RawBody body)
        {
            m_Parent = parent;
            m_Body = body;
        }

        #region GetData

        /// <summary>
        /// Fixes the payload kind to GetData before touching the body, so a clash throws and leaves
        /// the body's metadata unchanged. New metadata starts in Full mode and replaces any
        /// metadata the body already had.
        /// </summary>
        public RawApiGetDataRequestBuilder AddGetDataRequestMetadata()
        {
            m_Parent.Type = PayloadType.GetData;

            var getDataRequest = new GetDataRequest
                                 {
                                     Mode = GetDataRequest.GetMode.Full
                                 };

            m_Body.Metadata = getDataRequest;

            return new RawApiGetDataRequestBuilder(this, getDataRequest);
        }

        /// <summary>
        /// Same kind check as the parameterless overload, but installs the caller's request
        /// unchanged, without forcing Full mode, and stays on the body builder.
        /// </summary>
        public RawApiBodyBuilder AddGetDataRequestMetadata(GetDataRequest getDataRequest)
        {
            m_Parent.Type = PayloadType.GetData;
            m_Body.Metadata = getDataRequest;
            return this;
        }

        #endregion

        #region Raw Data

        /// <summary>
        /// Gives the body a fresh RawData each call, so a second call drops the records added
        /// through the first one.
        /// </summary>
        public RawApiRawDataBuilder AddRawData()
        {
            m_Body.Data = new RawData();

            return new RawApiRawDataBuilder(this, m_Body.Data);
        }

        #endregion

        #region SaveData

        /// <summary>
        /// Fixes the payload kind to SaveData before touching the body, so a clash throws with the
        /// body left as it was. New metadata starts in Strict mode and replaces earlier metadata.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddSaveDataRequestMetadata()
        {
            m_Parent.Type = PayloadType.SaveData;

            var saveDataRequest = new SaveDataRequest
                                  {
                                      Mode = SaveDataRequest.SaveMode.Strict
                                  };

            m_Body.Metadata = saveDataRequest;

            return new RawApiSaveDataRequestBuilder(this, saveDataRequest);
        }

        /// <summary>
        /// Kind check as above, then the caller's request is used as is, keeping whatever mode it
        /// carries.
        /// </summary>
        public RawApiBodyBuilder AddSaveDataRequestMetadata(SaveDataRequest saveDataRequest)
        {
            m_Parent.Type = PayloadType.SaveData;
            m_Body.Metadata = saveDataRequest;
            return this;
        }

        #endregion

        public RawApiPayloadBuilder Done()
        {
            return m_Parent;
        }
    }

    #endregion

    #region RawApiSaveDataRequestBuilder

    /// <summary>
    /// Fills in the SaveData metadata that is already attached to a body; every change lands on
    /// that shared request object.
    /// </summary>
    public class RawApiSaveDataRequestBuilder
    {
        private readonly RawApiBodyBuilder m_Parent;
        private readonly SaveDataRequest m_Request;

        public RawApiSaveDataRequestBuilder(RawApiBodyBuilder parent, SaveDataRequest request)
        {
            m_Parent = parent;
            m_Request = request;
        }

        /// <summary>
        /// Blank names or passwords throw before the credential keys are created. Both entries are
        /// appended to any credentials already present rather than replacing them.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddCredentials(string user, string password)
        {
            if (string.IsNullOrWhiteSpace(user))
            {
                throw new ArgumentException("Username can't be null or empty");
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException("Password can't be null or empty");
            }

            m_Request.Credentials ??= new RawKeys();
            m_Request.Credentials.Add("Name", user);
            m_Request.Credentials.Add("Password", password);
            return this;
        }

        /// <summary>
        /// Same appending as the string overload, but the name and password are taken from
        /// credentials without the blank checks.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddCredentials(Credentials credentials)
        {
            m_Request.Credentials ??= new RawKeys();
            m_Request.Credentials.Add("Name", credentials.Name);
            m_Request.Credentials.Add("Password", credentials.Password);
            return this;
        }

        public RawApiSaveDataRequestBuilder AddInterval(TimeSpan interval)
        {
            m_Request.Interval = interval;
            return this;
        }
            
        public RawApiSaveDataRequestBuilder AddIntervalFromSeconds(double seconds)
        {
            m_Request.Interval = TimeSpan.FromSeconds(seconds);
            return this;
        }
        #region IdKeys

        /// <summary>
        /// An empty list returns early and leaves IdKeys untouched, not even created. Otherwise
        /// pairs are appended to the existing IdKeys, and by default each pair must report IsId.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddIdKeys(List<KeyValuePair> idKeyList, bool checkIdKeys = true)
        {
            if (idKeyList?.Count == 0)
            {
                return this;
            }

            m_Request.IdKeys ??= new RawKeys();
            AddKeysInternal(m_Request.IdKeys, idKeyList, checkIdKeys);
            return this;
        }

        /// <summary>
        /// Unlike the list overload, this replaces IdKeys with the given object instead of
        /// appending; only an empty collection leaves the current IdKeys in place.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddIdKeys(RawKeys idKeys)
        {
            if (idKeys?.Count == 0)
            {
                return this;
            }

            m_Request.IdKeys = idKeys;
            return this;
        }

        public RawApiSaveDataRequestBuilder AddIdKey(string key, string value)
        {
            m_Request.IdKeys ??= new RawKeys();
            m_Request.IdKeys.Add(key, value);

            return this;
        }

        /// <summary>
        /// With the check on by default, a pair whose IsId is false throws before anything is
        /// added; passing false lets any pair through.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddIdKey(KeyValuePair idKey, bool checkIdKey = true)
        {
            if (checkIdKey && !idKey.IsId)
            {
                throw new ArgumentException($"Tried to add Non-IdKey as IdKey. {idKey}");
            }

            return AddIdKey(idKey.Key, idKey.Value);
        }

        #endregion

        #region Keys

        /// <summary>
        /// An empty list is skipped; other pairs are appended with no IsId check, because
        /// AddKeysInternal is called with its flag off.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddKeys(List<KeyValuePair> keyList)
        {
            if (keyList?.Count == 0)
            {
                return this;
            }

            m_Request.Keys ??= new RawKeys();
            AddKeysInternal(m_Request.Keys, keyList);

            return this;
        }

        /// <summary>
        /// Replaces Keys wholesale, except that an empty collection is ignored.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddKeys(RawKeys keys)
        {
            if (keys?.Count == 0)
            {
                return this;
            }

            m_Request.Keys = keys;

            return this;
        }

        public RawApiSaveDataRequestBuilder AddKey(string key, string value)
        {
            m_Request.Keys ??= new RawKeys();
            m_Request.Keys.Add(key, value);

            return this;
        }

        /// <summary>
        /// The check is off by default here, the reverse of AddIdKey, so ordinary keys pass unless
        /// the caller asks for the IsId check.
        /// </summary>
        public RawApiSaveDataRequestBuilder AddKey(KeyValuePair idKey, bool checkIdKey = false)
        {
            if (checkIdKey && !idKey.IsId)
            {
                throw new ArgumentException($"Tried to add Non-IdKey as IdKey. {idKey}");
            }

            return AddKey(idKey.Key, idKey.Value);
        }

        #endregion

        public RawApiSaveDataRequestBuilder SetMode(SaveDataRequest.SaveMode mode)
        {
            m_Request.Mode = mode;
            return this;
        }

        public RawApiBodyBuilder Done()
        {
            return m_Parent;
        }
    }

    #endregion

    #region RawApiGetDataRequestBuilder

    /// <summary>
    /// Fills in the GetData metadata already attached to a body; every setter writes straight to
    /// that request and returns the same builder.
    /// </summary>
    public class RawApiGetDataRequestBuilder
    {
        private readonly RawApiBodyBuilder m_Parent;
        private readonly GetDataRequest m_Request;

        public RawApiGetDataRequestBuilder(RawApiBodyBuilder parent, GetDataRequest request)
        {
            m_Parent = parent;
            m_Request = request;
        }

        /// <summary>
        /// Accepts user and password as given, without the blank checks of the SaveData overload,
        /// and appends both entries to any existing credentials.
        /// </summary>
        public RawApiGetDataRequestBuilder AddCredentials(string user, string password)
        {
            m_Request.Credentials ??= new RawKeys();
            m_Request.Credentials.Add("Name", user);
            m_Request.Credentials.Add("Password", password);
            return this;
        }

        public RawApiGetDataRequestBuilder AddCredentials(Credentials credentials)
        {
            m_Request.Credentials ??= new RawKeys();
            m_Request.Credentials.Add("Name", credentials.Name);
            m_Request.Credentials.Add("Password", credentials.Password);
            return this;
        }

        public RawApiGetDataRequestBuilder SetGetMode(GetDataRequest.GetMode mode)
        {
            m_Request.Mode = mode;
            return this;
        }

        public RawApiGetDataRequestBuilder SetFrom(DateTime from)
        {
            m_Request.From = from;
            return this;
        }

        public RawApiGetDataRequestBuilder SetTo(DateTime to)
        {
            m_Request.To = to;
            return this;
        }

        public RawApiGetDataRequestBuilder SetTimeFormat(GetDataRequest.GetTimeFormat timeFormat)
        {
            m_Request.TimeFormat = timeFormat;
            return this;
        }

        public RawApiGetDataRequestBuilder SetValueCount(long valueCount)
        {
            m_Request.ValueCount = valueCount;
            return this;
        }

        public RawApiGetDataRequestBuilder SetValueOffset(long valueOffset)
        {
            m_Request.ValueOffset = valueOffset;
            return this;
        }

        public RawApiGetDataRequestBuilder SetVariableCount(long variableCount)
        {
            m_Request.VariableCount = variableCount;
            return this;
        }

        public RawApiGetDataRequestBuilder SetVariableOffset(long variableOffset)
        {
            m_Request.VariableOffset = variableOffset;
            return this;
        }

        public RawApiBodyBuilder Done()
        {
            return m_Parent;
        }
    }

    #endregion

    #region RawApiRawDataBuilder

    /// <summary>
    /// Adds records to the RawData that the body builder just attached to its body.
    /// </summary>
    public class RawApiRawDataBuilder
    {
        private readonly RawApiBodyBuilder m_Parent;
        private readonly RawData m_Data;

        public RawApiRawDataBuilder(RawApiBodyBuilder parent, RawData data)
        {
            m_Parent = parent;
            m_Data = data;
        }

        /// <summary>
        /// Creates the record list on first use, appends an empty record at once and returns a
        /// builder over that record, so the record's position is set by call order.
        /// </summary>
        public RawApiRawRecordBuilder AddRecord()
        {
            RawRecord rawRecord;

            m_Data.Records ??= new List<RawRecord>();
            rawRecord = new RawRecord();
            m_Data.Records.Add(rawRecord);

            return new RawApiRawRecordBuilder(this, rawRecord);
        }

        public RawApiRawDataBuilder AddRecord(RawRecord rawRecord)
        {
            m_Data.Records ??= new List<RawRecord>();
            m_Data.Records.Add(rawRecord);
            return this;
        }

        public RawApiBodyBuilder Done()
        {
            return m_Parent;
        }
    }

    #endregion

    #region RawApiRawRecordBuilder

    /// <summary>
    /// Edits one record that is already in the raw data's list; keys, interval, value type and
    /// values all go straight to that record.
    /// </summary>
    public class RawApiRawRecordBuilder
    {
        private readonly RawApiRawDataBuilder m_Parent;
        private readonly RawRecord m_Record;

        public RawApiRawRecordBuilder(RawApiRawDataBuilder parent, RawRecord record)
        {
            m_Parent = parent;
            m_Record = record;
        }

        #region IdKeys

        #region Interval

        public RawApiRawRecordBuilder AddInterval(TimeSpan interval)
        {
            m_Record.Interval = interval;
            return this;
        }
        #endregion

        /// <summary>
        /// Appends to any existing IdKeys; the IsId check is on by default, and a failing pair
        /// leaves the pairs before it added.
        /// </summary>
        public RawApiRawRecordBuilder AddIdKeys(IEnumerable<KeyValuePair> idKeyList, bool checkIdKeys = true)
        {
            m_Record.IdKeys ??= new RawKeys();
            AddKeysInternal(m_Record.IdKeys, idKeyList, checkIdKeys);
            return this;
        }

        /// <summary>
        /// Replaces IdKeys outright; unlike the request builder there is no empty check, so an
        /// empty collection replaces the current keys as well.
        /// </summary>
        public RawApiRawRecordBuilder AddIdKeys(RawKeys idKeys)
        {
            m_Record.IdKeys = idKeys;
            return this;
        }

        public RawApiRawRecordBuilder AddIdKey(string key, string value)
        {
            m_Record.IdKeys ??= new RawKeys();
            m_Record.IdKeys.Add(key, value);

            return this;
        }

        public RawApiRawRecordBuilder AddIdKey(KeyValuePair idKey, bool checkIdKey = true)
        {
            if (checkIdKey && !idKey.IsId)
            {
                throw new ArgumentException($"Tried to add Non-IdKey as IdKey. {idKey}");
            }

            return AddIdKey(idKey.Key, idKey.Value);
        }

        #endregion

        #region Keys

        /// <summary>
        /// Appends pairs with no IsId check and, unlike the request builder, no early return for an
        /// empty sequence, so Keys is always created.
        /// </summary>
        public RawApiRawRecordBuilder AddKeys(IEnumerable<KeyValuePair> keyList)
        {
            m_Record.Keys ??= new RawKeys();
            AddKeysInternal(m_Record.Keys, keyList);

            return this;
        }

        public RawApiRawRecordBuilder AddKeys(RawKeys keys)
        {
            m_Record.Keys = keys;

            return this;
        }

        public RawApiRawRecordBuilder AddKey(string key, string value)
        {
            m_Record.Keys ??= new RawKeys();
            m_Record.Keys.Add(key, value);

            return this;
        }

        public RawApiRawRecordBuilder AddKey(KeyValuePair idKey, bool checkIdKey = false)
        {
            if (checkIdKey && !idKey.IsId)
            {
                throw new ArgumentException($"Tried to add Non-IdKey as IdKey. {idKey}");
            }

            return AddKey(idKey.Key, idKey.Value);
        }

        #endregion

        #region Interval

        public RawApiRawRecordBuilder AddIntervalFromSeconds(double seconds)
        {
            m_Record.Interval = TimeSpan.FromSeconds(seconds);
            return this;
        }

        /// <summary>
        /// The record type is copied into values created or added after this call, so set it before
        /// adding values; values already in the list keep their own type.
        /// </summary>
        public RawApiRawRecordBuilder SetValueType(RawValueType rawValueType)
        {
            m_Record.Type = rawValueType;
            return this;
        }

        /// <summary>
        /// Converts the history type to the raw enum through RawApiHelper before storing it on the
        /// record.
        /// </summary>
        public RawApiRawRecordBuilder SetValueType(HistoryValueType valueType)
        {
            m_Record.Type = RawApiHelper.ConvertToRawValueType(valueType);
            return this;
        }
        

        #endregion

        #region Values

        /// <summary>
        /// Replaces the whole value list with the caller's list, dropping values added earlier.
        /// </summary>
        public RawApiRawRecordBuilder AddValues(IList<RawValue> values)
        {
            m_Record.Values = values;
            return this;
        }

        /// <summary>
        /// Appends each record through MapToRawValue directly, without the type and GoodThrough
        /// defaults that the single ValueRecord overload fills in.
        /// </summary>
        public RawApiRawRecordBuilder AddValues(IEnumerable<ValueRecord> valueRecords)
        {
            m_Record.Values ??= new List<RawValue>();
            foreach (var valueRecord in valueRecords)
            {
                m_Record.Values.Add(RawApiHelper.MapToRawValue(valueRecord));
            }

            return this;
        }

        /// <summary>
        /// Appends a new empty value right away and copies the record's type into it when the
        /// record has one, so a value added before SetValueType on the record stays untyped unless
        /// set on the value itself.
        /// </summary>
        public RawApiValueBuilder AddValue()
        {
            m_Record.Values ??= new List<RawValue>();

            var rawValue = new RawValue();

            if (m_Record.Type != RawValueType.None)
            {
                rawValue.Type = m_Record.Type;
            }

            m_Record.Values.Add(rawValue);
            return new RawApiValueBuilder(this, rawValue);
        }

        /// <summary>
        /// Fills gaps before appending: an unset type takes the record's type, and a default
        /// GoodThrough takes the timestamp, e.g. a value stamped 10:00 with no GoodThrough ends up
        /// good through 10:00.
        /// </summary>
        public RawApiRawRecordBuilder AddValue(RawValue value)
        {
            if (value.Type == RawValueType.None && m_Record.Type != RawValueType.None)
            {
                value.Type = m_Record.Type;
            }

            if (RawApiHelper.IsDateTimeDefaultValue(value.GoodThrough))
            {
                value.GoodThrough = value.Timestamp;
            }

            m_Record.Values ??= new List<RawValue>();
            m_Record.Values.Add(value);
            return this;
        }

        /// <summary>
        /// Fills in the history type from the record type and a default GoodThrough from
        /// UtcTimeStamp on value, then appends the mapped result.
        /// </summary>
        public RawApiRawRecordBuilder AddValue(ValueRecord value)
        {
            if (value.HistoryValueType == HistoryValueType.NotDefined && m_Record.Type != RawValueType.None)
            {
                value.HistoryValueType = RawApiHelper.ConvertToHistoryValueType(m_Record.Type);
            }

            if (RawApiHelper.IsDateTimeDefaultValue(value.GoodThrough))
            {
                value.GoodThrough = value.UtcTimeStamp;
            }

            m_Record.Values ??= new List<RawValue>();
            m_Record.Values.Add(RawApiHelper.MapToRawValue(value));

            return this;
        }

        #endregion

        public RawApiRawDataBuilder Done()
        {
            return m_Parent;
        }
    }

    #endregion

    #region RawApiValueBuilder

    /// <summary>
    /// Builder to ease adding RawValue's
    /// </summary>
    public class RawApiValueBuilder
    {
        /// <summary>
        /// Record builder that created this value; Done returns to it and Next asks it for the next
        /// value.
        /// </summary>
        private readonly RawApiRawRecordBuilder m_Parent;

        /// <summary>
        /// RawValue to which will be added stuff by this builder.
        /// </summary>
        private readonly RawValue m_Value;

        public RawApiValueBuilder(RawApiRawRecordBuilder parent, RawValue value)
        {
            m_Parent = parent;
            m_Value = value;
        }

        /// <summary>
        /// GoodThrough follows the timestamp only while it is still default. Stamping 10:00 then
        /// 11:00 leaves GoodThrough at 10:00, and calling SetGoodThrough first keeps that explicit
        /// value.
        /// </summary>
        public RawApiValueBuilder SetTimestamp(DateTime timestamp)
        {
            m_Value.Timestamp = timestamp;

            if (RawApiHelper.IsDateTimeDefaultValue(m_Value.GoodThrough))
            {
                m_Value.GoodThrough = m_Value.Timestamp;
            }

            return this;
        }

        public RawApiValueBuilder SetValueType(RawValueType rawValueType)
        {
            m_Value.Type = rawValueType;
            return this;
        }

        public RawApiValueBuilder SetValueType(HistoryValueType valueType)
        {
            m_Value.Type = RawApiHelper.ConvertToRawValueType(valueType);
            return this;
        }

        public RawApiValueBuilder SetValue(object value)
        {
            m_Value.Value = value;
            return this;
        }

        /// <summary>
        /// Stores the plain value extracted by ValueRecordHelper, not the ValueRecord itself; the
        /// value's type is not changed.
        /// </summary>
        public RawApiValueBuilder SetValue(ValueRecord valueRecord)
        {
            m_Value.Value = ValueRecordHelper.GetValue(valueRecord);
            return this;
        }

        /// <summary>
        /// Called after SetTimestamp it overrides the GoodThrough copied from the timestamp; called
        /// before it, the timestamp no longer touches it.
        /// </summary>
        public RawApiValueBuilder SetGoodThrough(DateTime goodThrough)
        {
            m_Value.GoodThrough = goodThrough;
            return this;
        }

        public RawApiRawRecordBuilder Done()
        {
            return m_Parent;
        }

        /// <summary>
        /// Appends another value to the same record through the parent, which applies the record's
        /// type again, and returns a builder for that new value.
        /// </summary>
        public RawApiValueBuilder Next()
        {
            return m_Parent.AddValue();
        }
    }

    #endregion
}
