using System;
using System.Xml;
using System.IO;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	/// <summary>
	/// This structure represents allowed Value in a period of time
	/// </summary>
	public struct TPGItem : IComparable
	{
		/// <summary>
		/// Start period
		/// </summary>
		public TimeSpan Start;
		/// <summary>
		/// End period
		/// </summary>
		public TimeSpan End;
		/// <summary>
		/// Bool value
		/// </summary>
		public bool BoolValue;
		/// <summary>
		/// Integer value
		/// </summary>
		public long Int64Value;
		/// <summary>
		/// Double value
		/// </summary>
		public double DoubleValue;
		/// <summary>
		/// Text value
		/// </summary>
		public String StringValue;
		/// <summary>
		/// ID
		/// </summary>
		public int ID;

		/// <summary>
		/// Empty value
		/// </summary>
		public static readonly TPGItem Zero = new TPGItem();
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="start">Start</param>
		/// <param name="end">End</param>
		/// <param name="bool_val">Bool value</param>
		/// <param name="int64_val">Integer Value</param>
		/// <param name="double_val">Double Value</param>
		/// <param name="string_val">Text value</param>
		/// <param name="ID_val">ID</param>
		public TPGItem(TimeSpan start, TimeSpan end, bool bool_val,
			long int64_val, double double_val, string string_val, int ID_val)
		{
			Start = start; End = end; BoolValue = bool_val;
			Int64Value = int64_val; DoubleValue = double_val;
			StringValue = string_val;
			ID = ID_val;
		}

		/// <summary>
		/// Equal function
		/// </summary>
		/// <param name="i1">Item 1</param>
		/// <param name="i2">Item 2</param>
		/// <returns>True if equal</returns>
		public static bool operator == (TPGItem i1, TPGItem i2)
		{
			// Only the values and Start are compared; End and ID do not affect equality. A NaN
			// DoubleValue makes an item unequal to itself.
			return (i1.Int64Value == i2.Int64Value) &&
				(i1.BoolValue == i2.BoolValue) &&
				(i1.DoubleValue == i2.DoubleValue) &&
				(i1.StringValue == i2.StringValue) &&
				(i1.Start == i2.Start);
		}

		/// <summary>
		/// Not equal function
		/// </summary>
		/// <param name="i1">Item 1</param>
		/// <param name="i2">Item 2</param>
		/// <returns>True if not equal</returns>
		public static bool operator != (TPGItem i1, TPGItem i2)
		{
			return !(i1 == i2);
		}

		/// <summary>
		/// Load an item from xml node
		/// </summary>
		/// <param name="item_node">XML node</param>
		/// <returns>Loaded item</returns>
		public static TPGItem LoadFromXML(XmlNode item_node)
		{
			// Elements that are missing keep their default values, unknown names are skipped, and
			// a repeated element overwrites the earlier one.
			TPGItem i = new TPGItem();
			foreach (XmlNode n in item_node)
			{
				switch (n.Name)
				{
					case "Start":
						i.Start = TimeSpan.FromTicks(XmlConvert.ToInt64(n.InnerText));
						break;
					case "End":
						i.End = TimeSpan.FromTicks(XmlConvert.ToInt64(n.InnerText));
						break;
					case "Bool":
						// Lowering the case lets "True" and "False" parse, since XmlConvert
						// accepts only lower-case words.
						i.BoolValue = XmlConvert.ToBoolean(n.InnerText.ToLower());
						break;
					case "Double":
						i.DoubleValue = XmlConvert.ToDouble(n.InnerText);
						break;
					case "Int64":
						i.Int64Value = XmlConvert.ToInt64(n.InnerText);
						break;
					case "String":
						i.StringValue = n.InnerText;
						break;
					case "ID":
						i.ID = XmlConvert.ToInt32(n.InnerText);
						break;
				}
			}
			return i;
		}

		// 为了兼容过程数据XML里的SetPointID问题
		/// <summary>
		/// 获取 Backward Compatibility ID
		/// </summary>
		public static int GetBackwardCompatibilityID(TPGItem tpgItem)
		{
			// Sums the three values into one number, e.g. BoolValue true, Int64Value 5 and
			// DoubleValue 2.5 give 1 + 5 + 2500 = 2506. The casts truncate, so different value
			// combinations can map to the same number.
			return (tpgItem.BoolValue ? 1 : 0) + (int)tpgItem.Int64Value + (int)(tpgItem.DoubleValue * 1000);
		}

		/// <summary>
		/// Save the item to the XML node
		/// </summary>
		/// <param name="writer">XML Writer</param>
		public void SaveToXML(XmlWriter writer)
		{
            // Times are stored as ticks so they round-trip exactly.
            writer.WriteElementString("Start", XmlConvert.ToString(this.Start.Ticks));
            writer.WriteElementString("End", XmlConvert.ToString(this.End.Ticks));
            writer.WriteElementString("Bool", XmlConvert.ToString(this.BoolValue));
            writer.WriteElementString("Double", XmlConvert.ToString(this.DoubleValue));
            writer.WriteElementString("Int64", XmlConvert.ToString(this.Int64Value));
            writer.WriteElementString("String", this.StringValue);
            writer.WriteElementString("ID", XmlConvert.ToString(this.ID));
		}

		/// <summary>
		/// Write the item to the stream
		/// </summary>
		/// <param name="writer">Stream</param>
		public void Write(BinaryWriter writer)
		{
			writer.Write(Start.Ticks);
			writer.Write(End.Ticks);
			writer.Write(BoolValue);
			writer.Write(DoubleValue);
			writer.Write(Int64Value);
			// This flag lets a null StringValue be told apart from an empty one, so a reader must
			// read it before the string. Fields must be read back in this exact order.
			writer.Write(StringValue != null);
			if (StringValue != null)
				writer.Write(StringValue);
			writer.Write(ID);
		}

		/// <summary>
		/// Read the item from the stream, in the order Write wrote it
		/// </summary>
		/// <param name="reader">Stream</param>
		public void Read(BinaryReader reader)
		{
			Start = new TimeSpan(reader.ReadInt64());
			End = new TimeSpan(reader.ReadInt64());
			BoolValue = reader.ReadBoolean();
			DoubleValue = reader.ReadDouble();
			Int64Value = reader.ReadInt64();
			StringValue = reader.ReadBoolean() ? reader.ReadString() : null;
			ID = reader.ReadInt32();
		}
		#region IComparable Members

		/// <summary>
		/// Compares To Function
		/// </summary>
		/// <param name="obj">object</param>
		/// <returns>Comparision result</returns>
		public int CompareTo(object obj)
		{
			// Sorting uses Start alone, and any object that is not a TPGItem orders before this
			// item.
			if (obj is TPGItem)
				return Start.Ticks.CompareTo(((TPGItem)obj).Start.Ticks);
			else
				return -1;
		}
		#endregion
	}
}
