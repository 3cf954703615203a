/*
 * Tests FileDataStorage.MergeParticularData, which folds the chosen value of each timeline into
 * one shared result list for a reference time and a comparison mode. Each test feeds three or four
 * timelines in turn into the same list and checks the list after each call. The asserts show that
 * a candidate nearer the reference time replaces the list and one with an equal timestamp is added
 * beside the existing entry. They also show that equal consecutive values in one timeline come
 * back as one entry spanning their times.
 */
using System;
using System.Collections.Generic;
using RALROVO.Db.Server.Shared;
using NUnit.Framework;

namespace RALROVO.Db.Server.DataStorage.FileBackend.UnitTests.UnitTests
{
    [TestFixture]
    public class FileDataStorageTests
    {
        /// <summary>
        /// RefTime lies one hour after Start, so Start.AddMinutes(60) and Start.AddHours(1) both
        /// equal RefTime in the tests below.
        /// </summary>
        private readonly DateTime Start = new DateTime(2015, 7, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly DateTime RefTime = new DateTime(2015, 7, 1, 13, 0, 0, DateTimeKind.Utc);

        [Test]
        public void GetFirstLessThanTest()
        {
            var mergeResult = new List<StoredValue>();
            var spec = new GetParticularDataParameters(RefTime, ParticularDataSpecification.FirstLessThan, DateTime.UtcNow.AddMinutes(1));
            var values1 = new List<StoredValue>();
            values1.Add(new StoredValue(Start.AddMinutes(10), Start.AddMinutes(10), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(20), Start.AddMinutes(20), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(30), Start.AddMinutes(30), 123.45, TimeSpan.FromMinutes(10), false));
            var tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // The three points before RefTime share the value 123.45, and the result is one entry
            // from Start+10 through Start+30, so the equal run comes back as one span.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddMinutes(10), mergeResult[0].Timestamp);
            Assert.AreEqual(Start.AddMinutes(30), mergeResult[0].GoodThrough);
            Assert.AreEqual(123.45, mergeResult[0].Value);

            // now add a second timeline
            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(40), Start.AddMinutes(40), 125.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 125.5, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // Start+50 with 125.5 lies nearer below RefTime than the stored entry, so it replaces
            // that entry and the count stays at one.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].Timestamp);
            // Only the last point is taken, so Timestamp and GoodThrough coincide; 125.25 at
            // Start+40 has a different value and is not joined to it.
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].GoodThrough);
            Assert.AreEqual(125.5, mergeResult[0].Value);

            // adding the same timeline again must not create two entries
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].Timestamp);
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].GoodThrough);
            Assert.AreEqual(125.5, mergeResult[0].Value);

            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(40), Start.AddMinutes(40), 130.15, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 130.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 130.35, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // This timeline's point at Start+60 equals RefTime and is not strictly less, so its
            // candidate is Start+50 with 130.25. That ties with the stored entry, and both are
            // kept, the older one first.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(2, mergeResult.Count);
            var val = mergeResult[0];
            Assert.AreEqual(Start.AddMinutes(50), val.Timestamp);
            Assert.AreEqual(Start.AddMinutes(50), val.GoodThrough);
            Assert.AreEqual(125.5, val.Value);
            var val2 = mergeResult[1];
            Assert.AreEqual(Start.AddMinutes(50), val2.Timestamp);
            Assert.AreEqual(Start.AddMinutes(50), val2.GoodThrough);
            Assert.AreEqual(130.25, val2.Value);
        }

        [Test]
        public void GetFirstLessThanOrEqualTest()
        {
            // common init for this test
            var mergeResult = new List<StoredValue>();
            var spec = new GetParticularDataParameters(RefTime, ParticularDataSpecification.FirstLessThanOrEqual, DateTime.UtcNow.AddMinutes(1));
            var values1 = new List<StoredValue>();
            values1.Add(new StoredValue(Start.AddMinutes(10), Start.AddMinutes(10), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(20), Start.AddMinutes(20), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(30), Start.AddMinutes(30), 123.45, TimeSpan.FromMinutes(10), false));
            var tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // No point reaches RefTime, so the first call gives the same single span from Start+10
            // to Start+30 as the strict test.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddMinutes(10), mergeResult[0].Timestamp);
            Assert.AreEqual(Start.AddMinutes(30), mergeResult[0].GoodThrough);
            Assert.AreEqual(123.45, mergeResult[0].Value);

            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(40), Start.AddMinutes(40), 125.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 125.5, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].Timestamp);
            Assert.AreEqual(Start.AddMinutes(50), mergeResult[0].GoodThrough);
            Assert.AreEqual(125.5, mergeResult[0].Value);

            // now replace with a new value at a later time that should replace the data
            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(40), Start.AddMinutes(40), 130.15, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 130.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 130.35, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(70), Start.AddMinutes(70), 130.45, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // Start+60 equals RefTime and qualifies in this mode; it is later than the stored
            // Start+50, so it replaces the list, while Start+70 lies past RefTime and is not
            // chosen.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            var val = mergeResult[0];
            Assert.AreEqual(Start.AddHours(1), val.Timestamp);
            Assert.AreEqual(Start.AddHours(1), val.GoodThrough);
            Assert.AreEqual(130.35, val.Value);
        }

        [Test]
        public void GetFirstGreaterThanTest()
        {
            // common init for this test
            var mergeResult = new List<StoredValue>();
            var spec = new GetParticularDataParameters(RefTime, ParticularDataSpecification.FirstGreaterThan, DateTime.UtcNow.AddMinutes(1));
            var values1 = new List<StoredValue>();
            values1.Add(new StoredValue(RefTime.AddMinutes(30), RefTime.AddMinutes(30), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(RefTime.AddMinutes(40), RefTime.AddMinutes(40), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(RefTime.AddMinutes(50), RefTime.AddMinutes(50), 123.45, TimeSpan.FromMinutes(10), false));
            var tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // All points lie after RefTime and share one value, so the result is one span from
            // RefTime+30 to RefTime+50.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(RefTime.AddMinutes(30), mergeResult[0].Timestamp);
            Assert.AreEqual(RefTime.AddMinutes(50), mergeResult[0].GoodThrough);
            Assert.AreEqual(123.45, mergeResult[0].Value);

            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 125.15, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 125.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(70), Start.AddMinutes(70), 125.35, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // Start+50 is ten minutes before RefTime and Start+60 equals it, so neither counts as
            // greater. Start+70, which is RefTime+10, lies nearer than RefTime+30 and replaces the
            // list.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(RefTime.AddMinutes(10), mergeResult[0].Timestamp);
            Assert.AreEqual(RefTime.AddMinutes(10), mergeResult[0].GoodThrough);
            Assert.AreEqual(125.35, mergeResult[0].Value);

            values1.Clear();
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 130.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 130.35, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(70), Start.AddMinutes(70), 130.45, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // The same times with new values pick RefTime+10 again, a tie, so 130.45 is appended
            // after 125.35.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(2, mergeResult.Count);
            var val = mergeResult[0];
            Assert.AreEqual(RefTime.AddMinutes(10), val.Timestamp);
            Assert.AreEqual(RefTime.AddMinutes(10), val.GoodThrough);
            Assert.AreEqual(125.35, val.Value);
            var val2 = mergeResult[1];
            Assert.AreEqual(RefTime.AddMinutes(10), val2.Timestamp);
            Assert.AreEqual(RefTime.AddMinutes(10), val2.GoodThrough);
            Assert.AreEqual(130.45, val2.Value);
        }

        [Test]
        public void GetFirstGreaterThanOrEqualTest()
        {
            // common init for this test
            var mergeResult = new List<StoredValue>();
            var spec = new GetParticularDataParameters(RefTime, ParticularDataSpecification.FirstGreaterThanOrEqual, DateTime.UtcNow.AddMinutes(1));
            var values1 = new List<StoredValue>();
            values1.Add(new StoredValue(RefTime.AddMinutes(30), RefTime.AddMinutes(30), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(RefTime.AddMinutes(40), RefTime.AddMinutes(40), 123.45, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(RefTime.AddMinutes(50), RefTime.AddMinutes(50), 123.45, TimeSpan.FromMinutes(10), false));
            var tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(RefTime.AddMinutes(30), mergeResult[0].Timestamp);
            Assert.AreEqual(RefTime.AddMinutes(50), mergeResult[0].GoodThrough);
            Assert.AreEqual(123.45, mergeResult[0].Value);

            values1.Clear();
            // add one point behind ref time to be ignored
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 125.15, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 125.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(70), Start.AddMinutes(70), 125.35, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // With equality allowed, Start+60, which equals RefTime, is the nearest candidate and
            // replaces RefTime+30; Start+50 lies before RefTime and is skipped.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(1, mergeResult.Count);
            Assert.AreEqual(Start.AddHours(1), mergeResult[0].Timestamp);
            Assert.AreEqual(Start.AddHours(1), mergeResult[0].GoodThrough);
            Assert.AreEqual(125.25, mergeResult[0].Value);

            values1.Clear();
            // add one point behind ref time to be ignored
            values1.Add(new StoredValue(Start.AddMinutes(50), Start.AddMinutes(50), 130.25, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(60), Start.AddMinutes(60), 130.35, TimeSpan.FromMinutes(10), false));
            values1.Add(new StoredValue(Start.AddMinutes(70), Start.AddMinutes(70), 130.45, TimeSpan.FromMinutes(10), false));
            tl1 = new TimeLine(Guid.NewGuid().ToString(), values1);

            // Start+60 ties with the stored entry, so 130.35 is appended after 125.25 and the list
            // holds two entries.
            FileDataStorage.MergeParticularData(mergeResult, tl1, spec);
            Assert.AreEqual(2, mergeResult.Count);
            var val = mergeResult[0];
            Assert.AreEqual(Start.AddHours(1), val.Timestamp);
            Assert.AreEqual(Start.AddHours(1), val.GoodThrough);
            Assert.AreEqual(125.25, val.Value);
            var val2 = mergeResult[1];
            Assert.AreEqual(Start.AddHours(1), val2.Timestamp);
            Assert.AreEqual(Start.AddHours(1), val2.GoodThrough);
            Assert.AreEqual(130.35, val2.Value);
        }
    }
}
