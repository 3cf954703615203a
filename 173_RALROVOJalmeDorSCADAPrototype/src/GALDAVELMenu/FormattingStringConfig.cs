/*
 * Holds a numeric display format (prefix, digits before the point, decimal places, zero fill and
 * suffix) and renders it as a ##.# pattern, a C printf format or a .NET formatted string. A
 * pattern such as "T=##.## C" is split by the regex into prefix, number part and suffix. The
 * FormattingString setter then turns the number part into the two counts. Every output reads the
 * same fields, so a change through any setter shows in all of them and in Preview, which formats
 * the test value.
 */
using System;
using System.ComponentModel;

namespace RALROVO.JalmeDor.SCADA.Prototype.GALDAVELMenu
{
	public class FormattingStringConfig
	{
		private int m_decimal_places;
		private int m_digits;
		private bool m_fill_with_zeros;
		private double m_test_value;
		private string m_prefix;
		private string m_suffix;

		[Browsable(false)]
		public static string DefaultFormattingString
		{
			get { return "##.#"; }
		}

		[Browsable(false)]
		public double TestValue
		{
			get
			{
				return m_test_value;
			}
			set
			{
				m_test_value = value;
			}
		}
		[Browsable(false)]
		public string Prefix
		{
			get
			{
				return m_prefix;
			}
			set
			{
				m_prefix = value;
			}
		}
		[Browsable(false)]
		public string Suffix
		{
			get
			{
				return m_suffix;
			}
			set
			{
				m_suffix = value;
			}
		}
		[Browsable(false)]
		[Description("Determines if possible free space before decimal point should be filled with zeros or spaces.")]
		public bool FillWithZeros
		{
			get
			{
				return m_fill_with_zeros;
			}
			set
			{
				m_fill_with_zeros = value;
			}
		}
		[Description("Minimum count of digits before decimal point.")]
		public int Digits
		{
			get
			{
				return m_digits;
			}
			// A zero is rejected when there are already no decimal places, since nothing would be
			// shown; it warns and stores 1. The check reads the current decimal places, so the
			// order in which the two are set matters.
			set
			{
				if (m_decimal_places == 0 && value == 0)
				{
					System.Windows.Forms.MessageBox.Show("At least one digit has to be displayed.", MainForm.APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
					m_digits = 1;
				}
				else
				{
					m_digits = value;
				}
			}
		}
		[Description("Minimum count of digits after decimal point.")]
		public int DecimalPlaces
		{
			get
			{
				return m_decimal_places;
			}
			set
			{
				if (m_digits == 0 && value == 0)
				{
					System.Windows.Forms.MessageBox.Show("At least one digit has to be displayed.", MainForm.APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
					m_decimal_places = 1;
				}
				else
				{
					m_decimal_places = value;
				}
			}
		}
		[Description("Resulting formatting string. It respects C string formatting convention.")]
		public string Resulting_C_FormattingString
		{
			get
			{
				string number_format = "%";
				if (m_fill_with_zeros)
					number_format += "0";
				// The width counts digits, point and decimals: 2 digits and 1 decimal give %4.1f,
				// or %04.1f with zero fill. Prefix and suffix get % doubled so printf prints it
				// literally.
				number_format += string.Format("{0}.{1}f", m_digits + m_decimal_places + 1, m_decimal_places);
				return string.Format("{0}{1}{2}",
					m_prefix.Replace("%", "%%"),
					number_format,
					m_suffix.Replace("%", "%%")
					);
			}
		}

		[Description("Formatting string with ##.### convention")]
		public string FormattingString
		{
			get
			{
				string number_format = string.Empty;
				for (int i = 0; i < m_digits; i++)
					number_format += "#";
				number_format += ".";
				for (int i = 0; i < m_decimal_places; i++)
					number_format += "#";
				return number_format;
			}
			set
			{
				// Either point or comma separates the parts, and only the part lengths count:
				// "###,##" gives 3 digits and 2 decimals. More than one separator falls back to 2
				// and 1. This path sets the fields directly, without the warnings in the Digits
				// and DecimalPlaces setters.
				string[] numbers = value.Split('.', ',');
				if (numbers != null)
				{
					switch (numbers.Length)
					{
						case 2:
							m_digits = numbers[0].Length;
							m_decimal_places = numbers[1].Length;
							break;
						case 1:
							// An empty pattern splits into one empty part, which still yields one
							// digit.
							m_digits = Math.Max(1, numbers[0].Length);
							m_decimal_places = 0;
							break;
						default:
							m_digits = 2;
							m_decimal_places = 1;
							break;
					}
				}
			}
		}

		public string Resulting_C_FormattingStringForHT100
		{
			get
			{
				string number_format = "%";
				if (m_fill_with_zeros)
					number_format += "0";

				// With no decimals an integer conversion is used, so 3 digits give %3d rather than
				// %4.0f.
				if (m_decimal_places > 0)
					number_format += string.Format("{0}.{1}f", m_digits + m_decimal_places + 1, m_decimal_places);
				else
					number_format += string.Format("{0}d", m_digits);

				return string.Format("{0}{1}{2}",
					m_prefix.Replace("%", "%%"),
					number_format,
					m_suffix.Replace("%", "%%")
					);
			}
		}
		[Browsable(false)]
		public string Preview
		{
			get
			{
				return GetString(m_test_value);
			}
		}
		[Browsable(false)]
		public static string FormattingStringPattern =
				@"^(?:(?<prefix>[^\#]*[^,.\#])(?<number_format>[.,]\#+)|(?<prefix>[^\#]*)(?<number_format>\#*[.,]?\#*))(?<sufix>[^\#]*$)";
		public string GetStringWithoutSuffixAndPrefix(double value)
		{
			int length = m_decimal_places > 0 ? m_digits + 1 + m_decimal_places : m_digits;

			// Builds a composite format such as "{0, 4:f1}", which pads with spaces on the left to
			// the width and rounds to the decimal places. Wider values are not cut.
			string general_string = string.Format("{{0, {0}:f{1}}}", length, m_decimal_places);

			string value_string = string.Format(general_string, value);

			// Every leading space is replaced, placed after any minus sign, so with zero fill
			// " 3.1" becomes "03.1".
			if (m_fill_with_zeros)
			{
				string trimmed = value_string.TrimStart(' ');
				string zeros = new string('0', value_string.Length - trimmed.Length);
				string negative_sign = System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign;
				// The sign is found after the spaces are trimmed, so "  -3.1" becomes "-003.1",
				// keeping the zeros after the sign.
				if (trimmed.StartsWith(negative_sign, StringComparison.Ordinal))
					value_string = negative_sign + zeros + trimmed.Substring(negative_sign.Length);
				else
					value_string = zeros + trimmed;
			}

			return value_string;
		}

		public string GetString(double value)
		{
			return m_prefix + GetStringWithoutSuffixAndPrefix(value) + m_suffix;
		}

		public FormattingStringConfig()
		{
			SetDefaults();
		}
		public FormattingStringConfig(string formatting_string)
		{
			// FillWithZeros is not set on this path, so it keeps the field default of false. A
			// string that does not match gets all defaults.
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(formatting_string, FormattingStringPattern);
			if (m != null)
			{
				if (m.Success)
				{
					m_prefix = m.Groups["prefix"].Value;
					m_suffix = m.Groups["sufix"].Value;
					// Goes through the property setter so the number part is parsed into the two
					// counts.
					FormattingString = m.Groups["number_format"].Value;
					m_test_value = Math.PI;
				}
				else
					SetDefaults();
			}
			else
				SetDefaults();
		}

		/// <summary>
		/// Matches DefaultFormattingString "##.#": 2 digits and 1 decimal, with pi as the preview
		/// value.
		/// </summary>
		private void SetDefaults()
		{
			m_decimal_places = 1;
			m_digits = 2;
			m_fill_with_zeros = false;
			m_test_value = Math.PI;
			m_prefix = string.Empty;
			m_suffix = string.Empty;
		}
	}
}
