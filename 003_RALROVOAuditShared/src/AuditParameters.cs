/*
 * Holds one list of audit parameters that can be read or written in four forms: a typed object
 * array, a PersistentParam array, a serialized persistent string and a serialized event-system
 * string. Each form has a cached value and a validity flag. A setter stores its form, marks it
 * valid and clears the other three flags. A getter calls its Update method, which rebuilds that
 * form from the first valid source and caches it, usually caching the typed array along the way,
 * with PersistentParamsConverter and EventSystemParamsConverter doing the conversions.
 * SetLoggerFactory hands loggers to both converters.
 */
namespace RALROVO.Audit.Shared
{
    using System;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    public class AuditParameters
    {
        /// <summary>
        /// Validity flags for the four cached forms below. A setter leaves exactly one flag true,
        /// and getters turn on more flags as forms are derived. A true flag with a null value means
        /// there was nothing to convert from.
        /// </summary>
        bool m_PersistentParametersValid = false;
        bool m_SerializedPersistentParametersValid = false;
        bool m_SerializedEventSystemParametersValid = false;
        bool m_TypedParametersValid = false;

        /// <summary>
        /// Each cached form counts only while its flag above is true; setters do not null out stale
        /// values, they only clear the flags so later reads skip them.
        /// </summary>
        PersistentParam[] m_PersistentParameters = null;
        string m_SerializedPersistentParameters = null;
        string m_SerializedEventSystemParameters = null;
        object[] m_TypedParameters = null;

        /// <summary>
        /// Static lock shared by every instance, so the factory and both converter loggers are
        /// replaced together in SetLoggerFactory.
        /// </summary>
        static object m_Lock = new object();
        static ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// Convert previously set Parameters to string (Event System parameters).
        /// In case of conversion error, an InvalidParameter is stored in place of the value.
        /// </summary>
        [JsonIgnore]
        public string SerializedEventSystemParameters
        {
            get
            {
                UpdateSerializedEventSystemParameters();
                return m_SerializedEventSystemParameters;
            }
            set
            {
                // Storing text here makes it the only valid source, and every other form is
                // rebuilt from it on its next read through EventSystemParamsConverter.Deserialize.
                m_SerializedEventSystemParameters = value;
                m_SerializedEventSystemParametersValid = true;
                m_PersistentParametersValid = false;
                m_SerializedPersistentParametersValid = false;
                m_TypedParametersValid = false;
            }
        }

        /// <summary>
        /// Convert previously set Parameters to PersistentParam[].
        /// </summary>
        [JsonProperty("pp")]
        public PersistentParam[] PersistentParameters
        {
            get
            {
                // This is the only property Json.NET writes (as "pp"), so serializing an instance
                // runs the conversion to PersistentParam[] from whichever form was set.
                UpdatePersistentParameters();
                return m_PersistentParameters;
            }
            set
            {
                // Json.NET calls this setter when reading "pp", so a deserialized instance starts
                // with the persistent array as its sole valid source.
                m_PersistentParameters = value;
                m_PersistentParametersValid = true;
                m_TypedParametersValid = false;
                m_SerializedPersistentParametersValid = false;
                m_SerializedEventSystemParametersValid = false;
            }
        }

        /// <summary>
        /// Left out of the JSON form; after deserialization it is recomputed from the "pp" array
        /// when first read.
        /// </summary>
        [JsonIgnore]
        public string SerializedPersistentParameters
        {
            get
            {
                UpdateSerializedPersistentParameters();
                return m_SerializedPersistentParameters;
            }
            set
            {
                m_SerializedPersistentParameters = value;
                m_SerializedPersistentParametersValid = true;
                m_TypedParametersValid = false;
                m_PersistentParametersValid = false;
                m_SerializedEventSystemParametersValid = false;
            }
        }

        [JsonIgnore]
        public object[] TypedParameters
        {
            get
            {
                // When the typed form was set directly, the getter returns the same array
                // reference, so later changes to its elements are not reflected in other forms
                // that were already cached.
                UpdateTypedParameters();
                return m_TypedParameters;
            }
            set
            {
                m_TypedParameters = value;
                m_TypedParametersValid = true;
                m_PersistentParametersValid = false;
                m_SerializedPersistentParametersValid = false;
                m_SerializedEventSystemParametersValid = false;
            }
        }

        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            // Passing null clears both converter loggers, because the null-conditional skips
            // CreateLogger and assigns null.
            lock(m_Lock)
            {
                m_LoggerFactory = loggerFactory;
                PersistentParamsConverter.Logger = loggerFactory?.CreateLogger("PersistentParamsConverter");
                EventSystemParamsConverter.Logger = loggerFactory?.CreateLogger("EventSystemParamsConverter");
            }
        }

        /// <summary>
        /// Because of params, Create_FromTypedParameters(1, "a") gives a two-element array and a
        /// call with no arguments gives an empty one, which EventSystemParamsConverter.Serialize
        /// turns into null.
        /// </summary>
        public static AuditParameters Create_FromTypedParameters(params object[] parameters)
        {
            return new AuditParameters {TypedParameters = parameters};
        }

        public static AuditParameters Create_FromSerializedPersistentParameters(string parameters)
        {
            return new AuditParameters {SerializedPersistentParameters = parameters};
        }

        public static AuditParameters Create_FromPersistentParameters(PersistentParam[] parameters)
        {
            return new AuditParameters {PersistentParameters = parameters};
        }

        public static AuditParameters Create_FromSerializedEventSystemParameters(string parameters)
        {
            return new AuditParameters {SerializedEventSystemParameters = parameters};
        }

        private void UpdateSerializedEventSystemParameters()
        {
            if (m_SerializedEventSystemParametersValid == true)
            {
                return;
            }

            // Sources are tried in the order typed, persistent array, serialized persistent
            // string; the last two are first turned into typed values, which are then serialized.
            if (m_TypedParametersValid == true)
            {
                m_SerializedEventSystemParameters = EventSystemParamsConverter.Serialize(m_TypedParameters);
            }
            else if (m_PersistentParametersValid == true)
            {
                m_TypedParameters = PersistentParamsConverter.ConvertToTypedParams(m_PersistentParameters);
                // Caching the typed array here lets later reads of TypedParameters skip the same
                // conversion.
                m_TypedParametersValid = true;

                m_SerializedEventSystemParameters = EventSystemParamsConverter.Serialize(m_TypedParameters);
            }
            else if (m_SerializedPersistentParametersValid == true)
            {
                m_TypedParameters = PersistentParamsConverter.Deserialize(m_SerializedPersistentParameters);
                m_TypedParametersValid = true;

                m_SerializedEventSystemParameters = EventSystemParamsConverter.Serialize(m_TypedParameters);
            }
            else
            {
                m_SerializedEventSystemParameters = null;
            }
            // Marked valid even when no source existed, so repeated reads return the cached null
            // without rechecking until a setter runs.
            m_SerializedEventSystemParametersValid = true;
        }

        private void UpdatePersistentParameters()
        {
            if (m_PersistentParametersValid == true)
            {
                return;
            }

            // The typed array is preferred; either serialized form is first decoded into typed
            // values, cached, and then converted to PersistentParam[].
            if (m_TypedParametersValid == true)
            {
                m_PersistentParameters = PersistentParamsConverter.ConvertToPersistentParams(m_TypedParameters);
            }
            else if (m_SerializedPersistentParametersValid == true)
            {
                m_TypedParameters = PersistentParamsConverter.Deserialize(m_SerializedPersistentParameters);
                m_TypedParametersValid = true;

                m_PersistentParameters = PersistentParamsConverter.ConvertToPersistentParams(m_TypedParameters);
            }
            else if (m_SerializedEventSystemParametersValid == true)
            {
                m_TypedParameters = EventSystemParamsConverter.Deserialize(m_SerializedEventSystemParameters);
                m_TypedParametersValid = true;

                m_PersistentParameters = PersistentParamsConverter.ConvertToPersistentParams(m_TypedParameters);
            }
            else
            {
                m_PersistentParameters = null;
            }
            m_PersistentParametersValid = true;
        }

        private void UpdateSerializedPersistentParameters()
        {
            if (m_SerializedPersistentParametersValid == true)
            {
                return;
            }

            if (m_TypedParametersValid == true)
            {
                m_SerializedPersistentParameters = PersistentParamsConverter.Serialize(m_TypedParameters);
            }
            else if (m_PersistentParametersValid == true)
            {
                // The persistent array is serialized directly without going through typed values,
                // so this path leaves the typed cache untouched.
                m_SerializedPersistentParameters = PersistentParamsConverter.Serialize(m_PersistentParameters);
            }
            else if (m_SerializedEventSystemParametersValid == true)
            {
                m_TypedParameters = EventSystemParamsConverter.Deserialize(m_SerializedEventSystemParameters);
                m_TypedParametersValid = true;

                m_SerializedPersistentParameters = PersistentParamsConverter.Serialize(m_TypedParameters);
            }
            else
            {
                m_SerializedPersistentParameters = null;
            }
            m_SerializedPersistentParametersValid = true;
        }

        private void UpdateTypedParameters()
        {
            if (m_TypedParametersValid == true)
            {
                return;
            }

            // Each source converts straight to typed values, checked in the order persistent
            // array, serialized persistent string, event-system string.
            if (m_PersistentParametersValid == true)
            {
                m_TypedParameters = PersistentParamsConverter.ConvertToTypedParams(m_PersistentParameters);
            }
            else if (m_SerializedPersistentParametersValid == true)
            {
                m_TypedParameters = PersistentParamsConverter.Deserialize(m_SerializedPersistentParameters);
            }
            else if (m_SerializedEventSystemParametersValid == true)
            {
                m_TypedParameters = EventSystemParamsConverter.Deserialize(m_SerializedEventSystemParameters);
            }
            else
            {
                m_TypedParameters = null;
            }
            m_TypedParametersValid = true;
        }
    }
}
