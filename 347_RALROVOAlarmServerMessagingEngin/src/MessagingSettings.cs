using System;
using System.ComponentModel;
using System.Net;
using RALROVO.Core.Configuration;
using System.Linq;
namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// <para>A collection of settings that define this engine name. all these settings can be (or maybe) redefined in the application file of the engine. after initialization you are allowed to change the values here, the engine will use this new values</para>
    /// <para>by default the <see cref="MessagingSettings"/> are loaded from the app.settings system (by the <see cref="AppSettingsGetter"/>). after this step you are allowed to change each value, but not recommended, because this is direct access to the engine core. remember all things being done by the engine works asynchronously! so changing these values after engine initialization doesn't guarantee that the changed value will take an effect ever, or it will work different from expected. however if you know what you are doing - you are very welcome)</para>
    /// </summary>
    public static class MessagingSettings
    {
        /// <summary>
        /// <para>(app.settings key - <b>defineWcfChannel</b>). whether the engine should setup a WCF channel to proxy every other channel.</para>
        /// <para>this opens up the great possibilities to look on a message channels from outside this engine</para>
        /// </summary>
        public static bool DefineWcfChannel
        {
            // A value set here wins over the app.settings key; setting it back to null is
            // impossible through this property, so once assigned the config file is never
            // consulted again for this key.
            get { return ResolveValue(m_DefinceWcfChannel, false, "defineWcfChannel"); }
            set { m_DefinceWcfChannel = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defineTestChannel</b>). whether the engine should setup test channels to replace every other channel. (so they actually would be BELOW the corresponding channels)</para>
        /// <para>this opens up the ability to work with a enmasse of channels. 2 channel types are defined: test channel, that just remembers everything that has been sent (and allows manual injection of received messages), and dummy channel, that imitates the device channel with the notable latency</para>
        /// </summary>
        public static bool DefineTestChannel
        {
            get { return ResolveValue(m_DefinceTestChannel, false, "defineTestChannel"); }
            set { m_DefinceTestChannel = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>testChannelLatency</b>). a [timespan] value. this defines what latency will the dummy test channel imitate.</para>
        /// </summary>
        public static TimeSpan TestChannelLatency
        {
            // Parsed with the TimeSpan converter in invariant culture, so the config text must use
            // the "hh:mm:ss" form, e.g. "00:00:02" for two seconds; a bare "2" is read as two
            // days.
            get { return ResolveValue(m_TestChannelLatency, TimeSpan.FromSeconds(1d), "testChannelLatency"); }
            set { m_TestChannelLatency = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>testChannelReceiveRate</b>). a [double] value - the actual receive rate is defined here 1/this value.</para>
        /// <para>this defines the rate that the dummy test channel will have to receive an incoming message. if 0 is assigned, then the receive function is not imitated and won't ever receive anything</para>
        /// </summary>
        public static double TestChannelReceiveRate
        {
            // With the documented 1/value rule, a setting of 4 gives a receive rate of 0.25; the
            // default 0 switches imitated receiving off.
            get { return ResolveValue(m_TestChannelReceiveRate, 0d, "testChannelReceiveRate"); }
            set { m_TestChannelReceiveRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>persistActivitiesGuid</b>). a boolean value.</para>
        /// <para>this defines whether the engine should save an activities mapping table that it builds to a file or not - so the persistence is implemented</para>
        /// <para>by default this mechanism contradicts!!! the native design of this engine, since files can be itself manipulated at any time and result will be not as expected.</para>
        /// </summary>
        public static bool PersistActivitiesGuid
        {
            get { return ResolveValue(m_PersistActivitiesGuid, false, "persistActivitiesGuid"); }
            set { m_PersistActivitiesGuid = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>persistActivitiesRate</b>). a [timespan] value. this defines rate of saving the file. by default each 30 seconds</para>
        /// </summary>
        public static TimeSpan PersistActivitiesGuidRate
        {
            // Note the app.settings key is "persistActivitiesRate", not the property name.
            get { return ResolveValue(m_PersistActivitiesGuidRate, TimeSpan.FromSeconds(30d), "persistActivitiesRate"); }
            set { m_PersistActivitiesGuidRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>activityGuidFile</b>). a [string] value. this defines name of the file that mentioned activities persistence will use</para>
        /// </summary>
        public static string ActivityGuidFile
        {
            // String is a class, so this goes through the reference-type overload, which throws
            // when no string converter exists instead of falling back.
            get { return ResolveValue(m_ActivityGuidFile, "guidActivities.xml", "activityGuidFile"); }
            set => m_ActivityGuidFile = value;
        }
        /// <summary>
        /// <para>(app.settings key - <b>persistStateRate</b>). a [timespan] value. this defines the rate at which the main engine state will be written to the database. by default each 30 seconds.</para>
        /// </summary>
        public static TimeSpan PersistStateRate
        {
            get { return ResolveValue(m_PersistStateRate, TimeSpan.FromSeconds(30d), "persistStateRate"); }
            set { m_PersistStateRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>asChangeCheckRate</b>). a [timespan] value. this defines the rate at which the engine system will check for changes in the Alarm Server Config.  by default each 30 seconds</para>
        /// </summary>
        public static TimeSpan AsConfigChangeCheckRate
        {
            get { return ResolveValue(m_AsConfigChangeCheckRate, TimeSpan.FromSeconds(30d), "asChangeCheckRate"); }
            set { m_AsConfigChangeCheckRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>msgChangeCheckRate</b>). a [timespan] value. this defines the rate at which the engine system will check for changes in its configuration file. by default each 30 seconds</para>
        /// </summary>
        public static TimeSpan MsgConfigChangeCheckRate
        {
            get { return ResolveValue(m_MsgConfigChangeCheckRate, TimeSpan.FromSeconds(30d), "msgChangeCheckRate"); }
            set { m_MsgConfigChangeCheckRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmCheckRate</b>). a [timespan] value. this defines the rate at which the default GSM channel will check for changes in its configuration file. by default each 30 seconds</para>
        /// <para>descibed here, because this is a configuration file value for this engine, also because this channel is proxied from the alarm server</para>
        /// </summary>
        public static TimeSpan DefaultGsmChannelCheckRate
        {
            get { return ResolveValue(m_DefaultGsmChannelCheckRate, TimeSpan.FromSeconds(30d), "defaultGsmCheckRate"); }
            set { m_DefaultGsmChannelCheckRate = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmInitTimeout</b>). a [timespan] value. this defines the default init timeout. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmInitTimeout
        {
            get { return ResolveValue(m_DefaultGsmInitTimeout, TimeSpan.FromSeconds(1d), "defaultGsmInitTimeout"); }
            set { m_DefaultGsmInitTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmPinTimeout</b>). a [timespan] value. this defines the default pin enter timeout. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmPinTimeout
        {
            get { return ResolveValue(m_DefaultGsmPinTimeout, TimeSpan.FromSeconds(1d), "defaultGsmPinTimeout"); }
            set { m_DefaultGsmPinTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmGenericTimeout</b>). a [timespan] value. this defines the default timeout of most of the other GSM operations that have no specific timeouts. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmGenericTimeout
        {
            get { return ResolveValue(m_DefaultGsmGenericTimeout, TimeSpan.FromSeconds(1d), "defaultGsmGenericTimeout"); }
            set { m_DefaultGsmGenericTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmCleanupTimeout</b>). a [timespan] value. this defines the default timeout of the cleanup operation that the GSM channel does whenever it is stopping. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmCleanupTimeout
        {
            get { return ResolveValue(m_DefaultGsmCleanupTimeout, TimeSpan.FromSeconds(1d), "defaultGsmCleanupTimeout"); }
            set { m_DefaultGsmCleanupTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmSendTimeout</b>). a [timespan] value. this defines the default timeout of the GSM message sending operation that the GSM channel does whenever it is triggered or per interval. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmSendTimeout
        {
            get { return ResolveValue(m_DefaultGsmSendTimeout, TimeSpan.FromSeconds(1d), "defaultGsmSendTimeout"); }
            set { m_DefaultGsmSendTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmReadTimeout</b>). a [timespan] value. this defines the default timeout of the GSM message reading operation that the GSM channel does each interval. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmReadTimeout
        {
            get { return ResolveValue(m_DefaultGsmReadTimeout, TimeSpan.FromSeconds(1d), "defaultGsmReadTimeout"); }
            set { m_DefaultGsmReadTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmDeleteTimeout</b>). a [timespan] value. this defines the default timeout of the GSM message deleting operation that the GSM procedure of channel does each interval (in case mentioned option enabled). by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmDeleteTimeout
        {
            get { return ResolveValue(m_DefaultGsmDeleteTimeout, TimeSpan.FromSeconds(1d), "defaultGsmDeleteTimeout"); }
            set { m_DefaultGsmDeleteTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmPortReadTimeout</b>). a [timespan] value. this defines the default timeout of the port as the stream read operation. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmPortReadTimeout
        {
            get { return ResolveValue(m_DefaultGsmPortReadTimeout, TimeSpan.FromSeconds(1d), "defaultGsmPortReadTimeout"); }
            set { m_DefaultGsmPortReadTimeout = value; }
        }
        /// <summary>
        /// <para>(app.settings key - <b>defaultGsmPortWriteTimeout</b>). a [timespan] value. this defines the default timeout of the port as the stream write operation. by default the 1 second value is used.</para>
        /// </summary>
        public static TimeSpan DefaultGsmPortWriteTimeout
        {
            get { return ResolveValue(m_DefaultGsmPortWriteTimeout, TimeSpan.FromSeconds(1d), "defaultGsmPortWriteTimeout"); }
            set { m_DefaultGsmPortWriteTimeout = value; }
        }
        /// <summary>
        /// the value setter must always be specified. it can be null (to indicate not specified). if no value is specified - the app.settings are used instead. if there is no such key - keep using the default value
        /// </summary>
        /// <param name="setVal">the value, that set by some operator</param>
        /// <param name="defVal">the value, that used by default (if the value is not set by an operator and not exists in an app.setting)</param>
        /// <param name="appsetKey">a key in the app.settings</param>
        private static T ResolveValue<T>(T? setVal, T defVal, string appsetKey) where T : struct
        {
            // The getter re-reads app.settings on every call while nothing is set, so edits to the
            // config can change the result between reads; no value is cached.
            var vv = setVal;
            if (!setVal.HasValue)
            {
                // A missing key yields null, which selects the default; an empty value is passed
                // on to the converter.
                string val = AppSettingsGetter.GetString( appsetKey, null);
                if (val == null)
                {
                    vv = defVal;
                }
                else
                {
                    TypeConverter t = TypeDescriptor.GetConverter(typeof(T));
                    try
                    {
                        // If the converter cannot read strings, vv stays null and the Value access
                        // below throws InvalidOperationException rather than using the default.
                        if (t.CanConvertFrom(typeof(string)))
                        {
                            // Any parse failure, e.g. "abc" for a bool, is caught below, logged,
                            // and replaced by the default.
                            vv = (T)t.ConvertFromInvariantString(val);
                        }
                    }
                    catch (Exception)
                    {
                        MessagingEngineTrace.LogError("settings", $"an error occured during parsing of ({appsetKey}) engine parameter. Default value ({defVal}) is used");
                        vv = defVal;
                    }
                }
            }
            return vv.Value;
        }
        /// <summary>
        /// Reference-type variant: only NotSupportedException is caught, so other converter
        /// exceptions reach the caller of the property.
        /// </summary>
        private static T ResolveValue<T>(T setVal, T defVal, string appsetKey) where T : class
        {
            var vv = setVal;
            if (setVal == null)
            {
                string val = AppSettingsGetter.GetString( appsetKey, null);
                if (val == null)
                {
                    vv = defVal;
                }
                else
                {
                    TypeConverter t = TypeDescriptor.GetConverter(typeof(T));
                    if (t.CanConvertFrom(typeof(string)))
                    {
                        try
                        {
                            vv = (T)t.ConvertFromInvariantString(val);
                        }
                        catch (NotSupportedException)
                        {
                            MessagingEngineTrace.LogError("settings", $"an error occured during parsing of ({appsetKey}) engine parameter. Default value ({defVal}) is used");
                            vv = defVal;
                        }
                    }
                    else
                    {
                        // Reached when the type has no string converter; the caller gets an
                        // exception with no message instead of the default.
                        throw new ApplicationException();
                    }
                }
            }
            return vv;
        }
        /// <summary>
        /// Variant with a caller-supplied parser; whatever conv returns is used as is, and its
        /// exceptions are not caught here.
        /// </summary>
        private static T ResolveValue<T>(T setVal, T defVal, string appsetKey, Converter<string, T> conv) where T : class
        {
            var vv = setVal;
            if (setVal == null)
            {
                string val = AppSettingsGetter.GetString( appsetKey, null);
                if (val == null)
                {
                    vv = defVal;
                }
                else
                {
                    vv = conv(val);
                }
            }
            return vv;
        }
        /// <summary>
        /// Null in each backing field means "not set by an operator", which lets ResolveValue fall
        /// through to app.settings and then the default.
        /// </summary>
        private static double? m_TestChannelReceiveRate = null;
        private static bool? m_DefinceWcfChannel = null;
        private static bool? m_DefinceTestChannel = null;
        private static bool? m_PersistActivitiesGuid = null;
        private static string m_ActivityGuidFile = null;
        private static TimeSpan? m_PersistActivitiesGuidRate = null;
        private static TimeSpan? m_PersistStateRate = null;
        private static TimeSpan? m_AsConfigChangeCheckRate = null;
        private static TimeSpan? m_MsgConfigChangeCheckRate = null;
        private static TimeSpan? m_DefaultGsmChannelCheckRate = null;
        private static TimeSpan? m_DefaultGsmPinTimeout = null;
        private static TimeSpan? m_DefaultGsmGenericTimeout = null;
        private static TimeSpan? m_DefaultGsmCleanupTimeout = null;
        private static TimeSpan? m_DefaultGsmInitTimeout = null;
        private static TimeSpan? m_DefaultGsmSendTimeout = null;
        private static TimeSpan? m_DefaultGsmReadTimeout = null;
        private static TimeSpan? m_DefaultGsmDeleteTimeout = null;
        private static TimeSpan? m_DefaultGsmPortReadTimeout = null;
        private static TimeSpan? m_DefaultGsmPortWriteTimeout = null;
        private static TimeSpan? m_TestChannelLatency = null;
        /// <summary>
        /// An unparsable address becomes IPAddress.Any instead of failing.
        /// </summary>
        static Converter<string, IPAddress> m_IPConv = (x) => { if (!IPAddress.TryParse(x, out IPAddress ipv)) ipv = IPAddress.Any; return ipv; };
    }
}
