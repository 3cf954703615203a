/*
 * Holds an alarm's configuration: whether it is enabled, the raise delay, whether memory is kept,
 * whether acknowledgement survives in memory, and an importance clamped to 0 through 100. Default
 * has importance 100 and every other field at its type's default, so it is disabled with no delay.
 * Serialization stores each field as an attribute, with the matching Default field passed to both
 * reader and writer.
 */
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("80AECB2A-ECCD-457a-963B-BD3C66375DC6")]
	public struct AlarmDefinition : IRalrovoSerializable
	{
		/// <summary>
		/// Static readonly, yet still mutable here because the static constructor runs before any
		/// other use.
		/// </summary>
		public static readonly AlarmDefinition Default;

		private double m_Importance;

		public bool Enabled;
		public TimeSpan Delay;
		public bool MemoryEnabled;
		public bool KeepAcknowledgeWhenNonActiveMemory;

		static AlarmDefinition()
		{
			Default = new AlarmDefinition();
			Default.Importance = 100.0;
		}

		public double Importance
		{
			get
			{
				return m_Importance;
			}

			set
			{
				// Out-of-range values are clamped rather than rejected: 150 becomes 100 and -3
				// becomes 0. NaN fails both comparisons and is stored as given.
				if (value < 0)
				{
					m_Importance = 0;
				}
				else if (value > 100)
				{
					m_Importance = 100;
				}
				else
				{
					m_Importance = value;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("Enabled: {0}, Memory: {1}, Importance: {2}, Delay: {3}, KeepAck: {4}",
				this.Enabled, this.MemoryEnabled, this.Importance, this.Delay, this.KeepAcknowledgeWhenNonActiveMemory);
		}


		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public string DefaultName
		{
			get
			{
				return "def";
			}
		}

		public void ReadFrom(IReader reader)
		{
			this.Enabled = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "enabled", AlarmDefinition.Default.Enabled);
			// Assigning through the property means a stored importance outside 0 to 100 is clamped
			// on load.
			this.Importance = reader.ReadValueAsAttribute<double>("http://dev.vendor.example/scada/datapoints", "importance", AlarmDefinition.Default.Importance);
			this.Delay = reader.ReadValueAsAttribute<TimeSpan>("http://dev.vendor.example/scada/datapoints", "delay", AlarmDefinition.Default.Delay);
			this.MemoryEnabled = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "memory", AlarmDefinition.Default.MemoryEnabled);
			this.KeepAcknowledgeWhenNonActiveMemory = reader.ReadValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "keepAck", AlarmDefinition.Default.KeepAcknowledgeWhenNonActiveMemory);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "enabled", this.Enabled, AlarmDefinition.Default.Enabled);
			writer.WriteValueAsAttribute<double>("http://dev.vendor.example/scada/datapoints", "importance", this.Importance, AlarmDefinition.Default.Importance);
			writer.WriteValueAsAttribute<TimeSpan>("http://dev.vendor.example/scada/datapoints", "delay", this.Delay, AlarmDefinition.Default.Delay);
			writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "memory", this.MemoryEnabled, AlarmDefinition.Default.MemoryEnabled);
			writer.WriteValueAsAttribute<bool>("http://dev.vendor.example/scada/datapoints", "keepAck", this.KeepAcknowledgeWhenNonActiveMemory, AlarmDefinition.Default.KeepAcknowledgeWhenNonActiveMemory);
		}

	}
}
