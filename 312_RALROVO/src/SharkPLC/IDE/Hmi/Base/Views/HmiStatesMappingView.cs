/*
 * View models for single rows of the state-mapping editor. Each row holds a text, a numeric value,
 * the raw value text the user typed and an order index used for sorting. Setting the raw text
 * reparses it into the value or sets an error message. The concrete subclass turns the current
 * text and value back into a mapping.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public abstract class HmiStatesMappingViewBase<TMapping> : ViewModelBase, ISelectable, IOrderIndex
		where TMapping : HmiStateMapping
	{
		private string m_Text;
		private decimal m_Value;
		private string m_ErrorMessage;
		private string m_UnparsedValue;
		private int m_OrderIndex;

		public abstract TMapping GetHmiStateMapping();

		public string Text
		{
			get { return m_Text; }
			set { DoPropertyChange(ref m_Text, nameof(Text), value); }
		}

		public decimal Value
		{
			get { return m_Value; }
			set { DoPropertyChange(ref m_Value, nameof(Value), value); }
		}

		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
		}

		/// <summary>
		/// Unparsed user input for a value.
		/// </summary>
		public string UnparsedValue
		{
			get { return m_UnparsedValue; }
			set
			{
				// The raw text is stored and announced before parsing, so invalid input stays
				// visible.
				DoPropertyChange(ref m_UnparsedValue, nameof(UnparsedValue), value);

				// Null input becomes empty, which fails TryParse and produces the error message.
				var validValueStr = m_UnparsedValue ?? string.Empty;

				// ignores that symbols were written with wrong culture settings - sructured behavior
				var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
				// Either separator is accepted. With a "." culture, "1,5" becomes "1.5" and parses
				// to 1.5.
				if (decimalSeparator == ".") { validValueStr = validValueStr.Replace(',', '.'); } // convert ',' to '.'
				else if (decimalSeparator == ",") { validValueStr = validValueStr.Replace('.', ','); } // convert '.' to ','

				decimal parsedValue;
				// A trailing separator such as "3." is rejected even though TryParse might accept
				// it. On any failure, Value keeps its previous number.
				if (validValueStr.EndsWith(decimalSeparator) || !decimal.TryParse(validValueStr, out parsedValue))
				{
					ErrorMessage = GT._("Invalid value {0}").Format(m_UnparsedValue);
				}
				else
				{
					Value = parsedValue;
					ErrorMessage = null;
				}
			}
		}

		/// <summary>
		/// OrderIndex
		/// ---
		/// For use in List.OrderBy()
		/// </summary>
		public int OrderIndex
		{
			get { return m_OrderIndex; }
			set { DoPropertyChange(ref m_OrderIndex, nameof(OrderIndex), value); }
		}

		public HmiStatesMappingViewBase(TMapping stateMapping, int orderIndex = 0)
		{
			// Fields are assigned directly, so no change notifications fire during construction.
			m_Text = stateMapping.Text;
			m_Value = stateMapping.Value;
			// The raw text starts as the current culture's string form of the value.
			m_UnparsedValue = m_Value.ToString();
			m_OrderIndex = orderIndex;
		}

		public override string ToString()
		{
			return Value + ": " + Text;
		}
	}

	#region Inherited classes

	public class HmiStatesMappingView : HmiStatesMappingViewBase<HmiStateMapping>
	{
		public HmiStatesMappingView(HmiStateMapping stateMapping, int orderIndex = 0)
			: base(stateMapping, orderIndex)
		{
		}

		public override HmiStateMapping GetHmiStateMapping()
		{
			// Only Text and Value are carried into the new mapping. OrderIndex and ErrorMessage
			// are dropped.
			return new HmiStateMapping(Text, Value);
		}
	}

	#endregion
}
