/*
 * Stores a double as a communication variable and derives bool, Int64 and string views from it.
 * Every setter funnels into SetDoubleValue. That method applies the bad-communication substitution
 * on the input side, stores value and attributes under SyncRoot, then raises OnValueSet outside
 * the lock. Storage strings use XmlConvert, so they do not depend on culture.
 */
using System;
using System.Xml;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public class DoubleCommunicationVariable : CommunicationVariable
	{
		/// <summary>
		/// This value will be written to the variable when bad 
		/// communication to it is detected and m_UseDefaultValueIfBadComm
		/// is set for it.
		/// </summary>
		public double DefaultBadComm
		{
			get
			{ return m_DefaultBadComm; }
			set
			{ m_DefaultBadComm = value; }
		}
		double m_input_value;
		double m_output_value;

		double m_DefaultBadComm;

		public DoubleCommunicationVariable(string name, 
									   string unit, 
									   ValueAccess value_access,
									   double init_value,
									   Guid guid)
			: base(name,
					unit,
					value_access,
					guid)
		{
			m_input_value = init_value;
			m_output_value = init_value;
			// -1.0 is the default input value used when substitution applies, until DefaultBadComm
			// is changed.
			m_DefaultBadComm = -1.0;
		}

		public override Type UnderlyingType
		{
			get
			{
				return typeof(double);
			}
		}
		public override object GetValue(ValueSelection type, 
											out RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			return GetDouble(type, out value_data, transformation);
		}
		public override double GetDouble(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					value_data = m_input_value_data;
					return m_input_value;
				}
				else
				{
					value_data = m_output_value_data;
					return m_output_value;
				}
			}
		}
		public override bool GetBool(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			// Any non-zero value is true, including NaN, because NaN != 0 holds.
			double d = GetDouble(type, out value_data, transformation);
			return (d != 0);
		}

		public override Int64 GetInt64(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			// The cast truncates toward zero: 3.7 gives 3 and -3.7 gives -3.
			return (Int64) GetDouble(type, out value_data, transformation);
		}
		public override string GetString(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			// The invariant culture always gives a period as the decimal separator, for example
			// 1.5 becomes "1.5".
			return GetDouble(type, out value_data, transformation).ToString(CultureInfo.InvariantCulture);
		}
		public override void SetDoubleValue(ValueSelection type, 
											double val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					// When substitution applies, val is discarded and the input takes the default,
					// while the bad attributes are still stored.
					if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad)
					{
						m_input_value = m_DefaultBadComm;
					}
					else
					{
						m_input_value = val;
					}
					m_input_value_data = value_data;
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}
			// Raised after the lock is released, for both input and output.
			CallValueSetEventHandlers(type);
		}

		protected override void SetDefaultBadCommValue()
		{
			m_input_value = m_DefaultBadComm;
		}
		public override void SetValue(ValueSelection type, 
										object val,
										RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			double d_val;
			try
			{
				d_val = Convert.ToDouble(val, CultureInfo.InvariantCulture);
			}
			catch
			{
				d_val = 0;
			}
			SetDoubleValue(type, d_val, value_data, transformation);
		}

		public override void SetBoolValue(ValueSelection type, 
											bool val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			SetDoubleValue(type, (val ? 1.0 : 0), value_data, transformation);
		}
		public override void SetInt64Value(ValueSelection type, 
											long val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			SetDoubleValue(type, (double) val, value_data, transformation);
		}
		public override void SetStringValue(ValueSelection type, 
											string val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			// The string goes through SetValue, so it is parsed with the invariant culture and
			// unparsable text becomes 0.
			SetValue(type, val, value_data, transformation);
		}

		public override string GetStringForStorage(out RuntimeValueAttributes value_data)
		{
			lock(CommunicationVariable.SyncRoot)
			{
                value_data = m_input_value_data;
                return XmlConvert.ToString(m_input_value);
			}
		}

		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
		{
			lock(CommunicationVariable.SyncRoot)
			{
                m_input_value_data = value_data;
                m_input_value = XmlConvert.ToDouble(val);
			}
		}

		public override string GetDefaultValueIfBadCommStringForStorage()
		{
			return XmlConvert.ToString(m_DefaultBadComm);
		}

		public override void SetDefaultValueIfBadCommFromStorageString(string val)
		{
			m_DefaultBadComm = XmlConvert.ToDouble(val);
		}

		public override object GetDefaultValueIfBadComm()
		{
			return m_DefaultBadComm;
		}

		/// <summary>
		/// Only a boxed double unboxes here; a boxed int such as 5 throws, the exception is
		/// swallowed, and the default stays unchanged.
		/// </summary>
		public override void SetDefaultValueIfBadComm(object val)
		{
			try
			{
				m_DefaultBadComm = (double) val;
			}
			catch{}
		}
	}
}
