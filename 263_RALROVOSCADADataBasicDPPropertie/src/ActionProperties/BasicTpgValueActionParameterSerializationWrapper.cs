/*
 * Carries a BasicTpgValue as an action parameter. It saves and loads the value as one "value"
 * object and replaces it only with a non-null object that casts to that type.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("358E822C-3D05-4074-ABC1-CA81E05EB5E6")]
	public class BasicTpgValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
	{
		private BasicTpgValue m_Value;

		/// <summary>
		/// Starts from BasicTpgValue.CreateMinimalWellDefined() instead of leaving the field unset
		/// before a read or SetValue.
		/// </summary>
		public BasicTpgValueActionParameterSerializationWrapper()
			: this(BasicTpgValue.CreateMinimalWellDefined())
		{
		}

		public BasicTpgValueActionParameterSerializationWrapper(BasicTpgValue value)
		{
			m_Value = value;
		}

		public override System.Type WrappedValueType
		{
			get { return typeof(BasicTpgValue); }
		}

		public override object Value
		{
			get { return m_Value; }
		}

		/// <summary>
		/// Returns true only for a non-null value that casts to BasicTpgValue. A wrong type is
		/// swallowed by the catch, returns false and leaves m_Value unchanged.
		/// </summary>
		public override bool SetValue(object value)
		{
			if (value != null)
			{
				try
				{
					m_Value = (BasicTpgValue)value;
					return true;
				}
				catch
				{
				}
			}

			return false;
		}

		#region Read/Write
		public override void ReadFrom(IReader reader)
		{
			m_Value = reader.ReadObject<BasicTpgValue>("http://dev.jalmedor.eu/scada/basic-props", "value");
		}

		public override void WriteTo(IWriter writer)
		{
			writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
		}
		#endregion
	}
}
