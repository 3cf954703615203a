/*
 * Models the stored history of one value property. A header names the project, data point and
 * property and holds a default interval, a state, an offset and error text. Each item holds a
 * value, its first-seen stamp, its last-good stamp and an optional interval. A null item interval
 * means the header interval applies, and Optimize re-picks the header interval as the most
 * frequent one. Item values are opaque, so an item's ReadFrom and WriteTo need a delegate
 * registered in the serialization parameters under the reader or writer key. Plain database-copy
 * aggregate types and a data-contract history descriptor follow.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History
{
	[SerializationGuid("BAA7A443-78CD-4E98-804C-A10B19E297E5")]
	public struct ValuePropertyHistoryItem : IRalrovoSerializable
	{
		/// <summary>
		/// Opaque here; its stored form is decided entirely by the delegate taken from the
		/// serialization parameters.
		/// </summary>
		public object Value;
		/// <summary>
		/// Stamp of the value's first occurence in the data source
		/// </summary>
		public DateTime TimeStamp;
		/// <summary>
		/// Last read for the value
		/// </summary>
		public DateTime GoodThrough;
		/// <summary>
		/// Null, pokud se jedná o interval, který jsme stanovili na základě intervalů [projektu, polohy alarmu v projektu]. 
		/// V opačném případě je to interval změřený pro tuto hodnotu datového zdroje.
		/// </summary>
		public TimeSpan? Interval;


		public ValuePropertyHistoryItem(object value, DateTime timeStamp, DateTime goodThrough, TimeSpan? interval)
		{
			Value = value;
			TimeStamp = timeStamp;
			GoodThrough = goodThrough;
			Interval = interval;
		}

		public string DefaultName
		{
			get { return "hv"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void ReadFrom(IReader reader)
		{
			// Without the reader delegate the whole item is skipped, attributes included, and its
			// fields keep their default values.
			var dataReader =
				reader.SerializationParameters.GetData<Func<IReader, object>>(ValuePropertyHistory.HistoryValueReaderSerializationParameter, null);
			if (dataReader != null)
			{
				TimeStamp = reader.ReadValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace,
				                                                         "ts", DateTimeHelper.UtcMin);
				// Defaults to the stamp just read, which is the same default WriteTo passes for
				// "gt".
				GoodThrough = reader.ReadValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace,
				                                                           "gt", TimeStamp);
				Interval = reader.ReadValueAsAttribute<TimeSpan>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace,
				                                                         "i", TimeSpan.MinValue);
				// A null Interval is stored by omitting "i", so the MinValue default is mapped
				// back to null.
				if (Interval == TimeSpan.MinValue)
					Interval = null;
				Value = dataReader(reader);
			}
		}

		public void WriteTo(IWriter writer)
		{
			// Without the writer delegate nothing of the item is written, mirroring ReadFrom.
			var dataWriter =
				writer.SerializationParameters.GetData<Action<IWriter, object>>(ValuePropertyHistory.HistoryValueWriterSerializationParameter, null);
			if (dataWriter != null)
			{
				writer.WriteValueAsAttribute(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "ts", TimeStamp);
				writer.WriteValueAsAttribute(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "gt", GoodThrough, TimeStamp);
				if (Interval != null)
					writer.WriteValueAsAttribute(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "i", Interval.Value);
				dataWriter(writer, Value);
			}
		}
	}
	/// <summary>
	/// Value history for single value property.
	/// </summary>
	[SerializationGuid("28DF627F-ED88-4363-9BD8-94C70DA904ED")]
	public class ValuePropertyHistory : IRalrovoSerializable
	{
		#region Constants
				
		public const string HistoryValueWriterSerializationParameter = "histValWriter";
		public const string HistoryValueReaderSerializationParameter = "histValReader";

		public const string ValuePropertyHistoryFileXmlNamespace= "http://dev.vendor.example/scada/history";

		#endregion

		#region Static read-only members

		/// <summary>
		/// One shared instance with an empty History list.
		/// </summary>
		public static readonly ValuePropertyHistory Empty = new ValuePropertyHistory();
		#endregion

		#region Member variables
		
		public string ErrorMessage;
		public Guid ProjectId;
		public Guid DpId;
		public string PropertyName;
		public int NextValueOffset;
	    /// <summary>
	    /// Default interval for items whose own Interval is null; Optimize may replace it.
	    /// </summary>
	    public TimeSpan Interval;
	    public string HistoryState;
		public List<ValuePropertyHistoryItem> History;
		#endregion

		#region Constructor
		public ValuePropertyHistory()
		{
			History = new List<ValuePropertyHistoryItem>();
		}
		#endregion

		/// <summary>
		/// Odstraní redundantní informaci o intervalu. 
		/// Resp. tato metoda položky v historii, které mají stejný interval jako historie reprezentovaná tímto objektem, upraví tak,
		/// aby všechny byly převedeny na tuplu: bezParametrů.
		/// K tomu využito další položky v historii, která s novým kandidátem na bezParametrů typem intervalu je zastoupena nejvíce-krát.
		/// </summary>
		public void Optimize()
		{
			// Works in two passes: first it counts each item's effective interval, then it
			// rewrites items around the most frequent one. Example: header 10s with items null,
			// null, 5s, 5s, 5s gives counts of 10s:2 and 5s:3, so 5s wins. The null items become
			// explicit 10s, the 5s items become null, and the header becomes 5s. An empty History
			// leaves everything unchanged.
			var occurencesCounter = new Dictionary<TimeSpan, int>();
			var maxInterval = this.Interval;
			var maxOcurrence = 0;

			for (int historyItemIndex = 0; historyItemIndex < History.Count; historyItemIndex++)
			{
				var valHist = History[historyItemIndex];

				// Null items count under the header interval, so the current default competes with
				// the explicit intervals.
				var thisIntervalTimeSpan = valHist.Interval ?? Interval;

				int thisIntervalOccurrenceCount;
				occurencesCounter.TryGetValue(thisIntervalTimeSpan, out thisIntervalOccurrenceCount);
				thisIntervalOccurrenceCount++;
				// The comparison is strict, so on a tie the interval that reached the count first
				// wins; for 5s, 10s, 5s, 10s the winner is 5s.
				if (maxOcurrence < thisIntervalOccurrenceCount)
				{
					maxOcurrence = thisIntervalOccurrenceCount;
					if (maxInterval != thisIntervalTimeSpan)
						maxInterval = thisIntervalTimeSpan;
				}
				occurencesCounter[thisIntervalTimeSpan] = thisIntervalOccurrenceCount;
			}
			// When the winner equals the header interval, null items stay null and only explicit
			// items equal to it are cleared.
			var modifyHistoryItems = this.Interval != maxInterval;
			for (int histItemIndex = 0; histItemIndex < History.Count; histItemIndex++)
			{
				var hist = History[histItemIndex];
				// Null items get the old header interval before the header is replaced below, so
				// each item keeps its effective interval.
				if (hist.Interval == null && modifyHistoryItems)
				{
					hist.Interval = this.Interval;
					// The item is a struct copy, so it must be written back into the list for the
					// change to stick.
					History[histItemIndex] = hist;
				}
				else if (hist.Interval == maxInterval)
				{
					hist.Interval = null;
					History[histItemIndex] = hist;
				}
			}
			this.Interval = maxInterval;
		}

		#region IRalrovoSerializable Members

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public string DefaultName
		{
			get { return "valPropHist"; }
		}

		public void ReadFrom(IReader reader)
		{
			ProjectId = reader.ReadValueAsAttribute<Guid>(ValuePropertyHistoryFileXmlNamespace , "projId", Guid.Empty);
			DpId = reader.ReadValueAsAttribute<Guid>(ValuePropertyHistoryFileXmlNamespace,  "dpId", Guid.Empty);
			PropertyName = reader.ReadValueAsAttribute<string>(ValuePropertyHistoryFileXmlNamespace, "propName", string.Empty).InternSafe();
			// A missing interval reads as TimeSpan.Zero.
			Interval = reader.ReadValueAsAttribute<TimeSpan>(ValuePropertyHistoryFileXmlNamespace, "interval", TimeSpan.Zero);
			HistoryState = reader.ReadValueAsAttribute<string>(ValuePropertyHistoryFileXmlNamespace, "historyState", string.Empty);
			NextValueOffset = reader.ReadValueAsAttribute<int>(ValuePropertyHistoryFileXmlNamespace,  "nextValOfs", 0);
			// Unlike the other header fields, the error text is read from an element rather than
			// an attribute.
			ErrorMessage = reader.ReadValueAsElement<string>(ValuePropertyHistoryFileXmlNamespace,  "errMsg", string.Empty);
			// A missing "vals" list leaves History empty; WriteTo skips both null and
			// empty lists.
			IList<ValuePropertyHistoryItem> list = reader.ReadListOfObjects<ValuePropertyHistoryItem>(ValuePropertyHistoryFileXmlNamespace, "vals");
			if (list != null)
				History = new List<ValuePropertyHistoryItem>(list);
			else
				History = new List<ValuePropertyHistoryItem>();
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "projId", ProjectId);
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "dpId", DpId);
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "propName", PropertyName);
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "interval", Interval);
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "historyState", HistoryState);
			writer.WriteValueAsAttribute(ValuePropertyHistoryFileXmlNamespace, "nextValOfs", NextValueOffset);
			writer.WriteValueAsElement(ValuePropertyHistoryFileXmlNamespace, "errMsg", ErrorMessage);
			if (History != null && History.Count > 0)
			{
				writer.WriteListOfObjects(ValuePropertyHistoryFileXmlNamespace, "vals", History);
			}
		}

		#endregion
	}

	#region deserialization of history data form database

	/// <summary>
	/// Plain data holder with no serialization or behavior of its own; its fields are stored as
	/// given.
	/// </summary>
	public class TimePoint_CopiedFromDb
	{
		public char Origin;
		public DateTime? Stamp;
		public double Value;

		public TimePoint_CopiedFromDb(char origin , DateTime? stamp , double value)
		{
			this.Origin = origin;
			this.Stamp = stamp;
			this.Value = value;
		}
	}

	public class Interval_CopiedFromDb
	{
		public int Flag { get; set; }

		public DateTime Begin { get; set; }
		public DateTime End { get; set; }
		public double DataQuality { get; set; }

		public TimePoint_CopiedFromDb Min { get; set; }
		public TimePoint_CopiedFromDb Max { get; set; }
		public TimePoint_CopiedFromDb Integral { get; set; }
		public TimePoint_CopiedFromDb WeightedAvg { get; set; }
		public TimePoint_CopiedFromDb Median { get; set; }
		public TimePoint_CopiedFromDb First { get; set; }
		public TimePoint_CopiedFromDb Last { get; set; }

		/// <summary>
		/// True only when all seven point properties are null; Flag, Begin, End and DataQuality are
		/// ignored.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (Min != null || Max != null)
					return false;
				if (Integral != null || WeightedAvg != null)
					return false;
				if (First != null || Last != null)
					return false;
				if (Median != null)
					return false;
				return true;
			}
		}
	}

	/// <summary>
	/// Pairs the key tuple described in its inline comments with the intervals found for that key.
	/// </summary>
	public struct VariableAggregate_CopiedFromDb
	{
		public Tuple<bool /* rawdata */, string /* datasource */, string /* datasourceItem */> Keys { get; set; }
		public Interval_CopiedFromDb[] Data { get; set; }
	}
	#endregion

	#region history descriptor from service to viewer

	/// <summary>
	/// Describes available value property history
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public struct ValueHistoryDescriptor
	{
		/// <summary>
		/// Both fields are marked as data members for data-contract serialization.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public Guid Id;
		[System.Runtime.Serialization.DataMember]
		public string Name;
		
		public ValueHistoryDescriptor(Guid id, string name)
		{
			this.Id = id;
			this.Name = name;
		}

		/// <summary>
		/// For the Name "Pump" this gives "Pump [Id: " followed by the Guid and "]"; a null Name
		/// leaves the text before the bracket empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} [Id: {1}]", Name, Id);
		}
	}

	#endregion
}
