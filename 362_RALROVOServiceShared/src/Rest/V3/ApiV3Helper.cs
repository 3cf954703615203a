using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using RALROVO.Core.Extensions;
using RALROVO.Service.Shared.SerializationStj;


namespace RALROVO.Service.Shared.Rest.V3
{
    /// <summary>
    /// Some common helper properties and functions for V3 API processing.
    /// </summary>
    public static class ApiV3Helper
    {
        public static readonly JsonSerializerOptions DefaultSerializationOptions;

        public const string Utf8JsonContentType = "application/json; charset=utf-8";

        static ApiV3Helper()
        {
            // Regex.CacheSize is process wide, so touching ApiV3Helper changes it for all static
            // Regex calls.
            Regex.CacheSize = 200;            

            // Sdílené settings pro serializaci
            DefaultSerializationOptions = CreateJsonOptions();
        }

        /// <summary>
        /// Create own options for serialization.
        /// The custom converters will be added too.
        /// </summary>        
        public static JsonSerializerOptions CreateJsonOptions(params JsonConverter[] converters)
        {            
            // Custom converters are passed first, then the condition converter is appended after
            // them.
            JsonSerializerOptions ret = StjSerializer.CreateJsonOptions(converters);
            ret.Converters.Add(new RequestConditionV3Converter());
            return ret;
        }

        public static JsonSerializerOptions GetDeserializerOptions<T>() where T : IStjSerializable, new()
        {
            var converter = new StjConverter_Object<T>();            
            return ApiV3Helper.CreateJsonOptions(converter);
        }

        /// <summary>
        /// Nutno volat pro kolekce vracene ESMem (z browse service), jestli je mohou obsahovat duplicity!!
        /// </summary>        
        public static Predicate<TRespItem> CreatePredicateForSkipDupliciteItemInResponseCollection<TRespItem, TKeyTuple>(
            RequestSelect select,
            HashSet<string> keyPropertyNames,
            bool throwIfCannotSkipDuplications,
            Predicate<TRespItem> keyHasValue,
            Func<TRespItem, TKeyTuple> createKeyValueTuple,
            Action<string> logWarning)
        {
            // The set is captured by the returned predicate, so one predicate instance must be
            // used for one response collection only, and it is not thread safe.
            var loadedItemKeys = new HashSet<TKeyTuple>();

            return o =>
            {
                if (keyHasValue(o))
                {
                    var k = createKeyValueTuple(o);
                    // The first occurrence of a key is kept and later ones return true, meaning
                    // skip.
                    bool skipDuplicity = !loadedItemKeys.Add(k);
                    if (skipDuplicity)
                    {
                        logWarning?.Invoke($"Skipped duplicit item from response collection. Key={k}");
                    }
                    return skipDuplicity;
                }
                else
                {
                    // An item without key values always throws; the select, keyPropertyNames and
                    // throwIfCannotSkipDuplications arguments are not used here.
                    throw new Exception("Unexpected missing key values of item in collection response.");
                }
            };
        }
    }
}
