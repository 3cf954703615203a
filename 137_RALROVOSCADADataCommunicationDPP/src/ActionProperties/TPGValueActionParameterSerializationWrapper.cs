/*
 * Holds one TPGValue as an action parameter. It can be set from an untyped object, and it is
 * stored as a single XML string element. TPGValueExtensions turns the value into text on write and
 * parses it back on read.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.SCADA.Shared.Data;

using RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods;

namespace RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties
{
	[SerializationGuid("512DEF5E-C601-4ED0-BB24-DA960B0366CF")]
	public class TPGValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
	{
		private TPGValue m_Value;


		/// <summary>
		/// Starts from the minimal well-defined value, so Value and WriteTo have something to
		/// return before SetValue or ReadFrom runs.
		/// </summary>
		public TPGValueActionParameterSerializationWrapper()
			: this(TPGValue.CreateMinimalWellDefined()) { }


		public TPGValueActionParameterSerializationWrapper(TPGValue value)
		{
			m_Value = value;
		}


		public override Type WrappedValueType { get { return typeof(TPGValue); } }


		public override object Value
		{
			get
			{
				return m_Value;
			}
		}


		public override bool SetValue(object value)
		{
			// A null argument, or an object the cast rejects, returns false and leaves the
			// previous value in place.
			if (value != null)
			{
				try
				{
					m_Value = (TPGValue)value;
					return true;
				}
				catch
				{
					//Nenastaveno
				}
			}

			return false;
		}


		public override void ReadFrom(IReader reader)
		{
			m_Value = TPGValueExtensions.CreateFromXMLString(reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "value", TPGValueExtensions.GetXMLString(TPGValue.CreateMinimalWellDefined())));
		}


		public override void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "value", m_Value.GetXMLString());
		}
	}
}
