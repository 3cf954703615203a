/*
 * Adds a NOP mask and an alarm flag to a mask-type state mapping. It writes both as extra XML
 * attributes after the base serialization, reads them back with defaults, and converts the whole
 * mapping into the SCADA data layer's state mapping.
 */
using RALROVO.ApplicationModel.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	public class ScadaEditorStateMapping : StateMapping
	{
		private const string XmlNamespace = "http://schemas.example/shark-ide-2";

		public ulong AndMask
		{
			// The AND mask lives in the base decimal Value, so it travels with the base class's
			// serialization; a decimal holds any ulong exactly.
			get { return (ulong)Value; }
			set { Value = (decimal)value; }
		}

		private ulong m_NopMask;

		public ulong NopMask
		{
			get { return m_NopMask; }
			set { m_NopMask = value; }
		}

		private bool m_AlarmState;

		public bool AlarmState
		{
			get { return m_AlarmState; }
			set { m_AlarmState = value; }
		}

		public ScadaEditorStateMapping(string text, ulong andMask, ulong nopMask, bool alarmState)
		{
			// The text and the AND mask in the base value, a mask mapping (as its collection's type)
			Text = text;
			AndMask = andMask;
			MappingType = StateMappingType.Mask;
			m_NopMask = nopMask;
			m_AlarmState = alarmState;
		}

		public override void ReadFrom(IReader reader)
		{
			// The base state is read before the two extra attributes, the same order WriteTo uses.
			base.ReadFrom(reader);

			NopMask = reader.ReadValueAsAttribute<ulong>(XmlNamespace, "nopMask", 0ul);
			AlarmState = reader.ReadValueAsAttribute<bool>(XmlNamespace, "alarmState", false);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(XmlNamespace, "nopMask", NopMask);

			// The alarm flag is written only when true; ReadFrom defaults a missing attribute to
			// false, so both cases round-trip.
			if (AlarmState)
			{
				writer.WriteValueAsAttribute(XmlNamespace, "alarmState", AlarmState);
			}
		}

		public RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMapping ToScadaStateMapping()
		{
			return new RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMapping(AndMask, NopMask, Text, AlarmState);
		}
	}
}
