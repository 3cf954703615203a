/*
 * Stores a DateTime as a communication variable and converts it to the other typed views. Doubles
 * and longs map to ticks, bool maps to whether the time is a real time or the MinValue/MaxValue
 * sentinel, and strings use USER_FULL_TIME_FORMAT. Each setter updates the selected side under
 * SyncRoot, then raises OnValueSet after leaving the lock; the storage-string methods write only
 * the input side and raise no event.
 */
using System;
using System.Xml;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public class DateTimeCommunicationVariable : CommunicationVariable
	{
		DateTime m_input_value;
		DateTime m_output_value;
		DateTime m_DefaultBadComm;

		/// <summary>
		/// SYSTEM_FULL_TIME_FORMAT is not used in this class; GetString and SetStringValue both use
		/// USER_FULL_TIME_FORMAT, so their strings round-trip, for example "05.03 2021
		/// 14:07:09.250".
		/// </summary>
		public const string SYSTEM_FULL_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
		public const string USER_FULL_TIME_FORMAT = "dd.MM yyyy HH:mm:ss.fff";

		public DateTimeCommunicationVariable(string name, 
									   string unit, 
									   ValueAccess value_access,
									   DateTime init_value,
									   Guid guid)
			: base(name,
					unit,
					value_access,
					guid)
		{
			m_input_value = init_value;
			m_output_value = init_value;
			// The default is always MinValue here, whatever init_value is.
			m_DefaultBadComm = DateTime.MinValue;
		}

		public override Type UnderlyingType
		{
			get
			{
				return typeof(DateTime);
			}
		}
		public override object GetValue(ValueSelection type, 
										 out RuntimeValueAttributes value_data,
										 ValueTransformation transformation)
		{
			return GetDateTimeValue(type, out value_data, transformation);
		}
		public DateTime GetDateTimeValue(ValueSelection type, 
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
		/// <summary>
		/// Returns the tick count as a double. Present-day tick counts are above 2^53, so the
		/// double is rounded, to a multiple of 128 ticks for current dates.
		/// </summary>
		public override double GetDouble(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					value_data = m_input_value_data;
					return m_input_value.Ticks;
				}
				else
				{
					value_data = m_output_value_data;
					return m_output_value.Ticks;
				}
			}
		}

		/// <summary>
		/// A time counts as true unless it is exactly MinValue or MaxValue; this pairs with
		/// SetBoolValue, which stores MinValue for false.
		/// </summary>
		public override bool GetBool(ValueSelection type, 
												out RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					value_data = m_input_value_data;
					return (m_input_value != DateTime.MinValue && m_input_value != DateTime.MaxValue);
				}
				else
				{
					value_data = m_output_value_data;
					return (m_output_value != DateTime.MinValue && m_output_value != DateTime.MaxValue);
				}
			}
		}

		public override Int64 GetInt64(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					value_data = m_input_value_data;
					return (long) m_input_value.Ticks;
				}
				else
				{
					value_data = m_output_value_data;
					return (long) m_output_value.Ticks;
				}
			}
		}
		public override string GetString(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					value_data = m_input_value_data;
					return m_input_value.ToString(USER_FULL_TIME_FORMAT);
				}
				else
				{
					value_data = m_output_value_data;
					return m_output_value.ToString(USER_FULL_TIME_FORMAT);
				}
			}
		}
		/// <summary>
		/// The double is truncated to a long tick count; a negative value or one beyond MaxValue
		/// ticks makes the DateTime constructor throw.
		/// </summary>
		public override void SetDoubleValue(ValueSelection type, 
											double val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					m_input_value_data = value_data;
					m_input_value = new DateTime((long) val);
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = new DateTime((long) val);
				}
			}
			CallValueSetEventHandlers(type);
		}
		/// <summary>
		/// Unlike SetValueData, this does not substitute the bad-communication default, even for a
		/// Bad input.
		/// </summary>
		public void SetDateTimeValue(ValueSelection type, 
			DateTime val, 
			RuntimeValueAttributes value_data,
			ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					m_input_value_data = value_data;
					m_input_value = val;
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}
			CallValueSetEventHandlers(type);
		}

		protected override void SetDefaultBadCommValue()
		{
			m_input_value = m_DefaultBadComm;
		}

		/// <summary>
		/// Convert.ToDateTime parses strings with the current culture, not with
		/// USER_FULL_TIME_FORMAT as SetStringValue does.
		/// </summary>
		public override void SetValue(ValueSelection type, 
										object val,
										RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			SetDateTimeValue(type, (DateTime) Convert.ToDateTime(val), value_data, transformation);
		}

		/// <summary>
		/// True stores the current UTC time and false stores MinValue, so GetBool then returns the
		/// same flag.
		/// </summary>
		public override void SetBoolValue(ValueSelection type, 
											bool val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					m_input_value_data = value_data;
					m_input_value = (val ? DateTime.UtcNow : DateTime.MinValue);
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = (val ? DateTime.UtcNow : DateTime.MinValue);
				}
			}
			CallValueSetEventHandlers(type);
		}
		public override void SetInt64Value(ValueSelection type, 
											long val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					m_input_value_data = value_data;
					m_input_value = new DateTime((long) val);
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = new DateTime((long) val);
				}
			}
			CallValueSetEventHandlers(type);
		}
		/// <summary>
		/// The attributes are stored even when parsing fails; in that case the value becomes
		/// MinValue, which reads back as false and as an "01.01 0001 00:00:00.000" string.
		/// </summary>
		public override void SetStringValue(ValueSelection type, 
											string val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					m_input_value_data = value_data;
					try
					{
						m_input_value = DateTime.ParseExact(val, USER_FULL_TIME_FORMAT, CultureInfo.InvariantCulture);
					}
					catch
					{
						m_input_value = DateTime.MinValue;
					}
				}
				else
				{
					m_output_value_data = value_data;
					try
					{
						m_output_value = DateTime.ParseExact(val, USER_FULL_TIME_FORMAT, CultureInfo.InvariantCulture);
					}
					catch
					{
						m_output_value = DateTime.MinValue;
					}
				}
			}
			CallValueSetEventHandlers(type);
		}

		/// <summary>
		/// Storage uses the raw tick count as an integer string, which keeps full precision, unlike
		/// GetDouble.
		/// </summary>
		public override string GetStringForStorage(out RuntimeValueAttributes value_data)
		{
			lock(CommunicationVariable.SyncRoot)
			{
                value_data = m_input_value_data;
                return XmlConvert.ToString(m_input_value.Ticks);
			}
		}

		/// <summary>
		/// Only the input side is restored, and no OnValueSet event is raised.
		/// </summary>
		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
		{
			lock(CommunicationVariable.SyncRoot)
			{
                m_input_value_data = value_data;
                m_input_value = new DateTime(XmlConvert.ToInt64(val));
			}
		}

		/// <summary>
		/// This format has no fractional seconds, so milliseconds of the default are lost when it
		/// is stored.
		/// </summary>
		public override string GetDefaultValueIfBadCommStringForStorage()
		{
			return XmlConvert.ToString(m_DefaultBadComm, "yyyy-MM-ddTHH:mm:sszzzzz");
		}

		public override void SetDefaultValueIfBadCommFromStorageString(string val)
		{
			m_DefaultBadComm = XmlConvert.ToDateTime(val, "yyyy-MM-ddTHH:mm:sszzzzz");
		}

		public override object GetDefaultValueIfBadComm()
		{
			return m_DefaultBadComm;
		}

		/// <summary>
		/// Unboxing needs an exact boxed DateTime; anything else throws, is swallowed, and the
		/// previous default is kept.
		/// </summary>
		public override void SetDefaultValueIfBadComm(object val)
		{
			try
			{
				m_DefaultBadComm = (DateTime) val;
			}
			catch{}
		}

	}
}
