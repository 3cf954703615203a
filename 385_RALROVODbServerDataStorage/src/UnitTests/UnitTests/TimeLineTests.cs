/*
 * Checks TimeLine.GetParticularData against two fixtures that Init rebuilds before every test. The
 * discrete time-line holds point samples on each hour from 09:00 to 15:00 UTC. The compact
 * time-line holds hour-long ranges over the same hours, plus one half-hour range from 11:30 to
 * 12:00 that overlaps the 11:00 range. Each test builds a GetParticularDataParameters from a
 * request timestamp (null for the minimum and maximum queries) and a ParticularDataSpecification,
 * queries one time-line, and asserts on the count, Timestamp and GoodThrough of what comes back.
 * The compact cases fix how ranges that cover, start at or end at the request instant are matched,
 * which is where more than one sample can be returned.
 */
namespace RALROVO.Db.Server.DataStorage.UnitTests.UnitTests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NUnit.Framework;

    using RALROVO.Db.Server.Shared;


    /// <summary>
    /// Test the TimeLine particular data query capabilities
    /// </summary>
    [TestFixture]
    public class TimeLineTests
    {
        #region MemberVariables
        /// <summary>
        /// Point samples whose Timestamp equals GoodThrough; Init replaces this before each test.
        /// </summary>
        private TimeLine m_DiscreteTimeLine;
        /// <summary>
        /// Range samples running from Timestamp to GoodThrough, two of which overlap between 11:30
        /// and 12:00; Init replaces this before each test.
        /// </summary>
        private TimeLine m_CompactTimeLine;

        // common timestamp constants
        private readonly TimeSpan HourSpan = new TimeSpan(1, 0, 0);
        /// <summary>
        /// First sample time in both fixtures; both minimum-timestamp tests expect exactly this
        /// value.
        /// </summary>
        private readonly DateTime MinStamp = new DateTime(2015, 8, 20, 9, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Pivot for most requests: it is where two compact ranges end (those starting at 11:00 and
        /// 11:30) and where a third begins, which is why some compact queries return two or three
        /// samples.
        /// </summary>
        private readonly DateTime MiddleStamp = new DateTime(2015, 8, 20, 12, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Last loop timestamp, inclusive, so each fixture gets samples at 9, 10, 11, 12, 13, 14
        /// and 15 o'clock.
        /// </summary>
        private readonly DateTime MaxStamp = new DateTime(2015, 8, 20, 15, 0, 0, DateTimeKind.Utc);
        #endregion

        #region Setup
        /// <summary>
        /// NUnit runs this before every test, so each test queries fresh time-lines and no result
        /// depends on another test having run.
        /// </summary>
        [SetUp]
        public void Init()
        {
            // The compact time-line will have a lot of redundant values
            var discreteValues = new List<StoredValue>(10);
            // Ends up with eight entries, the seven hour ranges plus one half-hour range; the
            // initial capacity of 10 covers both lists.
            var compactValues = new List<StoredValue>(10);

            // Sample value, 0 for the 09:00 sample and rising by one per hour, so the 12:00 sample
            // holds 3.
            int count = 0;
            var timestamp = MinStamp;
            // The inclusive comparison gives seven passes, 09:00 through 15:00.
            while (timestamp <= MaxStamp)
            {
                // Discrete sample whose start and GoodThrough are the same instant, as the
                // discrete maximum test asserts.
                discreteValues.Add(new StoredValue(timestamp, timestamp, count, HourSpan, false));
                // Compact sample covering one hour; for example the 12:00 pass stores 12:00 to
                // 13:00 with value 3.
                compactValues.Add(new StoredValue(timestamp, timestamp.Add(HourSpan), count, HourSpan, false));
                
                // True only on the 11:00 pass, so exactly one extra sample is added.
                if (timestamp.Add(HourSpan) == MiddleStamp)
                {
                    // do some single point (half hour) intervals
                    var halfStamp = timestamp.AddMinutes(30);
                    // Sample from 11:30 to 12:00 with value 12 (count 2 plus 10). It lies inside
                    // the 11:00 to 12:00 range, giving two samples that both end at MiddleStamp.
                    var halfValue = new StoredValue(halfStamp, timestamp.Add(HourSpan), count + 10, TimeSpan.FromMinutes(30), false);
                    compactValues.Add(halfValue);
                }

                timestamp = timestamp + HourSpan;
                count += 1;
            } // end while (timestamp...

            // Each time-line gets a random Guid string as its id; no test reads the id.
            m_DiscreteTimeLine = new TimeLine(Guid.NewGuid().ToString(), discreteValues);
            m_CompactTimeLine = new TimeLine(Guid.NewGuid().ToString(), compactValues);
        }
        #endregion

        #region Discrete tests
        [Test]
        public void GetMinTimestampDiscreteTest()
        {
            // Minimum and maximum queries pass a null request timestamp. Every call in this class
            // passes the same third argument, the current UTC time plus one minute.
            var getLimitsParameters = new GetParticularDataParameters(null, ParticularDataSpecification.MinimumTimestamp, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            // Expect one sample, the one at 09:00.
            Assert.AreEqual(MinStamp, result[0].Timestamp);
        }

        [Test]
        public void GetMaxTimestampDiscreteTest()
        {
            var getLimitsParameters = new GetParticularDataParameters(null, ParticularDataSpecification.MaximumTimestamp, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MaxStamp, result[0].Timestamp);
            // On the discrete line the last sample ends where it starts, so GoodThrough is also
            // 15:00.
            Assert.AreEqual(MaxStamp, result[0].GoodThrough);
        } 

        [Test]
        public void GetFirstLessThanDiscreteTest()
        {
            // A sample exists at 13:00, so strictly-less must skip it and return the 12:00 sample.
            var requestTimestamp = MiddleStamp.Add(HourSpan);
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);

            // now try a bigger inbetween
            requestTimestamp = MiddleStamp.AddMinutes(30);
            // At 12:30 no sample sits on the request, and the nearest earlier one is still 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
        } 
        
        [Test]
        public void GetFirstLessThanOrEqualToDiscreteTest()
        {
            var requestTimestamp = MiddleStamp;
            // The request equals a stored sample, and the or-equal form keeps that sample rather
            // than stepping back to 11:00.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);

            // now try a bigger inbetween
            requestTimestamp = MiddleStamp.AddMinutes(30);
            // 12:30 falls between samples, so the nearest one at or below it is 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
        }

        [Test]
        public void GetFirstGreaterThanDiscreteTest()
        {
            var requestTimestamp = MiddleStamp.AddHours(-1);
            // The request is 11:00, a stored sample, so strictly-greater must skip it and return
            // 12:00.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);

            // now try a bigger inbetween
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // From 11:30 the next sample up is 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
        }
        
        [Test]
        public void GetFirstGreaterThanOrEqualToDiscreteTest()
        {
            var requestTimestamp = MiddleStamp;
            // The equal request keeps the 12:00 sample instead of stepping forward to 13:00.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);

            // now try a bigger inbetween
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // From 11:30 the nearest sample at or above is 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_DiscreteTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
        }
        #endregion

        #region Compact tests
        [Test]
        public void GetMinTimestampCompactTest()
        {
            var getLimitsParameters = new GetParticularDataParameters(null, ParticularDataSpecification.MinimumTimestamp, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            // The earliest range starts at 09:00.
            Assert.AreEqual(MinStamp, result[0].Timestamp);
        }

        [Test]
        public void GetMaxTimestampCompactTest()
        {
            var getLimitsParameters = new GetParticularDataParameters(null, ParticularDataSpecification.MaximumTimestamp, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MaxStamp, result[0].Timestamp);
            // The last range starts at 15:00 and runs one hour, so GoodThrough is 16:00.
            Assert.AreEqual(MaxStamp.Add(HourSpan), result[0].GoodThrough);
        }

        /// <summary>
        /// For compact ranges, strictly-less is expected to return the ranges that cover or end at
        /// the request, and to leave out ranges that start exactly at it.
        /// </summary>
        [Test]
        public void GetFirstLessThanCompactTest()
        {
            var requestTimestamp = MiddleStamp.AddMinutes(-45);
            // 11:15 lies only inside the 11:00 to 12:00 range, and the 11:30 range has not begun,
            // so one sample comes back.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);
            
            // now try 30 minutes
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // The half-hour range starts exactly at 11:30, which strictly-less excludes, so only
            // the enclosing 11:00 range remains.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);

            // same timestamp as a sample end... 2 values... 
            // one sample ends there.  the other started, but might overlap, so return it.
            requestTimestamp = MiddleStamp;
            // At 12:00 the two ranges ending there are returned, and the range starting at 12:00
            // is not.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);
            
            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            // Sorting by GoodThrough and then Timestamp puts the two 12:00-ending samples in the
            // order 11:00, 11:30. The index checks below therefore hold whatever order the
            // time-line returns them in.
            Assert.NotNull(result);
            Assert.AreEqual(2, result.Count); // would be nice to have a record ending here... maybe after we add value interpolation
            var sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            var sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);

            // inside a sample... 1 value... 
            requestTimestamp = MiddleStamp.AddMinutes(30);
            // 12:30 lies only inside the 12:00 to 13:00 range.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), result[0].GoodThrough);
        }

        /// <summary>
        /// For compact ranges, less-or-equal is expected to return the ranges that cover the
        /// request, end at it or start at it.
        /// </summary>
        [Test]
        public void GetFirstLessThanOrEqualToCompactTest()
        {
            var requestTimestamp = MiddleStamp.AddMinutes(-45);
            // As with strictly-less, 11:15 matches only the 11:00 range.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);

            // now try 30 minutes
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // At 11:30 the or-equal form also takes in the half-hour range that starts there, so
            // two samples come back.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            Assert.NotNull(result);
            Assert.AreEqual(2, result.Count); // would be nice to have a record ending here... maybe after we add value interpolation
            var sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            var sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);

            // same timestamp as a sample end... 3 values... 
            // two samples end there.  the other starts there, but might overlap, so return it.
            requestTimestamp = MiddleStamp;
            // At 12:00 all three samples touching that instant are expected: two that end there
            // and one that starts there. The sort orders them 11:00, 11:30 and then 12:00, because
            // the last one ends at 13:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);
            
            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            Assert.NotNull(result);
            Assert.AreEqual(3, result.Count); // would be nice to have a record ending here... maybe after we add value interpolation
            sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);
            var sample3 = result[2];
            Assert.AreEqual(MiddleStamp, sample3.Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), sample3.GoodThrough);

            // inside a sample... 1 value... 
            requestTimestamp = MiddleStamp.AddMinutes(30);
            // 12:30 matches only the 12:00 to 13:00 range.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstLessThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), result[0].GoodThrough);
        }

        /// <summary>
        /// For compact ranges, strictly-greater is expected to return the ranges that cover or
        /// start at the request, and to leave out ranges that end exactly at it.
        /// </summary>
        [Test]
        public void GetFirstGreaterThanCompactTest()
        {
            var requestTimestamp = MiddleStamp.AddHours(-1);
            // 11:00 is the start of a range. The expected answer is that range itself, not the
            // half-hour range starting later at 11:30, and not the 10:00 range ending at 11:00.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);

            // now try 45 minutes
            requestTimestamp = MiddleStamp.AddMinutes(-45);
            // 11:15 is inside the 11:00 range, which is the only sample returned.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);

            // now try 30 minutes
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // At 11:30 both the enclosing 11:00 range and the half-hour range starting there are
            // expected.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            Assert.NotNull(result);
            Assert.AreEqual(2, result.Count);
            var sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            var sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);

            // same timestamp as a sample end... 1 value... 
            requestTimestamp = MiddleStamp;
            // At 12:00 the two ranges that end there are excluded, leaving only the range that
            // starts at 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);
            
            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), result[0].GoodThrough);
        }

        /// <summary>
        /// For compact ranges, greater-or-equal is expected to return every range that covers,
        /// starts at or ends at the request.
        /// </summary>
        [Test]
        public void GetFirstGreaterThanOrEqualToCompactTest()
        {
            var requestTimestamp = MiddleStamp.AddMinutes(-45);
            // 11:15 falls inside the 11:00 range only.
            var getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            IList<StoredValue> result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp.AddHours(-1), result[0].Timestamp);
            Assert.AreEqual(MiddleStamp, result[0].GoodThrough);

            // now try 30 minutes
            requestTimestamp = MiddleStamp.AddMinutes(-30);
            // At 11:30 both the enclosing range and the half-hour range starting there are
            // returned.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            Assert.NotNull(result);
            Assert.AreEqual(2, result.Count); 
            var sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            var sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);

            // same timestamp as a sample end... 3 values... 
            // two samples end there.  the other starts there, but might overlap, so return it.
            requestTimestamp = MiddleStamp;
            // At 12:00, as in the less-or-equal case, all three touching samples are expected and
            // sort as 11:00, 11:30, 12:00.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);
            
            // sort it and put it in a new list so we know the types for sure
            result = result == null ? null : result.OrderBy(x => x.GoodThrough).ThenBy(x => x.Timestamp).ToList();

            Assert.NotNull(result);
            Assert.AreEqual(3, result.Count); 
            sample1 = result[0];
            Assert.AreEqual(MiddleStamp.AddHours(-1), sample1.Timestamp);
            Assert.AreEqual(MiddleStamp, sample1.GoodThrough);
            sample2 = result[1];
            Assert.AreEqual(MiddleStamp.AddMinutes(-30), sample2.Timestamp);
            Assert.AreEqual(MiddleStamp, sample2.GoodThrough);
            var sample3 = result[2];
            Assert.AreEqual(MiddleStamp, sample3.Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), sample3.GoodThrough);

            // inside a sample... 1 value... 
            requestTimestamp = MiddleStamp.AddMinutes(30);
            // 12:30 lies only inside the 12:00 to 13:00 range, so one sample is expected.
            getLimitsParameters = new GetParticularDataParameters(requestTimestamp, ParticularDataSpecification.FirstGreaterThanOrEqualTo, DateTime.UtcNow.AddMinutes(1));
            result = m_CompactTimeLine.GetParticularData(getLimitsParameters);

            Assert.NotNull(result);
            Assert.AreEqual(1, result.Count);
            Assert.AreEqual(MiddleStamp, result[0].Timestamp);
            Assert.AreEqual(MiddleStamp.AddHours(1), result[0].GoodThrough);
        }
        #endregion
    } // end class
} // end namespace unit tests
