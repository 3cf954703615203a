using System;

namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
	[Serializable]
	public class ValueItemsList
	{
        private System.Collections.ArrayList mValuesToSave;
        private ValueItemListDescription mListDescription;
        
        /// <summary>
		/// Number of items in the list
		/// </summary>
		public int Count
		{
			get 
			{ 
				return mValuesToSave.Count;
			}
		}

        /// <summary>
        /// An item in the list
        /// </summary>
        public ValueItem this[int index]
        {
            get
            {
                // The 'as' cast yields null instead of throwing if a stored entry is not a
                // ValueItem.
                return (mValuesToSave[index]) as ValueItem;
            }
        }

        /// <summary>
        /// The list description of this value item ist
        /// </summary>
        public ValueItemListDescription ListDescription
        {
            get
            {
                return mListDescription;
            }
            set
            {
                mListDescription = value;
            }
        }


		/// <summary>
		///  Creates an empty list
		/// </summary>
		public ValueItemsList()
        {
            mValuesToSave = new System.Collections.ArrayList();
            // A new list has no description until ListDescription is set, so readers must allow
            // null.
            mListDescription = null;
		}
        
        /// <summary>
        /// Adds an entry into the list
        /// </summary>
        /// <param name="valueToSave"></param>
        public void Add(ValueItem valueToSave)
        {
            // Null and duplicate entries are accepted; order of addition is kept.
            mValuesToSave.Add(valueToSave);
        }

        /// <summary>
        ///  Deletes an item from the list
        /// </summary>
		public void Delete(ValueItem item)
		{
            // Removes only the first entry equal to item; does nothing if it is absent or null.
            mValuesToSave.Remove(item);
		}

        /// <summary>
        /// Deletes an item from the list
        /// </summary>
		public void Delete(int index)
		{
            // Out-of-range indexes are ignored silently, unlike the indexer, which lets ArrayList
            // throw ArgumentOutOfRangeException.
            if (index >= 0 && index < mValuesToSave.Count)
                mValuesToSave.RemoveAt(index);
		}
	}
}
