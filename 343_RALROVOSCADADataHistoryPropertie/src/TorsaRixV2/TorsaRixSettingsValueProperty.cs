/*
 * Data point value property that holds a TorsaRixSettingsValue. When a server project starts or
 * stops, it registers or unregisters itself with the TorsaRix v2 infrastructure found in the
 * kernel's volatile storage. Each get returns a clone and each set stores a clone, so outside code
 * never holds the stored associations. A set raises the property-changed event only when the value
 * or its attributes changed.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.History.BasicPack;
using System;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	[SerializationGuidAttribute("5FD1AA45-59FD-4D23-B775-80EDD06A13B7")]
	public class TorsaRixSettingsValueProperty : DPValueProperty
	{
		/// <summary>
		/// The key that TorsaRixProfileEngines uses to look this property up on a data point.
		/// </summary>
		public const string PropertyName = "TorsaRix_V2";

		/// <summary>
		/// TorsaRixSettingsValue is the only type that can be read from or written to this
		/// property.
		/// </summary>
		private static readonly System.Type[] m_SupportedGetTypes = new System.Type[] { typeof(TorsaRixSettingsValue) };
		private static readonly System.Type[] m_SupportedSetTypes = new System.Type[] { typeof(TorsaRixSettingsValue) };

		private TorsaRixSettingsValue m_Value;

		private ILocalRunServices m_LocalRunServices = null;
		internal ILocalRunServices LocalRunServices => m_LocalRunServices;

		/// <summary>
		/// Uses the placeholder name "???".
		/// </summary>
		public TorsaRixSettingsValueProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint)
			: base(name, String.Empty, parentDataPoint)
		{
		}

		public TorsaRixSettingsValueProperty(string name, DataPoint parentDataPoint, TorsaRixSettingsValue value)
			: base(name, String.Empty, parentDataPoint)
		{
			m_Value = value;
		}

		public override bool IsServerProperty => true;

		public override bool IsDefinitionProperty => true;

		public override System.Type[] SupportedGetTypes => m_SupportedGetTypes;

		public override System.Type[] SupportedSetTypes => m_SupportedSetTypes;

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);

			// A clone is returned so callers cannot change the stored associations; any other type
			// fails after CheckGetValue.
			if (t == typeof(TorsaRixSettingsValue))
				return m_Value.Clone();

			throw new System.ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			base.CheckSetValue(value);

			// A change of attributes alone is enough to raise the change event, even when the
			// value is equal.
			bool valueChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
			TorsaRixSettingsValue v = (TorsaRixSettingsValue)value;
			// Uses TorsaRixSettingsValue's == operator, so an equal value is not replaced.
			if (m_Value != v)
			{
				valueChanged = true;
				m_Value = v.Clone();
			}

			if (valueChanged)
				base.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value.Clone();
		}

		/// <summary>
		/// LocalRunServices is stored before any check. A null server environment throws. Without
		/// the Start flag nothing is registered, and with it a missing infrastructure throws.
		/// </summary>
		public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
		{
			m_LocalRunServices = localRunServices;
			if (serverEnvironment != null)
			{
				if ((runCommand & RunCommand.Start) == RunCommand.Start)
				{
					TorsaRixInfrastructureV2 jalmedorInfr = TorsaRixInfrastructureV2.GetTorsaRixInfrastructureV2FromKernelVolatileStorage(serverEnvironment);
					if (jalmedorInfr != null)
					{
						jalmedorInfr.RegisterProperty(this, localRunServices);
					}
					else
					{
						throw new ApplicationException("TorsaRixSettings.Start() - infrastructure cannot be null");
					}
				}
			}
			else
			{
				throw new ApplicationException("Cannot start project on a client.");
			}
		}

		/// <summary>
		/// On a client, where the server environment is null, Stop does nothing, unlike Start,
		/// which throws.
		/// </summary>
		public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
		{
			if (serverEnvironment != null)
			{
				TorsaRixInfrastructureV2 jalmedorInfr = TorsaRixInfrastructureV2.GetTorsaRixInfrastructureV2FromKernelVolatileStorage(serverEnvironment);
				if (jalmedorInfr != null)
				{
					jalmedorInfr.UnregisterProperty(this, localRunServices);
				}
				else
				{
					throw new ApplicationException("TorsaRixSettings.Stop() - infrastructure cannot be null");
				}
			}
		}

		public override string DefaultName => "torsaRixSettingsValueProp";

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			// Reads the value from child "v", the name WriteContent writes it under.
			m_Value = reader.ReadObject<TorsaRixSettingsValue>("http://dev.vendor.example/scada/hist-props", "v", Array.Empty<object>());
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			writer.WriteObject("http://dev.vendor.example/scada/hist-props", "v", m_Value);
		}
	}
}
