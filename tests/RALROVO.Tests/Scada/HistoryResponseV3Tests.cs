/*
 * Round-trips V3 answers through NewtonsoftHelper. The first test checks that a TimeSpan held in
 * an object-typed Value comes back as a TimeSpan. The second reads a ping response from a stream
 * that cannot seek and throws on Length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RALROVO.Core2.Rest;
using RALROVO.SCADA.Shared.RemoteAccess;
using Xunit;

namespace RALROVO.Tests.Scada
{
    /// <summary>
    /// The V3 history answer as the SCADA server writes it and its client (014's V3DownloadHistoryAsync) reads it back.
    /// </summary>
    public class HistoryResponseV3Tests
    {
        [Fact]
        public void TimeSpanHistoryValuesReadBack()
        {
            var response = new GetHistoryResponseV3();
            response.HistoriesData.Add(new GetHistoryResponseV3.HistoryData
            {
                ClientReference = "runtime",
                Provider = new HistoryProvider(),
                Meta = new GetHistoryResponseV3.HistoryData.HistoryMetaData { Type = "timeSpan", Interval = TimeSpan.FromMinutes(1) },
                Values = new List<GetHistoryResponseV3.HistoryData.HistoryValue>
                {
                    new GetHistoryResponseV3.HistoryData.HistoryValue { TimeStamp = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc), Value = TimeSpan.FromSeconds(90) }
                }
            });

            // Serializes to a JSON string and reads it straight back, so both directions use the
            // same helper settings.
            var read = NewtonsoftHelper.DeserializeFromString<GetHistoryResponseV3>(NewtonsoftHelper.SerializeToString(response));

            // The unboxing cast throws if Value came back as a string or a number, so it checks
            // the runtime type as well as the 90 seconds.
            Assert.Equal(TimeSpan.FromSeconds(90), (TimeSpan)read.HistoriesData[0].Values[0].Value);
        }

        // The client (014's ScadaClient) reads the server's answer from the HTTP response stream, which reports no Length.
        [Fact]
        public void AnswerIsReadFromAStreamWithoutLength()
        {
            var json = NewtonsoftHelper.SerializeToString(new ResponseV3<PingOutputV3>(new ResultV3(), new PingOutputV3 { IsReady = true }));
            Assert.True(NewtonsoftHelper.DeserializeFromStream<ResponseV3<PingOutputV3>>(new ResponseBody(Encoding.UTF8.GetBytes(json))).Data.IsReady);
        }

        /// <summary>
        /// A MemoryStream reporting CanSeek false and throwing from Length, so any reader that asks
        /// for the size fails the test.
        /// </summary>
        class ResponseBody : MemoryStream
        {
            public ResponseBody(byte[] bytes) : base(bytes) { }
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
        }
    }
}
