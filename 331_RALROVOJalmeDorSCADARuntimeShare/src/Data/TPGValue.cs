/*
 * Holds a weekly schedule of values, where each item carries a start offset from Monday midnight
 * plus a bool, Int64, double and string value, and special events carry their own Start/End tick
 * window that overrides the weekly items. Every reader (XML node, XML string, blocking binary and
 * async stream) builds its item list and passes it through CreateWellDefined, so loaded items end
 * up sorted, deduplicated and within one week. The writers for the older format and the binary
 * writer emit an unfolded array with explicit End and ID fields, and readers normalize that back.
 * Lookups pick the special event covering a time first, then the weekly item in effect.
 * TPGCommunicationVariable keeps input, output and bad-communication default schedules and guards
 * input and output access with the base class SyncRoot.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;


namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data {
	/// <summary>
	/// Value type holding the schedule. Items is expected to be non-empty and sorted by Start,
	/// because FindItem indexes it without checking. The copy helpers, Clone and Assign allocate
	/// new arrays rather than sharing the source arrays.
	/// </summary>
	public struct TPGValue : IEnumerable {
		private TPGItem[] Items;
		public TPGItem[] SpecialEvents;
		public TPGItem CurrentValues;
		private readonly static TimeSpan SECONDS_IN_WEEK = TimeSpan.FromDays(7);

		/// <summary>
		/// Indexed by (int)DayOfWeek, which starts at Sunday = 0, so Sunday maps to 6 days and
		/// Monday to 0, making Monday the start of the week.
		/// </summary>
		private static TimeSpan[] m_time_from_monday_mignight = new TimeSpan[]{
																				  TimeSpan.FromDays(6),
																				  TimeSpan.FromDays(0),
																				  TimeSpan.FromDays(1),
																				  TimeSpan.FromDays(2),
																				  TimeSpan.FromDays(3),
																				  TimeSpan.FromDays(4),
																				  TimeSpan.FromDays(5)};

		/// <summary>
		/// Smallest value the lookups accept: one all-zero item starting at Monday midnight, so
		/// FindItem always has an item to return.
		/// </summary>
		public static TPGValue CreateMinimalWellDefined() {
			TPGValue result;
			result.Items=new TPGItem[1];
			result.SpecialEvents=null;
			result.Items[0]=TPGItem.Zero;
			result.CurrentValues=TPGItem.Zero;
			return result;
		}

		/// <summary>
		/// Returns a copy of items when they already pass IsWellDefined, and the minimal value for
		/// null or empty input. Otherwise it rebuilds the list by repeated selection: each pass
		/// picks the earliest item that starts after the last accepted one, starts in [0, 7 days)
		/// and differs in value from it. Example: starts 0h A, 8h B, 12h B, 18h A select 0h A, 8h
		/// B, 18h A, with 12h B dropped as a repeat of B.
		/// </summary>
		public static TPGValue CreateWellDefined(TPGItem[] items,TPGItem currentValues) {

			TPGValue result;

			if(IsWellDefined(items)) {
				result.Items=new TPGItem[items.Length];
				result.SpecialEvents=null;
				items.CopyTo(result.Items,0);
				result.CurrentValues=currentValues;
				return result;
			} else if(items==null||items.Length==0) {
				return CreateMinimalWellDefined();
			}
            
			TPGItem[] selectedItems=new TPGItem[items.Length];
			TPGItem lastAccepted=TPGItem.Zero;
			// A start of -1 s lets the first pass accept an item at exactly zero, since later
			// starts must be strictly greater than the last accepted start.
			lastAccepted.Start=TimeSpan.FromSeconds(-1);
			int count=0;
			for(int i=0;i<items.Length;i++) {
				int lowestIndex=-(1);
				// Starting at one week keeps items at or beyond 7 days from ever becoming the
				// lowest candidate.
				TimeSpan lowest=SECONDS_IN_WEEK;
				for(int j=0;j<items.Length;j++) {
					TPGItem candidate=items[j];
					if(candidate.Start.Ticks>=0&&(lowest>candidate.Start)&&(lastAccepted.Start<candidate.Start)) {
						// An item whose value equals the last accepted one is passed over without
						// blocking later items, so runs of equal values merge into their first
						// item.
						if(count==0||(lastAccepted.BoolValue!=candidate.BoolValue)||(lastAccepted.Int64Value!=candidate.Int64Value)||(lastAccepted.DoubleValue!=candidate.DoubleValue)||(lastAccepted.StringValue!=candidate.StringValue)) {
							lowestIndex=j;
							lowest=candidate.Start;
						}
					}
				}
				if(lowestIndex>(-(1))) {
					selectedItems[count]=items[lowestIndex];
					lastAccepted=items[lowestIndex];
					count=(count + 1);
				}
			}
			int start=0;

			// check if we have to skip the first interval...
			if(count>1) {
				TPGItem firstItem=selectedItems[0];
				TPGItem lastItem=selectedItems[(count - 1)];
				// FindItem applies the last item before the first item's start, so a first item
				// with the same value as the last is redundant. In the 0h A, 8h B, 18h A example
				// the result becomes 8h B, 18h A.
				if((firstItem.BoolValue==lastItem.BoolValue)&&(firstItem.Int64Value==lastItem.Int64Value)&&(firstItem.DoubleValue==lastItem.DoubleValue)&&(firstItem.StringValue==lastItem.StringValue)) {
					start=1;
				}
			}
			
			
			// All items had negative starts or starts beyond the week, so nothing was selected.
			if(count==0) {
				return CreateMinimalWellDefined();
			}
            result.CurrentValues=currentValues;
			result.Items=new TPGItem[count - start];
			result.SpecialEvents=null;
			int num_items_to_copy=result.Items.Length;
			int pos=start;
			for(int i=0;i<num_items_to_copy;i++) {
				result.Items[i]=selectedItems[pos];
				pos=pos + 1;
			}
			return result;
		}
            
		/// <summary>
		/// Normalizes the items of src and gives dst its own copy of the special events, so later
		/// changes to src arrays do not reach dst.
		/// </summary>
		public static void Assign(ref TPGValue dst, TPGValue src) {
			TPGValue copy=TPGValue.CreateWellDefined(src.Items,src.CurrentValues);
			if(src.SpecialEvents!=null) {
				copy.SpecialEvents=new TPGItem[src.SpecialEvents.Length];
				src.SpecialEvents.CopyTo(copy.SpecialEvents,0);
			}
			dst=copy;
		}

		/// <summary>
		/// Returns an empty array rather than null when Items is null.
		/// </summary>
		public TPGItem[] GetItemsCopy() {
			int len=(Items!=null ? Items.Length : 0);
			TPGItem[] result=new TPGItem[len];
			for(int i=0;i<len;i++) {
				result[i]=Items[i];
			}
			return result;
		}

		public TPGItem[] GetSpecialEventsCopy() {
			int len=(SpecialEvents!=null ? SpecialEvents.Length : 0);
			TPGItem[] result=new TPGItem[len];
			for(int i=0;i<len;i++) {
				result[i]=SpecialEvents[i];
			}
			return result;
		}

		public static TPGValue CreateWellDefined(TPGItem[] items) {
			return TPGValue.CreateWellDefined(items,TPGItem.Zero);
		}

		/// <summary>
		/// Example: Tuesday 10:30:00 gives 1 day plus 10:30. Only the time of day and weekday are
		/// used; the date and DateTimeKind are ignored.
		/// </summary>
		public static TimeSpan GetTimeFromMondayMidnight(DateTime base_time) {
			TimeSpan hours=new TimeSpan(0,base_time.Hour,base_time.Minute,base_time.Second,base_time.Millisecond);
			TimeSpan result=hours + m_time_from_monday_mignight[((int)base_time.DayOfWeek)];
			return result;
		}

		/// <summary>
		/// Special events are matched against absolute DateTime ticks with a start-inclusive,
		/// end-exclusive window. The first match in array order wins, and TPGItem.Zero means none
		/// matched.
		/// </summary>
		private static TPGItem FindSpecialEvent(TPGItem[] specialEvents,DateTime date) {
			if(specialEvents!=null) {
				foreach(TPGItem item in specialEvents){
					if(item.Start.Ticks<=date.Ticks&&item.End.Ticks>date.Ticks) {
						return item;
					}
				}
			}
			return TPGItem.Zero;
		}

		/// <summary>
		/// The != test uses TPGItem's operator, which compares the values and Start, to tell a
		/// found event from the Zero marker.
		/// </summary>
		private static TPGItem FindItem(DateTime dateTime,TPGValue tpg_value) {
			TPGItem result=FindSpecialEvent(tpg_value.SpecialEvents,dateTime);
			if(result != TPGItem.Zero) return result;

			TimeSpan time_from_monday_midnight=GetTimeFromMondayMidnight(dateTime);
			// Default is the last item: a time before Items[0].Start belongs to the interval that
			// wraps over Monday midnight from the end of the previous week.
			int item_index=tpg_value.Items.Length - 1;
			TPGItem item;
            int length = tpg_value.Items.Length;
            for (int i = 0; i < length; i++)
            {
                item = tpg_value.Items[i];
                // The first item starting after the time ends the search, and the item before it
                // is the one in effect. Example: items at 8h and 18h on Monday, time Monday 10h,
                // breaks at 18h and returns the 8h item.
                if (time_from_monday_midnight < item.Start)
                {
                    if (i > 0)
                    {
                        item_index = i - 1;
                    }
                    break;
                }
            }
            return tpg_value.Items[item_index];
        }

        /// <summary>
        /// Returns the time of the next weekly item boundary after date_time. Special events are
        /// not considered.
        /// </summary>
        public DateTime FindNextStep (DateTime date_time)
        {
            return FindNextStepPrivate (date_time, this);
        }

			
        private static DateTime FindNextStepPrivate(DateTime dateTime, TPGValue tpg_value)
        {
            TimeSpan time_from_monday_midnight = GetTimeFromMondayMidnight(dateTime);
			TPGItem item;

            if (tpg_value.Items.Length > 0)
            {
                // The default is the first item's start in the following week. Example: items at
                // Monday 8h and 18h, now Monday 20h, gives 8h - 20h + 168h = 156 h later, which is
                // next Monday 8h.
                DateTime result = dateTime.AddSeconds(tpg_value.Items[0].Start.TotalSeconds - time_from_monday_midnight.TotalSeconds + SECONDS_IN_WEEK.TotalSeconds);
                int num_items = tpg_value.Items.Length;
                for (int i = 0; i < num_items; i++)
                {
                    item = tpg_value.Items[i];
                    if (time_from_monday_midnight < item.Start)
                    {
                        // The first item starting later this week is the next step. From Monday
                        // 10h, the 18h item is 8 h ahead.
                        result = dateTime.AddSeconds(item.Start.TotalSeconds - time_from_monday_midnight.TotalSeconds);
                        break;
                    }
                }
                return result;
            }
			// An empty item list has no next step, so MaxValue is returned.
			return DateTime.MaxValue;
		}

		public static bool GetBoolValue(DateTime dateTime,TPGValue tpg_value) {
			TPGItem item=TPGValue.FindItem(dateTime,tpg_value);
			return item.BoolValue;
		}

		public static System.Int64 GetInt64Value(DateTime dateTime,TPGValue tpg_value) {
			TPGItem item=TPGValue.FindItem(dateTime,tpg_value);
			return item.Int64Value;
		}

		public static double GetDoubleValue(DateTime dateTime,TPGValue tpg_value) {
			TPGItem item=TPGValue.FindItem(dateTime,tpg_value);
			return item.DoubleValue;
		}

		public static string GetStringValue(DateTime dateTime,TPGValue tpg_value) {
			TPGItem item=TPGValue.FindItem(dateTime,tpg_value);
			return item.StringValue;
		}

		/// <summary>
		/// Recognizes the child elements Item, specialItem and CurrentValue and ignores all others.
		/// Items are normalized, while special events are kept in document order.
		/// </summary>
		public static TPGValue LoadFromXMLAndMakeWellDefined(XmlNode value_node) {
			ArrayList items=new ArrayList();
			ArrayList special_items=new ArrayList();
			TPGItem current_values=TPGItem.Zero;

			foreach(XmlNode node in value_node.ChildNodes) {
				if(node.Name=="Item") {
					items.Add(TPGItem.LoadFromXML(node));
				} else if(node.Name=="specialItem") {
					special_items.Add(TPGItem.LoadFromXML(node));
				} else if(node.Name=="CurrentValue") {
					current_values=TPGItem.LoadFromXML(node);
				}
			}

			TPGItem[] it=new TPGItem[items.Count];
			items.CopyTo(it);
			TPGValue result=TPGValue.CreateWellDefined(it,current_values);
			result.SpecialEvents=new TPGItem[special_items.Count];
			special_items.CopyTo(result.SpecialEvents);
            return result;
		}

		/// <summary>
		/// The fragment is wrapped in a tpgValue root so that several top-level elements parse as
		/// one document. XmlResolver is null so no external resources are fetched, and any failure
		/// while parsing or converting values yields the minimal value instead of an exception.
		/// </summary>
		public static TPGValue LoadFromXMLAndMakeWellDefined(string xmlString) {
			try  {
				XmlDocument value_doc=new XmlDocument();
				value_doc.XmlResolver=null;
				value_doc.LoadXml("<tpgValue>"+xmlString+"</tpgValue>");
				ArrayList items=new ArrayList();
				ArrayList special_items=new ArrayList();
				TPGItem current_values=TPGItem.Zero;

				foreach(XmlNode node in value_doc.DocumentElement.ChildNodes) {
					if(node.Name=="Item") {
						items.Add(TPGItem.LoadFromXML(node));
					} else if(node.Name=="specialItem") {
						special_items.Add(TPGItem.LoadFromXML(node));
					} else if(node.Name=="CurrentValue") {
						current_values=TPGItem.LoadFromXML(node);
					}
				}

				TPGItem[] it=new TPGItem[items.Count];
				items.CopyTo(it);
				TPGValue result=TPGValue.CreateWellDefined(it,current_values);
				result.SpecialEvents=new TPGItem[special_items.Count];
				special_items.CopyTo(result.SpecialEvents);
				return result;

			} catch {
				return CreateMinimalWellDefined();
			}
		}


		/// <summary>
		/// Writes the CurrentValue element first, then the unfolded items with computed End and ID,
		/// then the special events. Output is a sequence of sibling elements with no root, which
		/// the loaders wrap themselves.
		/// </summary>
		public void SaveToXMLWithBackwardCompatibility(XmlWriter writer) {

			writer.WriteStartElement("CurrentValue");
			CurrentValues.SaveToXML(writer);
			writer.WriteEndElement();

			if(Items!=null) {
				TPGItem[] it=CreateArrayWithBackwardCompatibility();
				if(it!=null) {
					for(int i=0;i<it.Length;i++) {
						writer.WriteStartElement("Item");
						it[i].SaveToXML(writer);
						writer.WriteEndElement();
					}
				}
			}
			if(SpecialEvents!=null) {
				foreach(TPGItem item in SpecialEvents) {
					writer.WriteStartElement("specialItem");
					item.SaveToXML(writer);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Same layout as the writer for the older format, but it writes Items exactly as stored,
		/// without computing End or ID and without prepending a wrap item.
		/// </summary>
		public void SaveToXMLInTheNewFormat(XmlWriter writer) {

			writer.WriteStartElement("CurrentValue");
			CurrentValues.SaveToXML(writer);
			writer.WriteEndElement();

			if(Items!=null) {
				for(int i=0;i<Items.Length;i++) {
					writer.WriteStartElement("Item");
					Items[i].SaveToXML(writer);
					writer.WriteEndElement();
				}
			}
			if(SpecialEvents!=null) {
				foreach(TPGItem item in SpecialEvents) {
					writer.WriteStartElement("specialItem");
					item.SaveToXML(writer);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// The stream is rewound after flushing so that the reader starts at the first written
		/// byte.
		/// </summary>
		public string GetXmlString() {
			using(MemoryStream buf=new MemoryStream()) {
				XmlWriter writer=new XmlTextWriter(buf,System.Text.Encoding.UTF8);
				SaveToXMLWithBackwardCompatibility(writer);
				writer.Flush();
				buf.Seek(0,SeekOrigin.Begin);
				StreamReader stream=new StreamReader(buf);
				return stream.ReadToEnd();
			}
		}

		/// <summary>
		/// Turns start-only items into explicit intervals ending one second before the next start,
		/// with the last ending at 7 days minus 1 s. When the first item does not start at zero, a
		/// copy of the last item is prepended to cover the span from zero. Example: 8h B, 18h A
		/// gives 0:00–7:59:59 A, 8h–17:59:59 B, 18h–167:59:59 A. Returns null for null or empty
		/// Items.
		/// </summary>
		public TPGItem[] CreateArrayWithBackwardCompatibility() {
			
			// prepare the unfolded array... that means we have start and end...
			if(Items!=null && Items.Length!=0) {
				bool add_first=false;
				int unfolded_items_count=Items.Length;
				if(Items[0].Start.Ticks!=0) {
					add_first=true;
					unfolded_items_count+=1;
				}
				int current=0;

				TimeSpan span=TimeSpan.FromSeconds(1);
				TPGItem[] unfolded_items=new TPGItem[unfolded_items_count];

				if(add_first) {
					TPGItem itemAdd=Items[Items.Length-1];
					itemAdd.Start=TimeSpan.FromTicks(0);
					itemAdd.End=Items[0].Start-span;
					// The ID is recomputed from the values of the copy, after its Start and End
					// are set.
					itemAdd.ID=TPGItem.GetBackwardCompatibilityID(itemAdd);
					unfolded_items[current]=itemAdd;
					current+=1;
				}
				int last_item_number=Items.Length-1;
				for(int i=0;i<=last_item_number;i++) {
					TPGItem item=Items[i];
					item.End=(i==last_item_number) ? SECONDS_IN_WEEK-span : Items[i+1].Start-span;
					item.ID=TPGItem.GetBackwardCompatibilityID(item);
					unfolded_items[current]=item;
					current+=1;
				}
				return unfolded_items;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Layout: an optional Int16 version (1 when unversioned), the current values, an Int32
		/// item count, the items, and then, only for version above 1, an Int32 count and the
		/// special events. A negative count throws InvalidDataException before any list is built.
		/// </summary>
		public static TPGValue Read (BinaryReader reader, bool versionedData) {
			short version= 1;
			if (versionedData) {
				version = reader.ReadInt16 ();
			}

			TPGValue tpg;
			TPGItem currentValues = TPGItem.Zero;
			currentValues.Read (reader);

			int count = reader.ReadInt32 ();
			if (count < 0) {
				throw new InvalidDataException ("Invalid TPG item count.");
			}
			List<TPGItem> itemsList = new List<TPGItem> ();
			for (int i = 0; i < count; i++) {
				TPGItem item = new TPGItem ();
				item.Read (reader);
				itemsList.Add (item);
			}

			// Normalization undoes the unfolding done by Write. The 0h A, 8h B, 18h A array fails
			// IsWellDefined because its first and last values match, so the rebuild drops the
			// leading item and returns 8h B, 18h A.
			tpg = CreateWellDefined (itemsList.ToArray (), currentValues);

			if (version > 1) {
				int specialCount = reader.ReadInt32 ();
				if (specialCount < 0) {
					throw new InvalidDataException ("Invalid TPG special event count.");
				}
				List<TPGItem> specialList = new List<TPGItem> ();
				for (int i = 0; i < specialCount; i++) {
					TPGItem item = new TPGItem ();
					item.Read (reader);
					specialList.Add (item);
				}
				tpg.SpecialEvents = specialList.ToArray ();
			}

			return tpg;
		}

		/// <summary>
		/// Mirrors Read for a stream that is filled asynchronously. Each EnsureByteCount waits
		/// until enough bytes are buffered before the fixed-size little-endian read that follows
		/// it.
		/// </summary>
		public async static System.Threading.Tasks.Task<TPGValue> ReadNonBlock (RALROVO.Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, RALROVO.AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream, bool versionedData) {
			short version= 1;
			if (versionedData) {
				await Helpers.EnsureByteCount (dataCommunicator, stream, sizeof(Int16));
				version = RALROVO.Core.Platforms.GenericBitConverter.ReadInt16 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);
			}

			TPGItem currentValues = await TPGItem.ReadNonBlock (dataCommunicator, stream);

			await Helpers.EnsureByteCount (dataCommunicator, stream, sizeof(Int32));
			int count = RALROVO.Core.Platforms.GenericBitConverter.ReadInt32 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);
			if (count < 0) {
				throw new InvalidDataException ("Invalid TPG item count.");
			}
			List<TPGItem> itemsList = new List<TPGItem> ();
			for (int i = 0; i < count; i++) {
				itemsList.Add (await TPGItem.ReadNonBlock (dataCommunicator, stream));
			}

			TPGValue tpg = CreateWellDefined (itemsList.ToArray (), currentValues);

			if (version > 1) {
				await Helpers.EnsureByteCount (dataCommunicator, stream, sizeof(Int32));
				int specialCount = RALROVO.Core.Platforms.GenericBitConverter.ReadInt32 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);
				if (specialCount < 0) {
					throw new InvalidDataException ("Invalid TPG special event count.");
				}
				List<TPGItem> specialList = new List<TPGItem> ();
				for (int i = 0; i < specialCount; i++) {
					specialList.Add (await TPGItem.ReadNonBlock (dataCommunicator, stream));
				}
				tpg.SpecialEvents = specialList.ToArray ();
			}

			return tpg;
		}

		/// <summary>
		/// Writes version 2 when versioned, so Read on the other side expects special events.
		/// Unversioned output omits special events entirely, matching Read's version-1 path.
		/// </summary>
		public void Write (BinaryWriter writer, bool versionedTpg) {

			if (versionedTpg) {
				writer.Write ((short)2);
			}

			CurrentValues.Write (writer);
			TPGItem[] itemsWithBackwardCompatibility = CreateArrayWithBackwardCompatibility ();
			if (itemsWithBackwardCompatibility != null) {
				writer.Write (itemsWithBackwardCompatibility.Length);
				for (int i = 0; i < itemsWithBackwardCompatibility.Length; i++) {
					itemsWithBackwardCompatibility[i].Write (writer);
				}
			} else {
				// A zero count keeps the layout readable when there are no items.
				writer.Write (0);
			}

			if (versionedTpg) {
				if (SpecialEvents != null) {
					writer.Write (SpecialEvents.Length);
					for (int i = 0; i < SpecialEvents.Length; i++) {
						SpecialEvents[i].Write (writer);
					}
				} else {
					writer.Write (0);
				}
			}
		}

		/// <summary>
		/// Stores the special event or weekly item in effect at date_time, using the same rules as
		/// FindItem.
		/// </summary>
		public void SetCurrentValues(DateTime date_time) {
			CurrentValues=TPGValue.FindItem(date_time,this);
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return Items.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Accepts a non-empty list whose starts lie in [0, 7 days) and strictly ascend, where
		/// adjacent items differ in at least one value, and where, for two or more items, the first
		/// and last differ in Bool, Int64 or Double. Example: 8h B, 18h A passes, while 0h A, 8h B,
		/// 18h A fails on the first/last check.
		/// </summary>
		public static bool IsWellDefined(TPGItem[] items) {
			if((items!=null)&&(items.Length>0)) {
				if(items.Length>1) {
					TPGItem first=items[0];
					TPGItem last=items[items.Length-1];
					if((first.BoolValue==last.BoolValue) && (first.Int64Value==last.Int64Value) && (first.DoubleValue==last.DoubleValue)) {
						return false;
					}
					for(int i=0;i<items.Length-1;i++) {
						TPGItem current=items[i];
						TPGItem next=items[i+1];
						if((current.Start>=next.Start)||(current.Start.Ticks<0)||(current.Start>=SECONDS_IN_WEEK)||(current.BoolValue==next.BoolValue && current.Int64Value==next.Int64Value && current.DoubleValue==next.DoubleValue && current.StringValue==next.StringValue)) {
							return false;
						}
					}
					return ((items[items.Length-1].Start.Ticks>=0)&(items[items.Length-1].Start<SECONDS_IN_WEEK));
				} else {
					return ((items[0].Start.Ticks>=0)&(items[0].Start<SECONDS_IN_WEEK));
				}
			} else {
				return false;
			}
		}

		/// <summary>
		/// Sorts the passed list in place by Start before copying it, so the caller's ArrayList is
		/// reordered.
		/// </summary>
		public static TPGItem[] CreateWellDefinedSpecialEvents(ArrayList special_events) {
			special_events.Sort(new StartTPGComparer());
			TPGItem[] result=new TPGItem[special_events.Count];
			special_events.CopyTo(result);
			return result;
		}

		#region override Object methods
		/// <summary>
		/// Equal when both the item arrays and the special event arrays match; CurrentValues is not
		/// compared.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj!=null && obj.GetType()==typeof(TPGValue)) {
				TPGValue other=(TPGValue)(obj);
				if(CompareItems(this.Items,other.Items,false) && CompareItems(this.SpecialEvents,other.SpecialEvents,true)) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Two null arrays are equal, a null and a non-null array are not, and items are compared
		/// position by position. End is included only for special events, because weekly items
		/// derive End from the next start. ID is never compared.
		/// </summary>
		private static bool CompareItems(TPGItem[] x,TPGItem[] y,bool isSpecialEvents) {
			if(x==null && y==null) {
				return true;
			} else if(x==null || y==null) {
				return false;
			} else if(x.Length!=y.Length) {
				return false;
			} else {
				for(int i=0;i<x.Length;i++) {
					if((x[i].Start!=y[i].Start ||
						(isSpecialEvents && (x[i].End!=y[i].End)) ||
						x[i].BoolValue!=y[i].BoolValue ||
						x[i].DoubleValue!=y[i].DoubleValue ||
						x[i].Int64Value!=y[i].Int64Value ||
						x[i].StringValue!=y[i].StringValue)) {
						return false;
					}
				}
				return true;
			}
		}
		#endregion

		/// <summary>
		/// Arrays are copied, and a null Items or SpecialEvents becomes an empty array in the
		/// clone.
		/// </summary>
		public TPGValue Clone() {
			TPGValue result=new TPGValue();
			result.Items=GetItemsCopy();
			result.SpecialEvents=GetSpecialEventsCopy();
			result.CurrentValues=CurrentValues;
			return result;
		}
	}

	/// <summary>
	/// Returns 0 when Bool, Double and Int64 match and -1 otherwise, including for non-TPGItem
	/// arguments, so it only signals value equality and is not an ordering.
	/// </summary>
	public class TPGComparer : IComparer {

		#region IComparer Members

		public int Compare(object x, object y) {
			if(x is TPGItem && y is TPGItem) {
				TPGItem xx=(TPGItem)x;
				TPGItem yy=(TPGItem)y;
				if(xx.BoolValue==yy.BoolValue && xx.DoubleValue==yy.DoubleValue && xx.Int64Value==yy.Int64Value) {
					return 0;
				}
			}
			return -(1);
		}

		#endregion
	}

	/// <summary>
	/// Orders items by Start. Non-TPGItem arguments compare as -1.
	/// </summary>
	public class StartTPGComparer : IComparer {

		#region IComparer Members

		public int Compare(object x, object y) {
			if(x is TPGItem && y is TPGItem) {
				TPGItem xx=(TPGItem)x;
				TPGItem yy=(TPGItem)y;
				return xx.Start.CompareTo(yy.Start);
			}
			return -(1);
		}

		#endregion
	}

	/// <summary>
	/// One schedule entry. For weekly items Start is an offset from Monday midnight, while for
	/// special events Start and End are compared with absolute DateTime ticks.
	/// </summary>
	public struct TPGItem : IComparable {
		public static readonly TPGItem Zero=new TPGItem(TimeSpan.Zero,TimeSpan.Zero,false,0,0.0,string.Empty,0);

		public TimeSpan Start;
		public TimeSpan End;
		public bool BoolValue;
		public Int64 Int64Value;
		public double DoubleValue;
		public string StringValue;
		public int ID;

		public TPGItem(TimeSpan start,TimeSpan end,bool bool_val, Int64 int64_val, double double_val,string string_val, int ID_val) {
			this.Start=start;
			this.End=end;
			this.BoolValue=bool_val;
			this.Int64Value=int64_val;
			this.DoubleValue=double_val;
			this.StringValue=string_val;
			this.ID=ID_val;
		}

		/// <summary>
		/// Compares the four values and Start; End and ID are ignored.
		/// </summary>
		public static bool operator ==(TPGItem i1,TPGItem i2) {
			return (i1.Int64Value==i2.Int64Value && i1.BoolValue==i2.BoolValue && i1.DoubleValue==i2.DoubleValue && i1.StringValue==i2.StringValue && i1.Start==i2.Start);
		}

		public static bool operator !=(TPGItem i1,TPGItem i2) {
			return !(i1==i2);
		}

		/// <summary>
		/// Unknown child elements are ignored, and fields with no element keep their defaults, so
		/// StringValue stays null without a String element.
		/// </summary>
		public static TPGItem LoadFromXML(XmlNode item_node) {

			TPGItem item=new TPGItem();

			foreach(XmlNode node in item_node) {

				switch(node.Name) {
					case "Start":
						item.Start=TimeSpan.FromTicks(XmlConvert.ToInt64(node.InnerText));
						break;
					case "End":
						item.End=TimeSpan.FromTicks(XmlConvert.ToInt64(node.InnerText));
						break;
					case "Bool":
						// Lowercasing lets values such as "True" pass XmlConvert.ToBoolean, which
						// accepts only lowercase true/false or 1/0.
						item.BoolValue=XmlConvert.ToBoolean(node.InnerText.ToLower());
						break;
					case "Double":
						item.DoubleValue=XmlConvert.ToDouble(node.InnerText);
						break;
					case "Int64":
						item.Int64Value=XmlConvert.ToInt64(node.InnerText);
						break;
					case "String":
						item.StringValue=node.InnerText;
						break;
					case "ID":
						item.ID=XmlConvert.ToInt32(node.InnerText);
						break;
				}

			}

			return item;
		}

		/// <summary>
		/// Example: Bool true, Int64 5, Double 2.5 gives 1 + 5 + 2500 = 2506. The double is scaled
		/// by 1000 and truncated to int.
		/// </summary>
		public static int GetBackwardCompatibilityID(TPGItem tpgItem) {
			return ((tpgItem.BoolValue ? 1 : 0) + (int)(tpgItem.Int64Value) + (int)(tpgItem.DoubleValue*1000));
		}

		public void SaveToXML(XmlWriter writer) {

			writer.WriteElementString("Start",XmlConvert.ToString(this.Start.Ticks));
			writer.WriteElementString("End",XmlConvert.ToString(this.End.Ticks));
			writer.WriteElementString("Bool",XmlConvert.ToString(this.BoolValue));
			writer.WriteElementString("Double",XmlConvert.ToString(this.DoubleValue));
			writer.WriteElementString("Int64",XmlConvert.ToString(this.Int64Value));
			writer.WriteElementString("String",this.StringValue);
			writer.WriteElementString("ID",XmlConvert.ToString(this.ID));
		}

		/// <summary>
		/// Field order must match Write. A boolean flag before the string tells a null string apart
		/// from an empty one.
		/// </summary>
		public void Read (BinaryReader reader) {
			Start = new TimeSpan (reader.ReadInt64 ());
			End = new TimeSpan (reader.ReadInt64 ());
			BoolValue = reader.ReadBoolean ();
			DoubleValue = reader.ReadDouble ();
			Int64Value = reader.ReadInt64 ();
			if (reader.ReadBoolean ()) {
				StringValue = reader.ReadString ();
			} else {
				StringValue = null;
			}
			ID = reader.ReadInt32 ();
		}

		internal async static System.Threading.Tasks.Task<TPGItem> ReadNonBlock (RALROVO.Core.Networking.Tcp.Server.IDataCommunicator dataCommunicator, RALROVO.AlvoTixProxy.Engine.MemoryStreamWithDifferentReadAndWritePosition stream) {
			// The 34 bytes are the fixed-size part before the string: two Int64 ticks (16), a bool
			// byte (1), a double (8), an Int64 (8) and the string flag (1). The ID is awaited
			// separately because it follows the variable-length string.
			await Helpers.EnsureByteCount (dataCommunicator, stream, 34);

			TPGItem tpgItem = new TPGItem ();
			tpgItem.Start = new TimeSpan (RALROVO.Core.Platforms.GenericBitConverter.ReadInt64 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream));
			tpgItem.End = new TimeSpan (RALROVO.Core.Platforms.GenericBitConverter.ReadInt64 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream));

			tpgItem.BoolValue = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream) > 0;
			tpgItem.DoubleValue = RALROVO.Core.Platforms.GenericBitConverter.ReadFloat64 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);
			tpgItem.Int64Value = RALROVO.Core.Platforms.GenericBitConverter.ReadInt64 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);

			bool isStringValue = RALROVO.Core.Platforms.GenericBitConverter.ReadUInt8 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream) > 0;
			if (isStringValue) {
				tpgItem.StringValue = await Helpers.ReadStringFromStream (dataCommunicator, stream);
			} else {
				tpgItem.StringValue = null;
			}

			await Helpers.EnsureByteCount (dataCommunicator, stream, 4);
			tpgItem.ID = RALROVO.Core.Platforms.GenericBitConverter.ReadInt32 (RALROVO.Core.Platforms.Endianness.LittleEndian, stream);

			return tpgItem;
		}

		public void Write (BinaryWriter writer) {
			writer.Write (	Start.Ticks);
			writer.Write (	End.Ticks);
			writer.Write (	BoolValue);
			writer.Write (	DoubleValue);
			writer.Write (	Int64Value);
			writer.Write (	StringValue == null ? false : true);
			if (StringValue != null) {
				writer.Write (StringValue);
			}
			writer.Write (	ID);
		}

		#region IComparable Members
		/// <summary>
		/// Orders items by Start ticks. Non-TPGItem arguments compare as -1.
		/// </summary>
		public int CompareTo(object obj) {
			if(obj is TPGItem) {
				TPGItem comp=(TPGItem)obj;
				return Start.Ticks.CompareTo(comp.Start.Ticks);
			} 
			return -(1);
		}

		#endregion

		public override string ToString() {
			return "TPG Item: "+Start.ToString()+" - "+BoolValue.ToString()+"/"+DoubleValue.ToString()+"/"+Int64Value.ToString()+"/"+StringValue;
		}
	}

	/// <summary>
	/// Communication variable carrying a schedule. Input and output values are read and written
	/// under SyncRoot, and the bad-communication default stands in for input that arrives with bad
	/// quality.
	/// </summary>
	public class TPGCommunicationVariable : CommunicationVariable {
		private TPGValue m_input_value;
		private TPGValue m_output_value;
		private TPGValue m_DefaultBadComm;

		/// <summary>
		/// The same initial value seeds input, output and the bad-communication default. Being a
		/// struct, each field gets its own copy, but the copies share the Items and SpecialEvents
		/// arrays.
		/// </summary>
		public TPGCommunicationVariable (string name, string unit, ValueAccess value_access, TPGValue init_value, Guid guid) : base (name, unit, value_access, guid) {
			m_input_value = init_value;
			m_output_value = init_value;
			m_DefaultBadComm = init_value;
		}

		public override Type UnderlyingType { 
			get {
				return typeof(TPGValue);
			}
		}

		public override object GetValue (ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
			return GetTPGValue (type, out value_data, transformation);
		}

		public TPGValue GetTPGValue (ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
			lock(SyncRoot) {
				if(type == ValueSelection.Input) {
					value_data = m_input_value_data;
					return m_input_value;
				} else {
					value_data = m_output_value_data;
					return m_output_value;
				}
			}
		}

		/// <summary>
		/// The scalar getters and setters throw, so callers must go through GetValue/SetValue or
		/// the schedule-specific methods.
		/// </summary>
		public override double GetDouble(ValueSelection type, out RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("TPG doesn't have a double value.");
		}

		public override bool GetBool (ValueSelection type, out RuntimeValueAttributes value_data, ValueTransformation transformation) {
			throw new ApplicationException("TPG doesn't have a bool value.");
		}

		public override Int64 GetInt64(ValueSelection type, out RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("TPG doesn't have a long value.");
		}

		public override string GetString(ValueSelection type, out RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("TPG doesn't have a string value.");
		}

		public override void SetDoubleValue(ValueSelection type, double val, RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("not implemented for TPG");
		}

		/// <summary>
		/// Values that are not a TPGValue are ignored, and any exception raised while setting is
		/// discarded.
		/// </summary>
		public override void SetValue(ValueSelection type, object val, RuntimeValueAttributes value_data,ValueTransformation transformation) {
			try {
				if(val is TPGValue) {
					TPGValue tpg=(TPGValue) val;
					SetTPGValue(type,tpg,value_data,transformation);
				}
			} catch {}
		}

		public override void SetBoolValue (ValueSelection type, bool val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
			throw new ApplicationException("not implemented for TPG");
		}

		/// <summary>
		/// Input with bad quality is replaced by the default when m_UseDefaultValueIfBadComm is
		/// set, but the reported attributes are stored either way. Handlers run after the lock is
		/// released.
		/// </summary>
		public void SetTPGValue (ValueSelection type, TPGValue val, RuntimeValueAttributes value_data, ValueTransformation transformation) {
			lock(SyncRoot) {
				if(type == ValueSelection.Input) {
					if ( m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad ) {
						m_input_value = m_DefaultBadComm;
					} else {
						m_input_value = val;
					}
					m_input_value_data = value_data;
				} else {
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}

			CallValueSetEventHandlers(type);
		}

		protected override void SetDefaultBadCommValue () {
			m_input_value = m_DefaultBadComm;
		}

		#region Need to override ??
		public override void SetInt64Value(ValueSelection type, long val, RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("not implemented for TPG");
		}

		public override void SetStringValue(ValueSelection type, string val, RuntimeValueAttributes value_data,ValueTransformation transformation) {
			throw new ApplicationException("not implemented for TPG");
		}
		#endregion

		#region From the base class
		
		/// <summary>
		/// Serializes only the input value, in the format with End and ID.
		/// </summary>
		public override string GetStringForStorage(out RuntimeValueAttributes value_data) {
			lock (SyncRoot) {
				value_data = m_input_value_data;
				using (StringWriter stringWriter = new StringWriter (System.Globalization.CultureInfo.InvariantCulture)) {
					XmlTextWriter writer = new XmlTextWriter (stringWriter);
					m_input_value.SaveToXMLWithBackwardCompatibility (writer);
					writer.Close ();
					return stringWriter.ToString ();
				}
			}
		}

		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data) {
			lock (SyncRoot) {
				m_input_value_data = value_data;
				// The stored text is a rootless fragment, so it is wrapped in a Value element, and
				// ChildNodes[0] is that element. Any parse failure leaves the minimal value in
				// place.
				val="<Value>"+val+"</Value>";
				try {
					XmlDocument doc=new XmlDocument();
					doc.XmlResolver=null;
					doc.LoadXml(val);
					m_input_value=TPGValue.LoadFromXMLAndMakeWellDefined((XmlNode)(doc.ChildNodes[0]));
				} catch(Exception) {
					m_input_value=TPGValue.CreateMinimalWellDefined();
				}
			}
		}

		public override string GetDefaultValueIfBadCommStringForStorage() {
			using (StringWriter stringWriter = new StringWriter ( System.Globalization.CultureInfo.InvariantCulture)) {
				XmlTextWriter writer=new XmlTextWriter(stringWriter);
				m_DefaultBadComm.SaveToXMLWithBackwardCompatibility(writer);
				writer.Close();
				return stringWriter.ToString();
			}
		}

		/// <summary>
		/// Same wrapping and fallback as SetFromStorageString, applied to the bad-communication
		/// default.
		/// </summary>
		public override void SetDefaultValueIfBadCommFromStorageString(string val) {
			val="<Value>"+val+"</Value>";
			try {
				XmlDocument doc=new XmlDocument();
				doc.XmlResolver=null;
				doc.LoadXml(val);
				m_DefaultBadComm=TPGValue.LoadFromXMLAndMakeWellDefined((XmlNode)(doc.ChildNodes[0]));
			} catch(Exception) {
				m_DefaultBadComm=TPGValue.CreateMinimalWellDefined();
			}
		}

		public override object GetDefaultValueIfBadComm () {
			return m_DefaultBadComm;
		}

		/// <summary>
		/// A null or non-TPGValue argument makes the cast throw, and the exception is swallowed,
		/// leaving the previous default unchanged.
		/// </summary>
		public override void SetDefaultValueIfBadComm (object val) {
			try {
				m_DefaultBadComm=(TPGValue)val;
			} catch {}
		}
		#endregion
	}
}
