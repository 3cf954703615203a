/*
 * Reads time-button settings and bit masks from XML and tests numbers against the masks. A BitMask
 * is an array of BitMasked entries, each pairing a bit position with a required value: False, True
 * or DontCare. There are two formats. "bitConfig" holds "b" elements with a pos attribute and the
 * text "1", "0" or "x". "BitMask" holds "Bit" elements with a BitPosition attribute, and their
 * text is given to Auxiliary.EnumParse. Each loader stops at its own end tag, and bad entries fall
 * back to defaults.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Touchscreen
{
	public struct TimeButtonFunction
	{
		/// <summary>
		/// Time comes from the Value attribute of the Time child, and DefaultValue from the
		/// DefaultValue child; a missing or invalid value leaves 0.
		/// </summary>
		public int Time;
		public long DefaultValue;

		public static TimeButtonFunction LoadFromXML(System.Xml.XmlReader reader)
		{
			TimeButtonFunction _result = new RALROVO.AlvoTix.Touchscreen.TimeButtonFunction();

			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							// Its own end tag ends it (a plain continue would skip the check below).
							if(reader.LocalName == "TimeButton")
								break;
							continue;
						}

						switch(reader.LocalName)
						{
							case "Time":
								_result.Time = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								break;
							case "DefaultValue":
								_result.DefaultValue = XmlConvert.ToInt64(Auxiliary.StringFromXMLAttribute(reader, "Value"));
								break;
						}
					}
					catch
					{
					}

					if(reader.LocalName == "TimeButton" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}
			return _result;
		}
	}

	/// <summary>
	/// Summary description for BitMasked.
	/// </summary>
	public struct BitMasked
	{
		public enum BitValue { False, True, DontCare }

		public int Position;
		public BitValue Value;

		public BitMasked(int position, BitValue bit_value)
		{
			this.Position = position;
			this.Value = bit_value;
		}

		public static BitMasked LoadFromXML(XmlReader reader)
		{
			// If pos is missing or invalid, the exception skips reading the bit text, so the entry
			// stays at position 0 with DontCare.
			BitMasked _result = new BitMasked(0, BitMasked.BitValue.DontCare);
			try
			{
				_result.Position = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "pos"));
				_result.Value = StringToBitValue(reader.ReadString());
			}
			catch
			{
			}

			return _result;
		}

		public static BitMasked LoadFromXML_Old(XmlReader reader)
		{
			BitMasked _result = new BitMasked(0, BitMasked.BitValue.DontCare);
			try
			{
				_result.Position = XmlConvert.ToInt32(Auxiliary.StringFromXMLAttribute(reader, "BitPosition"));
				// A parse failure here keeps DontCare, but the position already read is kept.
				_result.Value = (BitValue)Auxiliary.EnumParse(typeof(BitValue), reader.ReadString());
			}
			catch
			{
			}

			return _result;
		}

		/// <summary>
		/// Any text other than "1" or "0", including empty text, counts as DontCare.
		/// </summary>
		private static BitValue StringToBitValue(string val)
		{
			switch(val)
			{
				case "1":
					return BitValue.True;
				case "0":
					return BitValue.False;
				case "x":
					return BitValue.DontCare;
				default:
					return BitValue.DontCare;
			}
		}
	}

	/// <summary>
	/// Summary description for BitMask.
	/// </summary>
	public struct BitMask
	{
		public BitMasked[] Masks;

		/// <summary>
		/// A bit listed as True must be 1, and a DontCare bit may be anything. Every other bit,
		/// whether listed as False or not listed at all, must be 0. Masks must not be null, which
		/// they are in a default-constructed BitMask. With an empty array, only val 0 passes.
		/// </summary>
		public bool CheckValue(ulong val)
		{
			ulong _mask_true = 0;
			ulong _mask_dont_care = 0;
			ulong _mask_actual = 0;

			foreach(BitMasked _current_mask in this.Masks)
			{
				// C# uses only the low 6 bits of a ulong shift count, so position 64 acts as bit 0
				// and 65 as bit 1.
				_mask_actual = 1UL << _current_mask.Position;
				switch(_current_mask.Value)
				{
					case BitMasked.BitValue.True:
						_mask_true |= _mask_actual;
						break;
					case BitMasked.BitValue.DontCare:
						_mask_dont_care |= _mask_actual;
						break;
					default:
						continue;
				}
			}

			// OR-ing the don't-care bits into both sides hides them. Example with {0:True,
			// 1:DontCare, 2:False}: true=001 and dc=010. For val=011, 011 equals 011, so it
			// passes. For val=101, 111 is not 011, so it fails. For val=1001, an unlisted bit is
			// set and it fails.
			return (((val | _mask_dont_care) == (_mask_true | _mask_dont_care)));
		}

		public static BitMask LoadFromXML(XmlReader reader)
		{
			ArrayList _list = new ArrayList();
			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							// Its own end tag ends it (a plain continue would skip the check below).
							if(reader.LocalName == "bitConfig")
								break;
							continue;
						}

						switch(reader.LocalName)
						{
							case "b":
								_list.Add(BitMasked.LoadFromXML(reader));
								break;
						}
					}
					catch
					{
					}

					if(reader.LocalName == "bitConfig" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}

			BitMask _result = new BitMask();
			// Entries keep document order; an empty or empty-bodied element gives a zero-length
			// array, not null.
			_result.Masks = new BitMasked[_list.Count];
			_list.CopyTo(_result.Masks);
			return _result;
		}

		public static BitMask LoadFromXML_Old(XmlReader reader)
		{
			ArrayList _list = new ArrayList();
			if(!reader.IsEmptyElement)
			{
				while(Auxiliary.ReadAndMoveToContent(reader))
				{
					try
					{
						if(reader.NodeType == XmlNodeType.EndElement)
						{
							// Its own end tag ends it (a plain continue would skip the check below).
							if(reader.LocalName == "BitMask")
								break;
							continue;
						}

						switch(reader.LocalName)
						{
							case "Bit":
								_list.Add(BitMasked.LoadFromXML_Old(reader));
								break;
						}
					}
					catch
					{
					}

					if(reader.LocalName == "BitMask" && reader.NodeType == XmlNodeType.EndElement)
						break;

				}
			}

			BitMask _result = new BitMask();
			_result.Masks = new BitMasked[_list.Count];
			_list.CopyTo(_result.Masks);
			return _result;
		}
	}

}
