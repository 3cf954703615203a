using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RALROVO.Db.Server.DataStorage;
using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Engine
{
    static class DataHelper
    {
        internal static int GetStructSize<T>() where T : struct
        {
            return Marshal.SizeOf(Activator.CreateInstance<T>());
        }

        /// <summary>
        /// For better performance we want to stay in Small Object Heckp. This is impirical result. Object too big become to LOH.
        /// Use this constat
        /// <para/>
        /// See books "Investigating .Net 4 memory issues" and "http://msdn.microsoft.com/en-us/magazine/cc534993.aspx" or similar
        /// for some information about Large Object Heap.
        /// </summary>
        private const int MaxSmallObjectSize = 85000;

        private const int IndexesCapacityCorrection = 10;

        /// <summary>
        /// Return count of items that we can safely stay in SHO. For indexes data we want to do so.
        /// <para/>
        /// See constant MaxSmallObjectSize
        /// </summary>
        internal static int GetLimitOfLOH(int itemSize)
        {
            // Rounds down to a multiple of 10; for 16-byte items, 85000 / 16 = 5312, which gives
            // 5310 items.
            return ((MaxSmallObjectSize / itemSize) / IndexesCapacityCorrection) * IndexesCapacityCorrection;
        }

        internal static T[] GetDataPart<T>(IList<T> data, int offset, int count, out bool moreDataAvailable)
        {
            moreDataAvailable = false;
            // An offset outside the list gives an empty array instead of an exception.
            if (offset < 0 || offset >= data.Count)
                return new T[] {};

            // Reports more data only when items remain after this page; offset 0 and count 10 over
            // 10 items gives false.
            if (offset + count < data.Count)
                moreDataAvailable = true;

            return data.Skip(offset).Take(count).ToArray();
        }

        /// <summary>
        /// Only bool, Int64, double, byte[], DateTime and String values convert; any other type, or
        /// null, gives null.
        /// </summary>
        internal static ValueItem CreateValueItem(StoredValue value)
        {
            if (value.Value == null)
                return null;

            var t = value.Value.GetType();

            if (t == typeof(bool))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (bool)value.Value);
            }
            else if (t == typeof(Int64))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (Int64)value.Value);
            }
            else if (t == typeof(double))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (double)value.Value);
            }
            else if (t == typeof(byte[]))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (byte[])value.Value);
            }
            else if (t == typeof(DateTime))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (DateTime)value.Value);
            }
            else if (t == typeof(String))
            {
                return new ValueItem(value.Timestamp, value.GoodThrough, value.Interval.TotalSeconds, (String)value.Value);
            }
            else
                return null;
        }
    }
}
