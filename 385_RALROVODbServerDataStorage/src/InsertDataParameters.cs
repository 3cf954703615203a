/*
 * Describes one value to insert into a time line. It checks the value's type and records a size as
 * the value is set. The constructor also normalizes the interval and GoodThrough before
 * TimeLine.InsertData turns the struct into a StoredValue.
 */
using System;

namespace RALROVO.Db.Server.DataStorage
{
	[Serializable]
	public struct InsertDataParameters
	{
		public DateTime Timestamp;
		public DateTime GoodThrough;
		public bool ForceSave;
		public TimeSpan Interval;
		private object m_Value;
		private int m_DataSize;

		public object Value
		{
			get { return m_Value; }
			set
			{
				m_Value = value;
				// The type check and size are recomputed on every set.
				CheckValueTypeAndSetDataSize(value);
			}
		}

		/// <summary>
		/// the size in bytes. E.g. for strings it is the length, for byte[] the length of the array
		/// </summary>
		public int DataSize
		{
			get { return m_DataSize; }
		}

		public InsertDataParameters(object value, DateTime timestamp, DateTime goodThrough, TimeSpan interval, bool forceSave)
		{
			// A negative interval becomes zero, so StoredValue's prolongation limit (GoodThrough
			// plus 1.1 times Interval) never falls before GoodThrough.
			if (interval.TotalSeconds < 0)
				this.Interval = TimeSpan.Zero; // unnormalized
			else 
				this.Interval = interval;

			this.m_Value = value;
			this.ForceSave = forceSave;
			this.Timestamp = timestamp;

			// GoodThrough is raised to Timestamp when earlier, e.g. a 10:00 stamp with a 09:00
			// GoodThrough gives 10:00. This keeps GoodThrough >= Timestamp, which
			// StoredValue.EstimateUncompressedCount requires or it throws.
			if (timestamp <= goodThrough)
				this.GoodThrough = goodThrough;
			else
				this.GoodThrough = timestamp;
			
			// Every struct field must be assigned before the constructor can call an instance
			// method.
			this.m_DataSize = 0;
			CheckValueTypeAndSetDataSize(this.m_Value);
		}

		/// <summary>
		/// Types must match exactly: double, long, DateTime, string, bool, int or byte[]. A
		/// string's size is its character count, and null throws.
		/// </summary>
		private void CheckValueTypeAndSetDataSize(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			var type = value.GetType();

			if ((type == typeof(double)) || (type == typeof(long)) || (type == typeof(DateTime)))
			{
				m_DataSize = 8;
			}
			else if (type == typeof(string))
			{
				string text = (string)value;
				if (!string.IsNullOrEmpty(text))
					m_DataSize = text.Length;
				else
					m_DataSize = 0;
			}
			else if (type == typeof(bool))
			{
				m_DataSize = 1;
			}
			else if (type == typeof(Int32))
			{
				m_DataSize = 4;
			}
			else if (type == typeof(byte[]))
			{
				var data = (byte[])value;
				if (data != null)
					m_DataSize = data.Length;
				else
					m_DataSize = 0;
			}
			else
			{
				throw new ArgumentException("invalid parameters for insert value");
			}
		}
	}
}
