/*
 * Defines the abstract base of every typed runtime variable. Each variable has a name, unit,
 * access rights and GUID, plus separate input and output value attributes. All value state is
 * guarded by one static SyncRoot, which subclasses also lock. The base class provides write
 * throttling (CanWrite, SetLastWrites), bad-communication substitution through SetValueData and
 * the abstract SetDefaultBadCommValue, and change events. Factory methods build a concrete
 * subclass from a type name or by copying an existing variable.
 */
using System;
using System.Runtime;
using System.Reflection;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public enum ValueSelection
	{
		Input,
		Output
	};

	public abstract class CommunicationVariable
	{
		/// <summary>
		/// Sentinel hysteresis meaning any value difference allows a write; CanWrite tests for it
		/// by exact equality.
		/// </summary>
		public const double AnyChange = -1.0;

		/// <summary>
		/// Per its comment, -1 stands for an infinite lock timeout.
		/// </summary>
		public const int LockTimeOut = -1; // means infinity
	
		object m_parent_structure;
		ICommunicationParameters m_communication_parameters;
		string m_name;
		string m_unit;
        
		TimeSpan m_update_period;
        
        System.Guid m_guid;

		/// <summary>
		/// Starts at DateTime.MinValue, so the first CanWrite time check always passes until
		/// SetLastWrites records a write.
		/// </summary>
		DateTime m_last_write_time;
        
        DateTime m_last_append_write_queue = DateTime.MinValue;

		public DateTime LastAppendWriteQueue
		{
			get
			{
				return m_last_append_write_queue;
			}
			set
			{
				m_last_append_write_queue = value;
			}
		}

		protected CommunicationBlockStatus m_communication_block;
		
		public object ParentStructure
		{
			get
			{
				return m_parent_structure;
			}
			set
			{
				m_parent_structure = value;
			}
		}

		public System.Guid GUID
		{
			get
			{
				return m_guid;
			}
			set
			{
				m_guid = value;
			}
		}

		/// <summary>
		/// One lock object for all instances of all subclasses. Taking it while already inside it
		/// on the same thread is allowed, because Monitor locks are reentrant.
		/// </summary>
		protected static object SyncRoot = new object();

		public event ValueSetDelegate OnValueSet;
		public event ValueReadFromChannelDelegate OnValueReadFromChannel;
		public event ValueWrittenToChannelDelegate OnValueWrittenToChannel;

		public bool UseDefaultValueIfBadComm
		{
			get
			{
				return m_UseDefaultValueIfBadComm;
			}
			set
			{
				m_UseDefaultValueIfBadComm = value;
			}
		}

		/// <summary>
		/// Marked volatile because it is read inside the lock but set through the property without
		/// the lock.
		/// </summary>
		protected volatile bool m_UseDefaultValueIfBadComm = false;
		
		public ICommunicationParameters CommunicationParameters
		{
			get
			{
				return m_communication_parameters;
			}
			set
			{
				m_communication_parameters = value;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string Unit
		{
			get
			{
				return m_unit;
			}
			set
			{
				m_unit = value;
			}
		}

		public TimeSpan UpdatePeriod
		{
			get
			{
				return m_update_period;
			}
			set
			{
				m_update_period = value;
			}
		}
		public CommunicationBlockStatus CommunicationBlock
		{
			get
			{
				lock(SyncRoot)
				{
					return m_communication_block;
				}
			}

			set
			{
				lock(SyncRoot)
				{
					m_communication_block = value;
				}
			}
		}

		public RuntimeValueAttributes GetValueData(ValueSelection type)
		{
			lock(SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					return m_input_value_data;
				}
				else
				{
					return m_output_value_data;
				}
			}
		}

		protected RuntimeValueAttributes m_input_value_data;
		protected RuntimeValueAttributes m_output_value_data;

		protected ValueAccess m_value_access;

		protected TimeSpan m_maximal_write_frequency;
		/// <summary>
		/// Defaults to -1, which equals AnyChange, so new variables do no hysteresis filtering.
		/// </summary>
		protected double m_write_hysteresis = -1;

		public TimeSpan MaximalWriteFrequency
		{
			get
			{
				return m_maximal_write_frequency;
			}
			set
			{
				m_maximal_write_frequency = value;
			}
		}

		public double WriteHysteresis
		{
			get
			{
				return m_write_hysteresis;
			}
			set
			{
				m_write_hysteresis = value;
			}
		}
		/// <summary>
		/// Stores attributes without a value; on the input side, a Bad quality with the flag on
		/// first lets the subclass overwrite the input value with its default.
		/// </summary>
		public void SetValueData(ValueSelection type, RuntimeValueAttributes value_data)
		{
			lock(SyncRoot)
			{
				if (type == ValueSelection.Input)
				{
					if (m_UseDefaultValueIfBadComm && (value_data.Quality & ValueQuality.Bad) == ValueQuality.Bad)
					{
						SetDefaultBadCommValue();
					}

					m_input_value_data = value_data;
				}
				else
				{
					m_output_value_data = value_data;
				}
			}
		}

		public ValueAccess Access
		{
			get
			{
				lock(SyncRoot)
				{
					return m_value_access;
				}
			}

			set
			{
				lock(SyncRoot)
				{
					m_value_access = value;
				}
			}
		}

		public CommunicationVariable(string name, 
									 string unit, 
									 ValueAccess value_access,
									 System.Guid guid)
		{
			m_guid = guid;
			m_name = name;
			m_unit = unit;
			m_value_access = value_access;

			// Both sides start as Bad with time MinValue until a real value is set.
			m_input_value_data.Time = DateTime.MinValue;
			m_input_value_data.Quality = ValueQuality.Bad;

			m_output_value_data.Time = DateTime.MinValue;
			m_output_value_data.Quality = ValueQuality.Bad;
		}

		public void ResetLastWriteHistory()
		{
			m_last_write_time = DateTime.MinValue;
		}

		/// <summary>
		/// Both conditions must hold. Example: with MaximalWriteFrequency 2 s and a last write at
		/// 10:00:00, writes are allowed from 10:00:02; with hysteresis 0.5 and input 10.0, a new
		/// value of 10.4 is refused and 10.6 is accepted. GetDouble is called only when hysteresis
		/// is not AnyChange, so for types whose GetDouble throws, any other hysteresis makes this
		/// throw.
		/// </summary>
		public bool CanWrite(double new_value)
		{
			return (
				(DateTime.UtcNow >= m_last_write_time + m_maximal_write_frequency) & 
				(m_write_hysteresis == AnyChange || 
					Math.Abs(GetDouble(ValueSelection.Input, out RuntimeValueAttributes _, ValueTransformation.None) - new_value) > m_write_hysteresis)
			);
		}

		/// <summary>
		/// Callers record the write time here after a write, so the next CanWrite measures from it;
		/// ResetLastWriteHistory sets it back to MinValue.
		/// </summary>
		public void SetLastWrites()
		{
			m_last_write_time = DateTime.UtcNow;
		}

		public abstract object GetDefaultValueIfBadComm();
		public abstract void SetDefaultValueIfBadComm(object val);

		protected abstract void SetDefaultBadCommValue();

		/// <summary>
		/// Maps a type name to a subclass created with Read|Write access and a type-specific
		/// initial value; an unrecognised name returns null.
		/// </summary>
		public static CommunicationVariable CreateVariable(string type, string name, string unit, System.Guid guid)
		{
			try
			{
				// Type.GetType returns null for a name it cannot resolve, and null matches none of
				// the comparisons below.
				Type t = Type.GetType(type);
				if (t == typeof(double))
				{
					return new DoubleCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, 0, guid);
				}
				if (t == typeof(bool))
				{
					return new BoolCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, false, guid);
				}
				if (t == typeof(long))
				{
					return new Int64CommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, 0, guid);
				}
				if (t == typeof(string))
				{
					return new StringCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, "", guid);
				}
				if (t == typeof(DateTime))
				{
					return new DateTimeCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, DateTime.MinValue, guid);
				}
				if (t == typeof(TPGValue))
				{
					return new TPGCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, TPGValue.CreateMinimalWellDefined(), guid);
				}
				if (t == typeof(ByteArrayValue))
				{
					return new ByteArrayCommunicationVariable(name, unit, ValueAccess.Read | ValueAccess.Write, ByteArrayValue.Empty, guid);
				}
			}
			catch(System.Reflection.TargetInvocationException)
			{
			}
			catch(System.ArgumentNullException)
			{
			}
			return null;
		}

		/// <summary>
		/// Builds a fresh variable of the same type and copies the input value and the listed
		/// properties. The output value and the bad-communication settings start at the new
		/// variable's defaults.
		/// </summary>
		public static CommunicationVariable CreateVariable(CommunicationVariable variable)
		{
			CommunicationVariable new_variable = CommunicationVariable.CreateVariable(variable.UnderlyingType.ToString(),
																						variable.Name,
																						variable.Unit,
																						variable.GUID);
			// The value is read and written as object, so the copy goes through the subclass's
			// generic GetValue and SetValue.
			object val = variable.GetValue(ValueSelection.Input, out RuntimeValueAttributes value_data, ValueTransformation.None);
			new_variable.SetValue(ValueSelection.Input, val, value_data, ValueTransformation.None);

			new_variable.Access = variable.Access;
			new_variable.CommunicationBlock = variable.CommunicationBlock;
			new_variable.CommunicationParameters = variable.CommunicationParameters.CloneCommunicationParameters();
			new_variable.MaximalWriteFrequency = variable.MaximalWriteFrequency;
			new_variable.WriteHysteresis = variable.WriteHysteresis;
			new_variable.ParentStructure = variable.ParentStructure;
			new_variable.UpdatePeriod = variable.UpdatePeriod;
			
			return new_variable;
		}

		/// <summary>
		/// Only double, bool, Int64 and string are accepted here, even though the factory also
		/// creates DateTime, TPGValue and byte-array variables.
		/// </summary>
		public static void CheckVariableType(Type variable_type)
		{
			if (variable_type != typeof(double) && variable_type != typeof(bool) &&
				variable_type != typeof(Int64) && variable_type != typeof(string))
			{
				throw new ArgumentException("Cannot use variable of given type","variable_type");
			}
		}
		public abstract Type UnderlyingType
		{
			get;
		}
		public abstract object GetValue(ValueSelection type, 
										 out RuntimeValueAttributes value_data,
										 ValueTransformation transformation);

		public abstract double GetDouble(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation);

		public abstract bool GetBool(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation);

		public abstract long GetInt64(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation);

		public abstract string GetString(ValueSelection type, 
													out RuntimeValueAttributes value_data,
													ValueTransformation transformation);

		public abstract void SetDoubleValue(ValueSelection type, 
											double val, 
											RuntimeValueAttributes value_data,
											ValueTransformation transformation);

		public abstract void SetValue(ValueSelection type, 
									object val,
									RuntimeValueAttributes value_data,
									ValueTransformation transformation);

		public abstract void SetBoolValue(ValueSelection type, 
			bool val, 
			RuntimeValueAttributes value_data,
			ValueTransformation transformation);

		public abstract void SetInt64Value(ValueSelection type, 
											long val,
											RuntimeValueAttributes value_data,
											ValueTransformation transformation);

		public abstract void SetStringValue(ValueSelection type, 
											string val, 
											RuntimeValueAttributes value_data,
											ValueTransformation transformation);

		public abstract string GetStringForStorage(out RuntimeValueAttributes value_data);
		public abstract void SetFromStorageString(string val, 
												  RuntimeValueAttributes value_data);
		public abstract string GetDefaultValueIfBadCommStringForStorage();
		public abstract void SetDefaultValueIfBadCommFromStorageString(string val);

		/// <summary>
		/// Subclasses call this after releasing SyncRoot, so handlers run outside the shared lock.
		/// </summary>
		protected void CallValueSetEventHandlers(ValueSelection value_type)
		{
			if (OnValueSet != null)
			{
				OnValueSet(this, value_type);
			}
		}

		public void LaunchVariableWrittenEvent()
		{
			if (OnValueWrittenToChannel != null)
			{
				OnValueWrittenToChannel(this);
			}
		}
		public void LaunchVariableReadEvent()
		{
			if (OnValueReadFromChannel != null)
			{
				OnValueReadFromChannel(this);
			}
		}
	}
}
