/*
 * Settings for one alarm: enabled flag, raise delay, memory, keep-acknowledge and an importance
 * clamped to 0–100. Reading falls back to Default's values for missing attributes, and writing
 * passes the same Default value with each field.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuidAttribute("80AECB2A-ECCD-457a-963B-BD3C66375DC6")]
	public struct AlarmDefinition : IRalrovoSerializable
	{
		/// <summary>
		/// All fields are at their type defaults except Importance, which is 100. `new
		/// AlarmDefinition()` instead has Importance 0.
		/// </summary>
		public static readonly AlarmDefinition Default;

		public bool Enabled;
		public TimeSpan Delay;
		public bool MemoryEnabled;
		public bool KeepAcknowledgeWhenNonActiveMemory;
		private double m_Importance;

		static AlarmDefinition()
		{
			Default = new AlarmDefinition();
			// Set through the property, so the clamp applies even here.
			Default.Importance = 100.0;
		}

		/// <summary>
		/// Clamps stored values: 150 becomes 100 and -5 becomes 0. NaN fails both comparisons and
		/// is stored unchanged.
		/// </summary>
		public double Importance
		{
			get { return m_Importance; }
			set
			{
				if (value < 0.0) { m_Importance = 0.0; return; }
				if (value > 100.0) { m_Importance = 100.0; return; }
				m_Importance = value;
			}
		}

		public override string ToString()
		{
			return string.Format("Enabled: {0}, Memory: {1}, Importance: {2}, Delay: {3}, KeepAck: {4}", Enabled, MemoryEnabled, Importance, Delay, KeepAcknowledgeWhenNonActiveMemory);
		}

		#region IRalrovoSerializable Members

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public string DefaultName { get { return "def"; } }

		public void ReadFrom(IReader reader)
		{
			Enabled = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "enabled", Default.Enabled);
			// Assigning through the property clamps out-of-range values read from stored data.
			Importance = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "importance", Default.Importance);
			Delay = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "delay", Default.Delay);
			MemoryEnabled = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "memory", Default.MemoryEnabled);
			KeepAcknowledgeWhenNonActiveMemory = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "keepAck", Default.KeepAcknowledgeWhenNonActiveMemory);
		}

		public void WriteTo(IWriter writer)
		{
			// The defaults passed here must stay equal to the read fallbacks in ReadFrom.
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "enabled", Enabled, Default.Enabled);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "importance", Importance, Default.Importance);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "delay", Delay, Default.Delay);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "memory", MemoryEnabled, Default.MemoryEnabled);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "keepAck", KeepAcknowledgeWhenNonActiveMemory, Default.KeepAcknowledgeWhenNonActiveMemory);
		}

		#endregion

	}
}
