/*
 * Times a call from a given start time until Dispose, then asks a closing delegate for extra text
 * and hands the message and a log line to a stats client, if one was given. StatisticsValue
 * carries one named value with its unit and operation, and NullStatisticsService accepts every
 * send while doing nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StatServer.Shared
{
    /// <summary>
    /// Represents a measured function's invocation. Technically, a usage of <code>RatingEnvelope</code> yields such a message from a closing delegate.
    /// </summary>
    public struct RatingEnvelope : IDisposable
    {
        public delegate string ClosingDelegate(RatingEnvelope envelope);

        private ClosingDelegate m_ClosingDelegate;
        private StatServerClient m_StatServerClient;

        public readonly string CallName;
        public readonly Message Message;
        public readonly DateTime StartTime;

        private TimeSpan m_Duration;

        public TimeSpan Duration => m_Duration;

        /// <summary>
        /// Determines a structure used to measure a function's invocation.
        /// </summary>
        /// <param name="serverId">Identifies the source of the message.</param>
        /// <param name="dataSource">Specifies the source of the data being transmitted.</param>
        /// <param name="finalizeCallback">A callback invoked after the <code>Dispose</code> call to do the final processing.</param>
        public RatingEnvelope(string callName, ClosingDelegate finalizeCallback, StatServerClient statServerClient, DateTime startTime, string serverId, string dataSource, IEnumerable<ContextData> ctxData)
        {
            if (finalizeCallback == null)
                throw new ArgumentNullException(nameof(finalizeCallback));

            // Trim strips slashes at both ends only, so "/api/items/" becomes "api/items".
            this.CallName = callName.Trim('/');
            this.m_StatServerClient = statServerClient;
            this.m_ClosingDelegate = finalizeCallback;
            // A fresh empty list is passed only when ctxData is given, and the given items are
            // then copied into it; with no ctxData the message gets null.
            this.Message = new Message(serverId, dataSource, ctxData != null ? new List<ContextData>() : null);
            if (ctxData != null)
            {
                this.Message.ContextData.AddRange(ctxData);
            }
            this.StartTime = startTime;
            m_Duration = TimeSpan.Zero;
        }

        public void Dispose()
        {
            // The duration is measured against UtcNow, so StartTime must be a UTC time or the
            // result shifts by the local offset.
            m_Duration = DateTime.UtcNow - StartTime;

            // m_Duration is set first, so the delegate's copy of the struct already reports the
            // final Duration.
            var feedback = m_ClosingDelegate(this);

            // With empty feedback this gives "STATS of [api/items]: Duration: 00:00:01.5000000";
            // with feedback "rows=3" it appends ", rows=3".
            var log = $"STATS of [{CallName}]: Duration: {m_Duration}{(string.IsNullOrWhiteSpace(feedback) ? null : ", ")}{feedback}";
            // Without a client, the timing and the delegate still run, but nothing is sent.
            if (m_StatServerClient != null)
            {
                m_StatServerClient.SendMessage(this.Message, log);
            }
        }
    }

    public class StatisticsValue
    {
        public string Id;

        public double Value;

        public string Unit;

        public MessageOperation Operation;

        /// <summary>
        /// The name is stored as Id; unit defaults to null and operation to SET_ACTUAL.
        /// </summary>
        public StatisticsValue(string name, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL)
        {
            this.Id = name;
            this.Value = value;
            this.Unit = unit;
            this.Operation = operation;
        }

        /// <summary>
        /// The enum member's name becomes the unit string.
        /// </summary>
        public StatisticsValue(string id, double value, Units unit, MessageOperation operation)
            : this(id, value, unit.ToString(), operation)
        {
        }
    }

    /// <summary>
    /// IsImplemented returns false and GetCurrentClientInfo returns null so that callers can tell
    /// no real service is present.
    /// </summary>
    public class NullStatisticsService : IStatisticsService
    {
        public bool IsImplemented()
        {
            return false;
        }

        public StatisticsClientInfo GetCurrentClientInfo()
        {
            return null;
        }

        public void SendActualServiceValue(string key, double value, string unit = null)
        {
        }

        public void SendActualServiceValues(params StatisticsValue[] values)
        {
        }

        public void SendServiceValue(string key, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL)
        {
        }

        public void SendServiceValues(params StatisticsValue[] values)
        {
        }
    }
}
