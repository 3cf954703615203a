/*
 * Checks SegmentedList<int>, a list stored as a series of arrays, against
 * System.Collections.Generic.List<int> used as a reference model. Each test makes the same Add,
 * Insert, RemoveAt or BinarySearch calls on both lists. It then calls
 * CompareListAndFragmentedList, which asserts equal Count and equal items by index, so a
 * divergence fails at the step that caused it. Constructor tests read the internal arrays through
 * Buffers_TestSupport_DoNotMakePublic to pin down how the initial capacity is split by the second
 * constructor argument. Argument checks use NUnit's ExpectedException attribute, so those tests
 * pass only if ArgumentOutOfRangeException is thrown.
 */
using RALROVO.Core.Collections;
using NUnit.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Db.Server.DataStorage.UnitTests.UnitTests
{
    [TestFixture]
    public class SegmentedListTests
    {
        public SegmentedListTests()
        {

        }

        /// <summary>
        /// A negative initial capacity must make the constructor throw; the exception ends the
        /// test, so nothing follows the call.
        /// </summary>
        [Test, ExpectedException(ExpectedException= typeof(ArgumentOutOfRangeException))]
        public void Creation_BadInitialCapacity_1()
        {
            new SegmentedList<int>(-1, 1200);
        }

        /// <summary>
        /// Zero is rejected as well, while 4 is accepted in CreationInitialCapacity.
        /// </summary>
        [Test, ExpectedException(ExpectedException = typeof(ArgumentOutOfRangeException))]
        public void Creation_BadInitialCapacity_2()
        {
            new SegmentedList<int>(0, 1200);
        }

        [Test, ExpectedException(ExpectedException = typeof(ArgumentOutOfRangeException))]
        public void Creation_BadMaxCapacity_1()
        {
            new SegmentedList<int>(100, -1);
        }

        /// <summary>
        /// A second argument of 3 is rejected even though it is positive, while 10 is accepted in
        /// other tests, so its lower bound lies somewhere above 3.
        /// </summary>
        [Test, ExpectedException(ExpectedException = typeof(ArgumentOutOfRangeException))]
        public void Creation_BadMaxCapacity_2()
        {
            new SegmentedList<int>(100, 3);
        }

        [Test]
        public void CreationInitialCapacity()
        {
            // initial capacity less than or equal to Max capacity
            var x = new SegmentedList<int>(4, 1200);
            // A capacity at or below the second argument fits in one array of exactly that length.
            Assert.AreEqual(1, x.Buffers_TestSupport_DoNotMakePublic.Count);
            Assert.AreEqual(4, x.Buffers_TestSupport_DoNotMakePublic[0].Length);
            Assert.AreEqual(4, x.Capacity);
            

            x = new SegmentedList<int>(1199, 1200);
            Assert.AreEqual(1, x.Buffers_TestSupport_DoNotMakePublic.Count);
            Assert.AreEqual(1199, x.Buffers_TestSupport_DoNotMakePublic[0].Length);
            Assert.AreEqual(1199, x.Capacity);

            x = new SegmentedList<int>(1200, 1200);
            Assert.AreEqual(1, x.Buffers_TestSupport_DoNotMakePublic.Count);
            Assert.AreEqual(1200, x.Buffers_TestSupport_DoNotMakePublic[0].Length);
            Assert.AreEqual(1200, x.Capacity);

            // One past the segment size spills into a second array: 1201 with 1200 gives arrays of
            // 1200 and 1, and Capacity is their sum, 1201, so the last array is sized to the
            // remainder.
            x = new SegmentedList<int>(1201, 1200);
            Assert.AreEqual(2, x.Buffers_TestSupport_DoNotMakePublic.Count);
            Assert.AreEqual(1200, x.Buffers_TestSupport_DoNotMakePublic[0].Length);
            Assert.AreEqual(1, x.Buffers_TestSupport_DoNotMakePublic[1].Length);
            Assert.AreEqual(1201, x.Capacity);

            // An exact multiple, 2400, gives two full arrays of 1200 and no empty trailing array.
            x = new SegmentedList<int>(2400, 1200);
            Assert.AreEqual(2, x.Buffers_TestSupport_DoNotMakePublic.Count);
            Assert.AreEqual(1200, x.Buffers_TestSupport_DoNotMakePublic[0].Length);
            Assert.AreEqual(1200, x.Buffers_TestSupport_DoNotMakePublic[1].Length);
            Assert.AreEqual(2400, x.Capacity);
        }
        

        [Test]
        public void AddAndForEachAndIndex()
        {
            // With a segment size of 10, the 4955 added values need at least 496 arrays, so Add
            // crosses array boundaries many times.
            var x = new SegmentedList<int>(4, 10);
            var y = new List<int>(4);

            int expectedLast = 0;
            for (int i = 45; i < 5000; i++)
            {
                x.Add(i);
                y.Add(i);
                expectedLast = i;
                // Comparing after every Add catches a break at the exact boundary where it
                // happens, at the cost of roughly 12 million index reads over the loop.
                CompareListAndFragmentedList(x, y);
            }

            for (int i = 0; i < x.Count; i++)
            {
                // Casting to the non-generic IList uses its object indexer, so this checks that
                // path returns the same values as the typed indexer.
                Assert.AreEqual(y[i], (int)((IList)x)[i]);
            }

            int checkLast = 45;
            // Values were added in ascending order from 45, so the generic enumerator must yield
            // 45, 46 and onward in storage order across array boundaries.
            foreach (var z in x)
            {
                Assert.AreEqual(checkLast, z);
                checkLast++;
            }

            // checkLast ends one past the last value read, so it is stepped back before comparing
            // with 4999.
            checkLast--;
            Assert.AreEqual(expectedLast, checkLast);

            checkLast = 45;
            // Iterating through the non-generic IEnumerable exercises the second GetEnumerator,
            // which yields boxed ints.
            foreach (object z in (IEnumerable)x)
            {
                Assert.AreEqual(checkLast, (int)z);
                checkLast++;
            }

            checkLast--;
            Assert.AreEqual(expectedLast, checkLast);
        }

      
        [Test]
        public void SimpleInsertAndForEach()
        {
            var x = new SegmentedList<int>(4, 10);
            var y = new List<int>(4);
            
            x.Insert(0, 5);
            y.Insert(0, 5);

            x.Insert(1, 6);
            y.Insert(1, 6);

            x.Insert(0, 4);
            y.Insert(0, 4);

            x.Insert(0, 3);
            y.Insert(0, 3);

            x.Insert(2, 100);
            y.Insert(2, 100);

            x.Insert(2, 99);
            y.Insert(2, 99);

            x.Insert(6, 1000);
            y.Insert(6, 1000);

            x.Insert(5, 500);
            y.Insert(5, 500);

            x.Insert(5, 500);
            y.Insert(5, 500);

            x.Insert(8, 400); // add before actual next n segment variable writer
            y.Insert(8, 400); // add before actual next n segment variable writer
            
            // This is the eleventh insert, so the count goes past the segment size of 10.
            x.Insert(9, 450); // add after actual next n segment variable writer
            y.Insert(9, 450); // add after actual next n segment variable writer

            CompareListAndFragmentedList(x, y);
        }

       
        [Test]
        public void InsertInFor()
        {
            var x = new SegmentedList<int>(4, 100);
            List<int> y = new List<int>(4);

            for (int i = 45; i < 5000; i++)
            {
                // Inserting at 0 every time shifts every stored item, so items must move across
                // all array boundaries on each call.
                x.Insert(0, i);
                y.Insert(0, i);
                CompareListAndFragmentedList(x, y);
            }
        }

        [Test]
        public void RandomInsert()
        {
            var x = new SegmentedList<int>(4, 100);
            List<int> y = new List<int>(4);
            Random rand = new Random();

            for (int i = 0; i < 5000; i++)
            {
                // Random.Next(n) returns 0 to n-1, and 0 when n is 0, so the first insert goes to
                // index 0 and no insert lands after the last item.
                int pos = rand.Next(y.Count);
                x.Insert(pos, i);
                y.Insert(pos, i);
                CompareListAndFragmentedList(x, y);
            }
        }


        [Test]
        public void BinarySearchTest()
        {
            var x = new SegmentedList<int>(4, 100);
            List<int> y = new List<int>(4);

            // On an empty list, List<T>.BinarySearch returns ~0, which is -1, for any value, and
            // SegmentedList must match that.
            Assert.AreEqual(y.BinarySearch(-10, Comparer<int>.Default), x.BinarySearch(-10, Comparer<int>.Default));
            Assert.AreEqual(y.BinarySearch(0, Comparer<int>.Default), x.BinarySearch(0, Comparer<int>.Default));
            Assert.AreEqual(y.BinarySearch(10, Comparer<int>.Default), x.BinarySearch(10, Comparer<int>.Default));

            for (int i = 0; i < 5000; i++)
            {
                x.Add(2 * i);
                y.Add(2 * i);
            }

            Assert.AreEqual(y.Count, x.Count);

            // Stored values are the even numbers 0 to 9998; the scan from -100 to 10199 covers
            // hits, odd misses that return the bitwise complement of the insertion index, and
            // misses below and above the whole range.
            for (int i = -100; i < 5000*2 + 200; i++)
            {
                Assert.AreEqual(y.BinarySearch(i, Comparer<int>.Default), x.BinarySearch(i, Comparer<int>.Default));
            }
        }

        [Test, ExpectedException(ExpectedException=typeof(ArgumentOutOfRangeException))]
        public void RemoveAtOutOfRangeTest ()
        {
            // An initial capacity of 10 gives room but no items, so RemoveAt(0) on Count 0 must
            // throw.
            var x = new SegmentedList<int>(10, 10);
            x.RemoveAt(0);
        }
        
        
        [Test]
        public void RemoveAtTest()
        {
            var x = new SegmentedList<int>(4, 100);
            var y = new List<int>(4);
            
            for (int i = 0; i < 500; i++)
            {
                x.Add(i);
                y.Add(i);

            }
            // Removing index 200 from 500 items checks that later items shift down across array
            // boundaries.
            x.RemoveAt(200);
            y.RemoveAt(200);
            CompareListAndFragmentedList(x, y);

            // eliminate all from first to last
            while (y.Count > 0)
            {
                // Removing index 0 repeatedly drains the list from the front, comparing after
                // every step down to Count 0.
                x.RemoveAt(0);
                y.RemoveAt(0);
                CompareListAndFragmentedList(x, y);
            }


            var rand = new Random();
            // eliminate all in random order
            while (y.Count > 0)
            {
                int index = rand.Next(y.Count - 1);
                x.RemoveAt(index);
                y.RemoveAt(index);
                CompareListAndFragmentedList(x, y);
            }
        }

        /// <summary>
        /// Compares Count first, so the loop never indexes past either list, then reads x through
        /// its int indexer.
        /// </summary>
        static private void CompareListAndFragmentedList(SegmentedList<int> x, List<int> y)
        {
            Assert.AreEqual(y.Count, x.Count);

            for (int i = 0; i < y.Count; i++)
            {
                Assert.AreEqual(y[i], x[i]);
            }
        }    
    }
}
