/*
 * Holds the value history of one property, identified by project id, DpId and property name, as a
 * list of time-stamped items with a default interval. Item values are read and written through
 * delegates taken from the serialization parameters, so the history itself never handles value
 * types; without the matching delegate an item reads or writes nothing. Optimize moves the most
 * frequent item interval into the default Interval, clears it on the items that match, and keeps
 * the others explicit.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.SCADA.Shared.History
{
    [SerializationGuid("BAA7A443-78CD-4E98-804C-A10B19E297E5")]
    public struct ValuePropertyHistoryItem : IRalrovoSerializable
    {
        public object Value;
        public DateTime TimeStamp;
        public DateTime GoodThrough;
        /// <summary>
        /// Null means the item uses the owning history's Interval; Optimize sets and clears this to
        /// match.
        /// </summary>
        public TimeSpan? Interval;

        public ValuePropertyHistoryItem(object value, DateTime timeStamp, DateTime goodThrough, TimeSpan? interval = null)
        {
            Value = value;
            TimeStamp = timeStamp;
            GoodThrough = goodThrough;
            Interval = interval;
        }

        public string DefaultName => "hv";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // Without a reader delegate in the serialization parameters, nothing is read and the
            // item keeps its default field values.
            var histValReader = reader.SerializationParameters.GetData<Func<IReader, object>>(ValuePropertyHistory.HistoryValueReaderSerializationParameter);

            if (histValReader != null)
            {
                TimeStamp = reader.ReadValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "ts", DateTimeHelper.UtcMin);
                // A missing gt falls back to the item's own TimeStamp, which is why TimeStamp is
                // read first.
                GoodThrough = reader.ReadValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "gt", TimeStamp);
                // TimeSpan.MinValue marks an absent i attribute and is turned into null, so a
                // stored interval equal to TimeSpan.MinValue also reads back as null.
                Interval = reader.ReadValueAsAttribute<TimeSpan>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "i", TimeSpan.MinValue);
                if (Interval == TimeSpan.MinValue)
                    Interval = null;
                // The delegate reads the value last, after all of the item's attributes.
                Value = histValReader(reader);
            }
        }

        public void WriteTo(IWriter writer)
        {
            var histValWriter = writer.SerializationParameters.GetData<Action<IWriter, object>>(ValuePropertyHistory.HistoryValueWriterSerializationParameter);

            if (histValWriter != null)
            {
                writer.WriteValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "ts", TimeStamp);
                // TimeStamp is given as the default value, matching the reader's fallback for a
                // missing gt.
                writer.WriteValueAsAttribute<DateTime>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "gt", GoodThrough, TimeStamp);
                // A null Interval writes no i attribute, which reads back as null.
                if (Interval != null)
                {
                    writer.WriteValueAsAttribute<TimeSpan>(ValuePropertyHistory.ValuePropertyHistoryFileXmlNamespace, "i", Interval.Value);
                }
                histValWriter(writer, Value);
            }
        }
    }

    [SerializationGuid("28DF627F-ED88-4363-9BD8-94C70DA904ED")]
    public class ValuePropertyHistory : IRalrovoSerializable
    {
        /// <summary>
        /// Names of the serialization parameters that carry the item value writer
        /// (Action&lt;IWriter, object&gt;) and reader (Func&lt;IReader, object&gt;).
        /// </summary>
        public const string HistoryValueWriterSerializationParameter = "histValWriter";
        public const string HistoryValueReaderSerializationParameter = "histValReader";
        /// <summary>Set (true) where the history is written in its own "hist" node (format 2).</summary>
        public const string HistoryStorageFormatV2_ParamName = "histStorageFormatV2";

        public const string ValuePropertyHistoryFileXmlNamespace = "http://xml.example/scada/history";

        public static readonly ValuePropertyHistory Empty = new ValuePropertyHistory();
        public string ErrorMessage;

        public Guid ProjectId;
        public Guid DpId;
        public string PropertyName;

        public int NextValueOffset;
        /// <summary>
        /// Default interval for items whose own Interval is null.
        /// </summary>
        public TimeSpan Interval;
        public string HistoryState;

        public List<ValuePropertyHistoryItem> History;

        public ValuePropertyHistory()
        {
            History = new List<ValuePropertyHistoryItem>();
        }

        public string DefaultName => "valPropHist";

        /// <summary>
        /// Counts each item's effective interval (its own, or Interval when null) and picks the
        /// most frequent. On a tie, the interval that first reached the top count wins, and an
        /// empty History keeps Interval. If the winner differs from the old Interval, null items
        /// get the old Interval written in, and items equal to the winner are cleared. Example:
        /// with Interval 1s and items null, 5s, 5s, 5s, the counts are 1s:1 and 5s:3, so the first
        /// item becomes 1s, the other three become null and Interval becomes 5s.
        /// </summary>
        public void Optimize()
        {
            var intervalCountsTable = new Dictionary<TimeSpan, int>();
            var maxCountIntervalValue = Interval;
            var maxCountsValue = 0;

            for (var i = 0; i < History.Count; i++)
            {
                var currentInterval = History[i].Interval ?? Interval;

                intervalCountsTable.TryGetValue(currentInterval, out var currentCountsValue);
                currentCountsValue++;

                if (maxCountsValue < currentCountsValue)
                {
                    maxCountsValue = currentCountsValue;

                    if (maxCountIntervalValue != currentInterval)
                    {
                        maxCountIntervalValue = currentInterval;
                    }
                }

                intervalCountsTable[currentInterval] = currentCountsValue;
            }

            // When the winner already equals Interval, null items already mean the winner and are
            // left as they are.
            var shouldTryImplicit = (Interval != maxCountIntervalValue);

            for (var i = 0; i < History.Count; i++)
            {
                var currentItem = History[i];

                if (currentItem.Interval == null && shouldTryImplicit == true)
                {
                    currentItem.Interval = Interval;
                    History[i] = currentItem;
                    continue;
                }

                // Compares the nullable with the winner; a null interval never matches, so null
                // items are not touched here.
                if (currentItem.Interval == maxCountIntervalValue)
                {
                    currentItem.Interval = null;
                    History[i] = currentItem;
                    continue;
                }
            }

            // Set last, because both loops above need the old Interval.
            Interval = maxCountIntervalValue;
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute<Guid>(ValuePropertyHistoryFileXmlNamespace, "projId", Guid.Empty);
            DpId = reader.ReadValueAsAttribute<Guid>(ValuePropertyHistoryFileXmlNamespace, "dpId", Guid.Empty);
            PropertyName = reader.ReadValueAsAttribute<string>(ValuePropertyHistoryFileXmlNamespace, "propName", string.Empty).InternSafe();
            Interval = reader.ReadValueAsAttribute<TimeSpan>(ValuePropertyHistoryFileXmlNamespace, "interval", TimeSpan.Zero);
            HistoryState = reader.ReadValueAsAttribute<string>(ValuePropertyHistoryFileXmlNamespace, "historyState", string.Empty);
            NextValueOffset = reader.ReadValueAsAttribute<int>(ValuePropertyHistoryFileXmlNamespace, "nextValOfs", 0);
            // ErrorMessage is the only member read as an element; the other scalars are
            // attributes.
            ErrorMessage = reader.ReadValueAsElement<string>(ValuePropertyHistoryFileXmlNamespace, "errMsg", string.Empty);
            var valuesList = reader.ReadListOfObjects<ValuePropertyHistoryItem>(ValuePropertyHistoryFileXmlNamespace, "vals");
            if (valuesList != null)
            {
                History = new List<ValuePropertyHistoryItem>(valuesList);
            }
            else
            {
                // A missing list gives an empty History, as a new instance has.
                History = new List<ValuePropertyHistoryItem>();
            }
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

            // Empty or null histories write no "vals" element, which reads back as an empty History.
            if (History != null
                && History.Count > 0)
            {
                writer.WriteListOfObjects(ValuePropertyHistoryFileXmlNamespace, "vals", History);
            }
        }
    }
}
