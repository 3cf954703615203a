/*
 * Holds a data point's alarm server settings, an Id, and ties the property to the alarm server's
 * run-time lifecycle. AlarmServerSettingsValue is a value type compared and hashed by its Id and
 * persisted as one element. AlarmServerSettingsValueProperty is a server and definition property.
 * It raises the property-changed notification when a differing value is set. On Start with the
 * LocalStart flag, it fetches the alarm server infrastructure from the server environment and
 * registers itself; Stop unregisters it. Start requires a non-null server environment.
 */
using RALROVO.SCADA.Shared.Data;
using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.Core.Persistence.Serialization;
using SerializableAttribute = System.SerializableAttribute;
using ISerializable = System.Runtime.Serialization.ISerializable;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializationGuid("9CE7E9D0-5200-42C5-B38B-E45C9FD10CB8")]
	public struct AlarmServerSettingsValue : IRalrovoSerializable
	{
		/// <summary>
		/// Empty has an empty-string Id, which under == is not equal to a default instance whose Id
		/// is null.
		/// </summary>
		public static readonly AlarmServerSettingsValue Empty = new AlarmServerSettingsValue(string.Empty);

		public string Id;

		public AlarmServerSettingsValue(string alarmId)
		{
			this.Id = alarmId;
		}

		public static bool operator ==(AlarmServerSettingsValue x, AlarmServerSettingsValue y)
		{
			return x.Id == y.Id;
		}

		public static bool operator !=(AlarmServerSettingsValue x, AlarmServerSettingsValue y)
		{
			return !(x == y);
		}

		/// <summary>
		/// The is check rejects null and boxed values of other types before the unboxing cast.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is AlarmServerSettingsValue))
				return false;
			return this == (AlarmServerSettingsValue)obj;
		}

		public override int GetHashCode()
		{
			if (Id != null)
				return Id.GetHashCode();
			return 0;
		}

		public override string ToString()
		{
			return string.Format("Id: {0}", Id);
		}

		#region IRalrovoSerializable implementation

		public string DefaultName
		{
			get { return "alrServSettingsValue"; }
		}

		public void ReadFrom(IReader reader)
		{
			Id = reader.ReadValueAsElement<string>("http://scada.example/basic-props", "id", string.Empty);
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		/// <summary>
		/// Skips the element when Id is null, so a null Id is not written at all.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			if (Id != null)
				writer.WriteValueAsElement<string>("http://scada.example/basic-props", "id", Id);
		}

		#endregion
	}

	[SerializationGuid("1AAC615B-E517-4920-8CDD-0956BF9CF11C")]
	public class AlarmServerSettingsValueProperty : DPValueProperty
	{
		public const string PropertyName = "JalmeDorAlrSvr_V1";
		private AlarmServerSettingsValue m_Value;
		private ILocalRunServices m_LocalRunServices;

		/// <summary>
		/// The private setter is used only by the three-argument constructor, and it assigns
		/// without raising any change notification.
		/// </summary>
		public AlarmServerSettingsValue Value
		{
			get
			{
				return m_Value;
			}
			private set
			{
				m_Value = value;
			}
		}

		/// <summary>
		/// Null until Start stores the services passed to it; Stop does not clear it.
		/// </summary>
		internal ILocalRunServices LocalRunServices
		{
			get { return m_LocalRunServices; }
		}

		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(AlarmServerSettingsValue) };
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(AlarmServerSettingsValue) };

		public AlarmServerSettingsValueProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public AlarmServerSettingsValueProperty(string name, DataPoint parentDataPoint)
			: base(name, String.Empty, parentDataPoint)
		{
			m_LocalRunServices = null;
		}

		/// <summary>
		/// Sets the initial value through the private setter, so no change notification is raised
		/// and SetValue's checks do not run.
		/// </summary>
		public AlarmServerSettingsValueProperty(string name, DataPoint parentDataPoint, AlarmServerSettingsValue alarmServerSettingsValue)
			: base(name, String.Empty, parentDataPoint)
		{
			m_LocalRunServices = null;
			Value = alarmServerSettingsValue;
		}

		public override bool IsServerProperty
		{
			get { return true; }
		}

		public override bool IsDefinitionProperty
		{
			get { return true; }
		}

	    public override Type[] SupportedGetTypes
		{
			get
			{
				return m_SupportedGetTypes;
			}
		}

		public override Type[] SupportedSetTypes
		{
			get
			{
				return m_SupportedSetTypes;
			}
		}

	    /// <summary>
	    /// Returns the stored struct without cloning. Returning it boxes a copy, and its only field
	    /// is an immutable string, so callers cannot change the stored value.
	    /// </summary>
	    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);
			if (t == typeof(AlarmServerSettingsValue))
				return m_Value;
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		/// <summary>
		/// The flag starts from SetAndIndicateChange on the attributes and is forced on when the Id
		/// differs. The struct is assigned directly, because copying a struct needs no Clone.
		/// </summary>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value,
			ValuePropertyAttributes attributes, bool initOnly)
		{
			base.CheckSetValue(value);
			var launchEvent = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
			var val = (AlarmServerSettingsValue)value;
			if (m_Value != val)
			{
				launchEvent = true;
				m_Value = val;
			}
			if (launchEvent)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value;
		}

		/// <summary>
		/// localRunServices is stored before any check, so it is kept even if the call then throws.
		/// A null server environment throws. With an environment, registration happens only when
		/// the LocalStart bit is set in runCommand; a command carrying only other bits skips it
		/// without error. A missing infrastructure throws.
		/// </summary>
		public override void Start(RunCommand runCommand, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
		{
			m_LocalRunServices = localRunServices;
			if (serverEnvironment != null)
			{
				if ((runCommand & RunCommand.LocalStart) == RunCommand.LocalStart)
				{
					var alrSvrInfrastructure = AlarmServer.AlarmServerInfrastructure.GetAlarmServerInfrastructureFromKernelVolatileStorage(serverEnvironment);
					if (alrSvrInfrastructure != null)
						alrSvrInfrastructure.RegisterProperty(this, localRunServices);
					else
						throw new ApplicationException("AlarmServerSettings.Start() - infrastructure cannot be null");
				}
			}
			else
			{
				throw new ApplicationException("Cannot start project on a client.");
			}
		}

		/// <summary>
		/// Unregisters through the same infrastructure lookup as Start. With a null server
		/// environment it does nothing, and a missing infrastructure throws.
		/// </summary>
		public override void Stop(IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
		{
			if (serverEnvironment != null)
			{
				var alrSvrInfrastructure = AlarmServer.AlarmServerInfrastructure.GetAlarmServerInfrastructureFromKernelVolatileStorage(serverEnvironment);
				if (alrSvrInfrastructure != null)
					alrSvrInfrastructure.UnregisterProperty(this, localRunServices);
				else
					throw new ApplicationException("AlarmServerSettings.Stop() - infrastructure cannot be null");
			}
		}

		public override string DefaultName
	    {
	        get { return "alrServSettingsValueProp"; }
	    }

	    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
	    {
	        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			m_Value = reader.ReadObject<AlarmServerSettingsValue>("http://scada.example/basic-props", "v");
	    }

	    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
	    {
	        base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			writer.WriteObject("http://scada.example/basic-props", "v", m_Value);
	    }

		public override string ToString()
		{
			return string.Format("Id: {0}", m_Value.Id);
		}
	}

	public class AlarmServerSettingsValuePropertyDescription : DPPropertyDescription
	{
		public AlarmServerSettingsValuePropertyDescription()
			: base("Alarm server settings")
		{
		}
		public override bool IsActionProperty
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Index 0 is the name and index 1 the parent DataPoint; this constructor takes no unit.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new AlarmServerSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}
	}
}
