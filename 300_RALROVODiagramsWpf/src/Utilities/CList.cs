using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    /// This class provides generic List collection iplementation capable 
    /// of cloning itselft, or cloning a single range.
    /// </summary>
    /// <typeparam name="UType"></typeparam>
    public class CList<UType> : List<UType>, ICloneable
        where UType : ICloneable
    {
        static Type m_Type = typeof(UType);

        // this constructor allows cloning of the collection itself, and cloning of the items
        public CList(IEnumerable<UType> collection, bool deepcopy)
        {
            // A null item throws at Clone when deepcopy is true. In the shallow case the null item
            // is added.
            foreach ( UType item in collection)
            {
                // UType is constrained to ICloneable, so the as cast cannot produce null except
                // for a null item.
                ICloneable r2c = item as ICloneable;
                if (deepcopy)
                {
                    this.Add((UType) r2c.Clone());
                }
                else
                {
                    this.Add((UType) r2c);
                }
            }
       }

        // parameterless constructor...
        public CList()
            : base()
        {

        }

        // constructor which creates the list with some predefined capacity...
        public CList(int capacity)
            : base(capacity)
        {
        }

        public void AddRangeClone(IEnumerable<UType> collection)
        {
            foreach (UType item in collection)
            {
                ICloneable r2c = item as ICloneable;
                this.Add((UType)r2c.Clone());
            }
        }

        /// <summary>
        /// This method creates the clone of the range of items inside list...
        /// </summary>
        /// <param name="from"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public CList<UType> GetRangeClone(int from, int count)
        {
            CList<UType> outlist = new CList<UType>();
            // Indices run from 'from' to from + count - 1. Out-of-range values throw
            // ArgumentOutOfRangeException from the indexer, leaving no partial result returned.
            for (int i = 0; i < count; i++ )
            {
                outlist.Add((UType)this[i + from].Clone());
            }
            return outlist;
        }

        #region ICloneable Members

        /// <summary>
        /// Always a deep clone. Each item is cloned, unlike the constructor with deepcopy false.
        /// </summary>
        public object Clone()
        {
            CList<UType> outlist = new CList<UType>();

            foreach (UType item in this)
            {
                ICloneable r2c = item as ICloneable;
                outlist.Add((UType)r2c.Clone());
            }
            return outlist;
        }

        #endregion

    }

}
