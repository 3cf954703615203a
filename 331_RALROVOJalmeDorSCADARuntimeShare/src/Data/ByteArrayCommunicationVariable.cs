/*
 * Holds an opaque byte-array value as a communication variable, keeping separate input and output
 * copies with their quality and time attributes. The class is a strict store:
 * GetValue/GetByteArrayValue read and SetByteArrayValue writes, all under the lock shared by every
 * CommunicationVariable. The typed double, bool, long and string getters and setters, the
 * storage-string methods and the default-value accessors all throw ApplicationException. A caller
 * must therefore use the byte-array-specific methods or the generic GetValue.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public class ByteArrayCommunicationVariable : CommunicationVariable
	{
		ByteArrayValue m_input_value;
		ByteArrayValue m_output_value;
		/// <summary>
		/// Value substituted for the input when UseDefaultValueIfBadComm is on and bad quality
		/// arrives; it can only be set through the constructor, because the public default-value
		/// accessors throw.
		/// </summary>
		ByteArrayValue m_DefaultBadComm;

		public ByteArrayCommunicationVariable(string name, 
												string unit,
												ValueAccess value_access,
												ByteArrayValue init_value,
												Guid guid)
											: base(name,
													unit,
													value_access,
													guid)
		{
			// All three fields receive copies of the same struct, so they also share one DataArray
			// reference; changing bytes in that array in place is seen through input, output and
			// the default alike.
			m_input_value = init_value;
			m_output_value = init_value;
			m_DefaultBadComm = init_value;
		}
		public override Type UnderlyingType
		{
			get
			{
				return typeof(ByteArrayValue);
			}
		}
		public override object GetValue(ValueSelection type, 
										out RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			return GetByteArrayValue(type, out value_data, transformation);
		}

		public ByteArrayValue GetByteArrayValue(ValueSelection type, 
												out RuntimeValueAttributes value_data,
												ValueTransformation transformation)
		{
			// SyncRoot is static in the base class, so this lock serialises access across every
			// variable instance, not only this one.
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
		public override double GetDouble(ValueSelection type, 
										out RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			// No numeric or text conversion is defined for byte arrays, so every typed getter
			// throws regardless of the selection.
			throw new ApplicationException("Byte array doesn't have a double value.");
		}

		public override bool GetBool(ValueSelection type, 
										out RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			throw new ApplicationException("Byte array doesn't have a bool value.");
		}

		public override long GetInt64(ValueSelection type, 
										out RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			throw new ApplicationException("Byte array doesn't have a long value.");
		}

		public override string GetString(ValueSelection type, 
											out RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			throw new ApplicationException("Byte array doesn't have a string value.");
		}

		public override void SetDoubleValue(ValueSelection type, 
											double val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			throw new ApplicationException("not implemented for byte array");
		}

		public override void SetValue(ValueSelection type, 
										object val,
										RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			throw new ApplicationException("not implemented for byte array");
		}
		public override void SetBoolValue(ValueSelection type, 
											bool val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			throw new ApplicationException("not implemented for byte array");
		}
		/// <summary>
		/// Stores the value and its attributes under the shared lock; unlike the other typed
		/// setters shown, it raises no OnValueSet notification.
		/// </summary>
		public void SetByteArrayValue(ValueSelection type, 
										ByteArrayValue val,
										RuntimeValueAttributes value_data,
										ValueTransformation transformation)
		{
			lock(CommunicationVariable.SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					// Only the input side is replaced by the default, and only when both the flag
					// is on and the Bad bit is set in the quality; the attributes are still stored
					// as given, so readers see the default value marked bad.
					if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad)
					{
						val = m_DefaultBadComm;
					}
					m_input_value_data = value_data;
					m_input_value = val;
				}
				else
				{
					m_output_value_data = value_data;
					m_output_value = val;
				}
			}
		}
		/// <summary>
		/// Called by the base SetValueData while it already holds SyncRoot, which is why no lock is
		/// taken here.
		/// </summary>
		protected override void SetDefaultBadCommValue()
		{
			m_input_value = m_DefaultBadComm;
		}
		public override void SetInt64Value(ValueSelection type, 
											long val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			throw new ApplicationException("not implemented for byte array");
		}
		public override void SetStringValue(ValueSelection type, 
											string val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation)
		{
			throw new ApplicationException("not implemented for byte array");
		}

		public override string GetStringForStorage(out RuntimeValueAttributes value_data)
		{
			throw new ApplicationException("not implemented for byte array");
		}

		public override void SetFromStorageString(string val, RuntimeValueAttributes value_data)
		{
			throw new ApplicationException("not implemented for byte array");
		}
		public override string GetDefaultValueIfBadCommStringForStorage()
		{
			throw new ApplicationException("not implemented for byte array");
		}
		public override void SetDefaultValueIfBadCommFromStorageString(string val)
		{
			throw new ApplicationException("not implemented for byte array");
		}
		/// <summary>
		/// The default can be read and changed only through the field set in the constructor; both
		/// object-based accessors throw.
		/// </summary>
		public override object GetDefaultValueIfBadComm()
		{
			throw new ApplicationException("not implemented for byte array");
		}
		public override void SetDefaultValueIfBadComm(object val)
		{
			throw new ApplicationException("not implemented for byte array");
		}

	}
}
