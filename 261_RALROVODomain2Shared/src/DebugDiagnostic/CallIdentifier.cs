/*
 * Hands out random 8-character identifiers, drawn from upper-case Latin letters and digits,
 * through one shared instance. Init must run before GetRandomString, because GetRandomString reads
 * the configuration without a null check. When the configuration enables the history check, each
 * issued string is remembered with its UTC issue time, and a repeat is drawn again. Entries older
 * than the configured interval are pruned once every 1001 calls. A single lock serializes all use
 * of the shared Random, the history and the call counter.
 */
using RALROVO.Domain2.Shared.Config;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Domain2.Shared.DebugDiagnostic
{
    public class CallIdentifier
    {
        private CallIdentifier()
        {
            random = new Random();
            lastStrings = new Dictionary<String, DateTime>();
            lockObj = new Object();
        }

        /// <summary>
        /// Created during type initialization; the private constructor makes this the only
        /// instance.
        /// </summary>
        private static readonly CallIdentifier m_Instance = new CallIdentifier();

        public static CallIdentifier GetInstance
        {
            get
            {
                return m_Instance;
            }
        }

        private const String chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private Random random;
        private Dictionary<String, DateTime> lastStrings;
        private Object lockObj;
        /// <summary>
        /// Counts only the calls made with the history check on, and is reset to zero after each
        /// pruning pass.
        /// </summary>
        private Int32 i;

        private Microsoft.Extensions.Logging.ILogger m_Logger = null;
        private CallIdentifierConfig m_Config = null;

        public void Init(ILoggerFactory loggerFactory, CallIdentifierConfig config)
        {
            if (loggerFactory != null)
            {
                m_Logger = loggerFactory?.CreateLogger<CallIdentifier>();
            }
            m_Config = config;
        }

        /// <summary>
        /// Метод, возвращающий рандомную строку длинной 8 символов, как допустимо
        /// в использованном микроформате
        /// </summary>
        public String GetRandomString()
        {
            lock (lockObj)
            {
                if(m_Config.EnabledHistoryCheck)
                {
                    // The counter reaches 1001 on the 1001st such call, which triggers the sweep
                    // and resets it, so the history is swept once per 1001 calls rather than on
                    // every call.
                    i++;
                    if (i > 1000)
                    {
                        m_Logger?.LogTrace($"lastStrings.Count start {lastStrings.Count}");

                        DateTime now = DateTime.UtcNow;
                        List<String> toDelete = new List<String>();

                        // Expired keys are collected first and removed afterwards, because
                        // removing from a Dictionary while enumerating it throws.
                        foreach (var item in lastStrings)
                        {
                            if ((now - item.Value) > m_Config.HistoryCheckInterval)
                            {
                                toDelete.Add(item.Key);
                            }
                        }

                        foreach (var expired in toDelete)
                        {
                            lastStrings.Remove(expired);
                        }

                        i = 0;
                        m_Logger?.LogTrace($"lastStrings.Count finish {lastStrings.Count}");
                    }
                }

                while (true)
                {
                    // Each of the 8 positions picks independently from the 36 characters, giving
                    // 36^8 possible strings.
                    var resultStr = new String(Enumerable.Repeat(chars, 8)
                        .Select(s => s[random.Next(s.Length)]).ToArray());

                    if (m_Config.EnabledHistoryCheck)
                    {
                        // Only strings still kept in the history count as repeats; a collision
                        // logs a warning and the loop draws again.
                        if (!lastStrings.ContainsKey(resultStr))
                        {
                            lastStrings.Add(resultStr, DateTime.UtcNow);
                            return resultStr;
                        }

                        m_Logger?.LogWarning($"random string result is not unique: {resultStr}, lastStrings.Count: {lastStrings.Count}");
                    }
                    else
                        return resultStr;
                }
            }
        }
    }
}
