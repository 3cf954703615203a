/*
 * Gives scripts access to data points by an equip/group/number address: they can read and write
 * values, query and drive alarms and blocks, press action buttons, and format or log times and
 * messages. RegisterProperty fills a dictionary from each legacy address to a mapper that wraps
 * the owning data point. Later calls find that mapper either by exact dictionary key or by
 * FindMapperForRcAddr's linear scan, which compares only the three numbers. Overloads without an
 * address use m_CurrentDp, so SetCurrentDP must be called before them to target the intended
 * point. Failed lookups surface as ArgumentException, and some getters return a fallback value
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.LegacyDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain reach this
	/// instance through a proxy rather than a copy.
	/// </summary>
	internal class JalmeDorApp : MarshalByRefObject, IRCWareExecutor
	{
		/// <summary>
		/// Shared identity for script-driven work: System identity, no groups and no external
		/// permissions. PressButton executes actions as this principal, and WriteToLog takes its
		/// domain and user name from it.
		/// </summary>
		private readonly static SessionLessPrincipal m_SystemPrincipal = new SessionLessPrincipal(SystemIdentity.System, Guid.Empty, new Group[0], new ExternalPermission[0]);
		
		/// <summary>
		/// Keyed by the full RcDpAddr, so TryGetValue and the indexer depend on RcDpAddr's own
		/// equality. FindMapperForRcAddr instead matches only Equip, Group and Number.
		/// </summary>
		private Dictionary<RcDpAddr, RcAddressMapper> m_RcAddressMappers;
		private IEventSystemRegister m_EventSystems;

		/// <summary>
		/// Target of every address-less overload. It is changed only by SetCurrentDP, and its
		/// values also prefix the error messages built in GetValue, SetConstant and SetOutput.
		/// </summary>
		private RcDpAddr m_CurrentDp;
		private Project m_Project;
		
		public JalmeDorApp(Project project, IEventSystemRegister eventSystems)
		{
			m_Project = project;
			m_EventSystems = eventSystems;
			m_RcAddressMappers = new Dictionary<RcDpAddr, RcAddressMapper>();
		}

		/// <summary>
		/// Null properties are ignored. The first property registered for an address keeps the
		/// mapper, and a later duplicate is only traced as a warning without replacing it.
		/// </summary>
		public void RegisterProperty(LegacyRcAddressingValueProperty legacyAddrProperty)
		{
			if (legacyAddrProperty == null)
				return;

			RcAddressMapper addrMapper;
			var addrValue = legacyAddrProperty.GetTypedValue<LegacyRcAddressingValue>();

			if (!m_RcAddressMappers.TryGetValue(addrValue.DpAddr, out addrMapper))
			{
				addrMapper = new RcAddressMapper(addrValue.DpAddr, addrValue, legacyAddrProperty.ParentDataPoint);
				m_RcAddressMappers.Add(addrValue.DpAddr,addrMapper);

				// Returning here keeps a successful first registration from reaching the duplicate
				// warning below.
				return;
			}

			ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0,
				"Duplicate legacy JalmeDor addr found in: project: {0}, data point: {1}, value: {2}",
				legacyAddrProperty.ParentDataPoint.ParentProject.Id, legacyAddrProperty.ParentDataPoint.Id, addrValue.DpAddr.ToString());
		}

		/// <summary>
		/// -1 asks GetValueProperty to use the matched key's default output interface.
		/// </summary>
		private DPValueProperty GetValueProperty(RcDpAddr rcDpAddr)
		{
			return GetValueProperty(rcDpAddr, -1);
		}

		/// <summary>
		/// A non-negative interf is resolved by exact dictionary key, e.g. (4,5,6) with interf 2
		/// gives mapper.GetProperty(2). Any negative interf uses the three-number scan; -1 then
		/// picks the key's DefaultOutputInterface, while values below -1 go to GetProperty
		/// unchanged. The result is null when no mapper matches or the property is not a
		/// DPValueProperty.
		/// </summary>
		private DPValueProperty GetValueProperty(RcDpAddr rcDpAddr, int interf)
		{
			RcAddressMapper addrMapper;

			if (interf > -1)
			{
				if (m_RcAddressMappers.TryGetValue(rcDpAddr, out addrMapper))
				{
					return addrMapper.GetProperty(interf) as DPValueProperty;
				}
			}
			else 
			{
				int outputInterface;
				if ((addrMapper = FindMapperForRcAddr(rcDpAddr, out outputInterface)) != null)
				{
					// Only reached with interf at or below -1, so this branch separates the
					// default-output request from other negative values.
					if (interf == -1)
						return addrMapper.GetProperty(outputInterface) as DPValueProperty;
					
					return addrMapper.GetProperty(interf) as DPValueProperty;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Enumerates the dictionary and returns the first entry whose key matches the three
		/// numbers, so cost grows with the number of registered addresses. On no match it returns
		/// null and sets outputInterface to -1.
		/// </summary>
		private RcAddressMapper FindMapperForRcAddr(RcDpAddr rcAddr, out int outputInterface)
		{
			foreach (var map in m_RcAddressMappers)
			{
				if (map.Key.Equip == rcAddr.Equip && map.Key.Group == rcAddr.Group && map.Key.Number == rcAddr.Number)
				{
					outputInterface = map.Key.DefaultOutputInterface;
					return map.Value;
				}
			}

			outputInterface = -1;
			return null;
		}



		/// <summary>
		/// Shared reader for the typed getters. It fails with a type-cast error when the property
		/// cannot yield T, and with a no-interface error when nothing resolves. Example: with
		/// current point 1.2.3, GetAnalog(4,5,6) on an unknown address throws "[1.2.3]:
		/// JalmeDorApp.GetAnalog(4.5.6:-1) - no interface exists".
		/// </summary>
		public T GetValue<T>(int equip, int group, int number, int interf, string funcName)
		{
			var value = GetValueProperty(new RcDpAddr(equip, group, number), interf);
			if (value != null)
			{
				if (value.CanGetType(typeof (T)))
				{
					return value.GetTypedValue<T>();
				}
				throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}) - invalid type cast", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number));
			}
			throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}:{7}) - no interface exists", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number, interf));
		}

		/// <summary>
		/// Checks the runtime type of p_value against the property before writing, so a null
		/// p_value throws NullReferenceException at GetType rather than an ArgumentException.
		/// Accepted values are written with NowAndGood attributes.
		/// </summary>
		private void SetConstant(int equip, int group, int number, int interf, object p_value, string funcName)
		{
			var value = GetValueProperty(new RcDpAddr(equip, group, number), interf);
			if (value != null)
			{
				if (value.CanSetType(p_value.GetType()))
				{
					value.SetValue(p_value, ValuePropertyAttributes.NowAndGood, false);
					return;
				}
				throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}) - invalid type cast", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number));
			}
			throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}:{7}) - no interface exists", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number, interf));
		}

		/// <summary>
		/// Resolves, type-checks and writes exactly as SetConstant does, so Output and Constant
		/// setters of the same type have the same effect on the property.
		/// </summary>
		private void SetOutput(int equip, int group, int number, int interf, object p_value, string funcName)
		{
			var value = GetValueProperty(new RcDpAddr(equip, group, number), interf);
			if (value != null)
			{
				if (value.CanSetType(p_value.GetType()))
				{
					value.SetValue(p_value, ValuePropertyAttributes.NowAndGood, false);
					return;
				}
				throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}) - invalid type cast", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number));
			}
			throw new ArgumentException(String.Format("[{0}.{1}.{2}]: {3}({4}.{5}.{6}:{7}) - no interface exists", m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, funcName, equip, group, number, interf));
		}

		/// <summary>
		/// Each typed getter comes in three forms: explicit address and interface, explicit address
		/// with the default output (-1), and interface on the current point. All route through
		/// GetValue with their own name for error text.
		/// </summary>
		public double GetAnalog(int equip, int group, int number, int interf)
		{
			return GetValue<double>(equip, group, number, interf, "JalmeDorApp.GetAnalog");
		}

		public double GetAnalog(int equip, int group, int number)
		{
			return GetAnalog(equip, group, number, -1);
		}

		public double GetAnalog(int interf)
		{
			return GetAnalog(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		public uint GetDigital(int equip, int group, int number, int interf)
		{
			return GetValue<uint>(equip, group, number, interf, "JalmeDorApp.GetDigital");
		}

		public uint GetDigital(int equip, int group, int number)
		{
			return GetDigital(equip, group, number, -1);
		}

		public uint GetDigital(int interf)
		{
			return GetDigital(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		public string GetString(int equip, int group, int number, int interf)
		{
			return GetValue<string>(equip, group, number, interf, "JalmeDorApp.GetString");
		}

		public string GetString(int equip, int group, int number)
		{
			return GetString(equip, group, number, -1);
		}

		public string GetString(int interf)
		{
			return GetString(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		/// <summary>
		/// The raw byte[] read from the property is wrapped in a new ByteArray on every call.
		/// </summary>
		public ByteArray GetByteArray(int equip, int group, int number, int interf)
		{
			return new ByteArray { Array = GetValue<byte[]>(equip, group, number, interf, "JalmeDorApp.GetByteArray") };
		}

		public ByteArray GetByteArray(int equip, int group, int number)
		{
			return GetByteArray(equip, group, number, -1);
		}

		public ByteArray GetByteArray(int interf)
		{
			return GetByteArray(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		/// <summary>
		/// Setters have two forms, explicit address or current point, and always take an explicit
		/// interface. They pass a name so error messages identify the script function.
		/// </summary>
		public void SetAnalogConstant(int equip, int group, int number, int interf, double p_value)
		{
			SetConstant(equip, group, number, interf, p_value, "JalmeDorApp.SetAnalogConstant");
		}

		public void SetAnalogConstant(int interf, double p_value)
		{
			SetAnalogConstant(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetDigitalConstant(int equip, int group, int number, int interf, uint p_value)
		{
			SetConstant(equip, group, number, interf, p_value, "JalmeDorApp.SetDigitalConstant");
		}

		public void SetDigitalConstant(int interf, uint p_value)
		{
			SetDigitalConstant(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetStringConstant(int equip, int group, int number, int interf, string p_value)
		{
			SetConstant(equip, group, number, interf, p_value, "JalmeDorApp.SetStringConstant");
		}

		public void SetStringConstant(int interf, string p_value)
		{
			SetStringConstant(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		/// <summary>
		/// Unwraps the ByteArray before the type check, so a null p_value throws before any lookup.
		/// </summary>
		public void SetByteArrayConstant(int equip, int group, int number, int interf, ByteArray p_value)
		{
			SetConstant(equip, group, number, interf, p_value.Array, "JalmeDorApp.SetByteArrayConstant");
		}

		public void SetByteArrayConstant(int interf, ByteArray p_value)
		{
			SetByteArrayConstant(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetAnalogOutput(int equip, int group, int number, int interf, double p_value)
		{
			SetOutput(equip, group, number, interf, p_value, "JalmeDorApp.SetAnalogOutput");
		}

		public void SetAnalogOutput(int interf, double p_value)
		{
			SetAnalogOutput(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetDigitalOutput(int equip, int group, int number, int interf, uint p_value)
		{
			SetOutput(equip, group, number, interf, p_value, "JalmeDorApp.SetDigitalOutput");
		}

		public void SetDigitalOutput(int interf, uint p_value)
		{
			SetDigitalOutput(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetStringOutput(int equip, int group, int number, int interf, string p_value)
		{
			SetOutput(equip, group, number, interf, p_value, "JalmeDorApp.SetStringOutput");
		}

		public void SetStringOutput(int interf, string p_value)
		{
			SetStringOutput(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		public void SetByteArrayOutput(int equip, int group, int number, int interf, ByteArray p_value)
		{
			// As with the constant variant, the wrapper is unwrapped here and a null argument
			// fails before lookup.
			SetOutput(equip, group, number, interf, p_value.Array, "JalmeDorApp.SetByteArrayOutput");
		}

		public void SetByteArrayOutput(int interf, ByteArray p_value)
		{
			SetByteArrayOutput(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, p_value);
		}

		/// <summary>
		/// Returns the DefaultOutputInterface stored on the first key that matches the three
		/// numbers, whatever value is passed as output. It throws when no data point matches.
		/// </summary>
		public int GetDefaultOutput(int equip, int group, int number, DefaultOutput output)
		{
			int outputInterface;
			if (FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface) != null)
			{
				return outputInterface;
			}
			throw new ArgumentException("JalmeDorApp.GetDefaultOutput - data point not found");
		}

		public int GetDefaultOutput(DefaultOutput output)
		{
			return GetDefaultOutput(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, output);
		}

		/// <summary>
		/// True only when the point has an alarm and its definition is enabled. A point without an
		/// alarm gives false, and an unknown address throws.
		/// </summary>
		public bool DataPointAlarmEnabled(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				if (mapper.CurrentDataPoint.Alarm != null)
				{
					if (mapper.CurrentDataPoint.Alarm.AlarmDefinition.Enabled)
						return true;
				}

				return false;
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.DataPointAlarmEnabled - data point not found");
			}
		}

		public bool DataPointAlarmEnabled()
		{
			return DataPointAlarmEnabled(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}


		/// <summary>
		/// Reads the block state under the data point's alarm/block lock, which the status
		/// property's name says it requires. Any state other than NoBlock counts as enabled, and a
		/// point without a block gives false.
		/// </summary>
		public bool BlockEnabled(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					if (mapper.CurrentDataPoint.Block != null)
					{
						if (mapper.CurrentDataPoint.Block.BlockStatus_ReqSyncLockForAlarmAndBlockLock.State !=
						    BlockState.NoBlock)
							return true;
					}
				}

				return false;
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.BlockEnabled - data point not found");
			}
		}

		public bool BlockEnabled()
		{
			return BlockEnabled(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		/// <summary>
		/// Returns 0 for a point without an alarm. Otherwise it converts the alarm state to the
		/// legacy bit layout while holding the data point's lock.
		/// </summary>
		public uint GetAlarmStatus(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					if (mapper.CurrentDataPoint.Alarm != null)
					{
						var alarmStatus = mapper.CurrentDataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock;
						return GetLegacyAlarmState((uint) alarmStatus.State);
					}
				}

				return (uint) 0;
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.GetAlarmStatus - data point not found");
			}
		}

		/// <summary>
		/// Keeps bit 0 and swaps bits 1 and 2, dropping all higher bits. Examples: 3 (1|2) becomes
		/// 5 (1|4), 4 becomes 2, 6 stays 6 and 8 becomes 0.
		/// </summary>
		private uint GetLegacyAlarmState(uint state)
		{
			return (uint) (((state & 1u) == 1u ? 1 : 0) |
			               ((state & 2u) == 2u ? 4 : 0) |
			               ((state & 4u) == 4u ? 2 : 0));
		}

		public uint GetAlarmStatus()
		{
			return GetAlarmStatus(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		/// <summary>
		/// Unlike GetAlarmStatus, the block state is returned as its raw numeric value without
		/// remapping, and 0 when the point has no block.
		/// </summary>
		public uint GetBlockStatus(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					if (mapper.CurrentDataPoint.Block != null)
					{
						var blockStatus = mapper.CurrentDataPoint.Block.BlockStatus_ReqSyncLockForAlarmAndBlockLock;
						return (uint) blockStatus.State;
					}
				}
				return (uint) 0;
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.GetBlockStatus - data point not found");
			}
		}

		public uint GetBlockStatus()
		{
			return GetBlockStatus(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		/// <summary>
		/// force bypasses the enabled check on the alarm definition. A point without an alarm is
		/// left untouched without error, and only an unknown address throws.
		/// </summary>
		public void RaiseAlarm(int equip, int group, int number, bool force)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					var alarm = mapper.CurrentDataPoint.Alarm;

					if (alarm != null)
					{
						if (force || alarm.AlarmDefinition.Enabled)
						{
							alarm.RaiseAlarm_ReqSyncLockForAlarmAndBlockLock("RaiseAlarm from script.", m_EventSystems);
						}
					}
				}
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.RaiseAlarm - data point not found");
			}
		}

		public void RaiseAlarm(int equip, int group, int number)
		{
			RaiseAlarm(equip, group, number, false);
		}

		public void RaiseAlarm(bool force)
		{
			RaiseAlarm(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, force);
		}

		public void RaiseAlarm()
		{
			RaiseAlarm(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, false);
		}

		/// <summary>
		/// Cancels regardless of whether the alarm definition is enabled. A point without an alarm
		/// is silently skipped.
		/// </summary>
		public void CancelAlarm(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					var alarm = mapper.CurrentDataPoint.Alarm;
					if (alarm != null)
						alarm.CancelAlarm_ReqSyncLockForAlarmAndBlockLock("CancelAlarm from script.", m_EventSystems);
				}
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.CancelAlarm - data point not found");
			}
		}

		public void CancelAlarm()
		{
			CancelAlarm(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		/// <summary>
		/// Finds the action by title on the matched data point. A DateTimeValueInitActionProperty
		/// receives the current UTC time as its parameter, while any other action receives null.
		/// Both run as the system principal. A missing button and a missing point throw different
		/// messages.
		/// </summary>
		public void PressButton(int equip, int group, int number, string butt_title)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				var action = mapper.CurrentDataPoint.GetActionProperty(butt_title);
				if (action != null)
				{
					if (action is DateTimeValueInitActionProperty)
					{						
						action.ExecuteActionInDefaultManner(new DateTimeValueActionParameterSerializationWrapper(DateTime.UtcNow), m_SystemPrincipal, m_EventSystems, null);
					}
					else
					{
						action.ExecuteActionInDefaultManner(null, m_SystemPrincipal, m_EventSystems, null);						
					}
						
				}
				else
				{
					throw new ArgumentException("JalmeDorApp.PressButton - no such button exists");
				}
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.PressButton - data point not found");
			}
		}

		public void PressButton(string butt_title)
		{
			PressButton(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, butt_title);
		}
		

		/// <summary>
		/// Seconds since 1970-01-01 for the current UTC time, truncated to whole seconds.
		/// </summary>
		public uint GetEpochTime()
		{
			return GetEpochTime(DateTime.UtcNow);
		}

		/// <summary>
		/// Uses the default output interface found by the scan and returns its attribute timestamp
		/// as epoch seconds. A missing or non-value output property and a missing point throw
		/// separate messages tagged with the project name, or "unknown" when there is no project.
		/// </summary>
		public uint GetDataPointUpdateTime(int equip, int group, int number)
		{
			int interf;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out interf);
			if (mapper != null)
			{
				var property = mapper.GetProperty(interf);
				if (property != null)
				{
					var propertyValue = property as DPValueProperty;
					if (propertyValue != null)
					{
						return GetEpochTime(propertyValue.GetAttributes().TimeStamp);
					}
				}
				throw new ArgumentException(string.Format("[{3}]: JalmeDorApp.GetDataPointUpdateTime - data point's [{0}.{1}.{2}] output property not found", equip, group, number, m_Project != null ? m_Project.Name : "unknown"));
			}
			throw new ArgumentException(string.Format("[{3}]: JalmeDorApp.GetDataPointUpdateTime - data point [{0}.{1}.{2}] not found", equip, group, number, m_Project != null? m_Project.Name : "unknown"));
		}

		public uint GetDataPointUpdateTime()
		{
			return GetDataPointUpdateTime(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		/// <summary>
		/// With time_span set, the value is a duration, e.g. 3661 gives "01:01:01". Otherwise it is
		/// seconds after 1970-01-01 formatted by mode, e.g. 86400 with DDMMYYYY gives "02.01.1970".
		/// ELAPS_MMSS shows only minutes and seconds of the span, so 3661 gives "01:01". An
		/// unlisted mode yields an empty string.
		/// </summary>
		public string TimeString(uint time, bool time_span, TimeMode mode)
		{
			if (time_span)
			{
				TimeSpan ts = TimeSpan.FromSeconds(time);
				return ts.ToString();
			}

			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime dt = epoch.AddSeconds(time);
			switch (mode)
			{
				case TimeMode.COMPACT_DDMMHHMMSS:
					return dt.ToString("ddMM HHmmss");
				case TimeMode.DDMMHHMM:
					return dt.ToString("dd.MM HH:mm");
				case TimeMode.DDMMHHMMSS:
					return dt.ToString("dd.MM HH:mm:ss");
				case TimeMode.DDMMYYYY:
					return dt.ToString("dd.MM.yyyy");
				case TimeMode.DDMMYYYYHHMM:
					return dt.ToString("dd.MM.yyyy HH:mm");
				case TimeMode.DDMMYYYYHHMMSS:
					return dt.ToString("dd.MM.yyyy HH:mm:ss");
				case TimeMode.ELAPS_MMSS:
					return TimeSpan.FromSeconds(time).ToString("mm\\:ss");
				case TimeMode.HHMM:
					return dt.ToString("HH:mm");
				default:
					return "";
			}
		}

		/// <summary>
		/// Exact-key lookup on m_CurrentDp including all of its fields. Any exception, such as a
		/// missing key, yields Guid.Empty instead of propagating.
		/// </summary>
		public Guid GetDataPointGuid()
		{
			try
			{
				return m_RcAddressMappers[m_CurrentDp].CurrentDataPoint.Id;
			}
			catch
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// The key is built from the three numbers only, so a match depends on RcDpAddr equality
		/// with the registered key rather than on the scan used elsewhere.
		/// </summary>
		public Guid GetDataPointGuid(int equip, int group, int number)
		{
			var rcAddr = new RcDpAddr()
			             	{
			             		Equip = equip,
			             		Group = group,
			             		Number = number
			             	};

			try
			{
				return m_RcAddressMappers[rcAddr].CurrentDataPoint.Id;
			}
			catch
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Returns the data point's name by exact-key lookup and falls back to "not found" on any
		/// exception.
		/// </summary>
		public string GetDataPointName(int equip, int group, int number, bool include_equip, bool include_group)
		{
			var rcAddr = new RcDpAddr()
			{
				Equip = equip,
				Group = group,
				Number = number
			};

			try
			{
				return m_RcAddressMappers[rcAddr].CurrentDataPoint.Name;
			}
			catch
			{
				return "not found";
			}
		}

		public string GetDataPointName(int equip, int group, int number)
		{
			return GetDataPointName(equip, group, number, true, true);
		}

		public string GetDataPointName(bool include_equip, bool include_group)
		{
			return GetDataPointName(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, include_equip, include_group);
		}

		public string GetDataPointName()
		{
			return GetDataPointName(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		public string GetParameter(int equip, int group, int number, int interf, int parameter)
		{
			return "";
		}

		public string GetParameter(int interf, int parameter)
		{
			return GetParameter(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, parameter);
		}

		public bool InterfaceAlarmEnabled(int equip, int group, int number, int interf)
		{
			return false;
		}

		/// <summary>
		/// Resolves the primary default output first, so an unknown address throws from
		/// GetDefaultOutput.
		/// </summary>
		public bool InterfaceAlarmEnabled(int equip, int group, int number)
		{
			return InterfaceAlarmEnabled(equip, group, number, GetDefaultOutput(equip, group, number, DefaultOutput.Primary));
		}

		public bool InterfaceAlarmEnabled(int interf)
		{
			return InterfaceAlarmEnabled(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		public string GetValueFromDialog()
		{
			return "";
		}

		public void SetUserButtonPressed(int equip, int group, int number, int interf, bool press)
		{
		}

		public void SetUserButtonPressed(int interf, bool press)
		{
			SetUserButtonPressed(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, press);
		}

		public bool GetCommStatus(CommStatus what_kind)
		{
			return false;
		}

		public bool GetConnectionStatus(string p_connection_name)
		{
			return false;
		}

		/// <summary>
		/// A remote connection always reports offline. A local check is true only while the project
		/// status is LocalRun.
		/// </summary>
		public bool IsStationOnLine(string p_station_name, bool p_remote_connection)
		{
			if (p_remote_connection)
				return false;
			else
				return m_Project.Stats.Status == ProjectStatus.LocalRun; 
		}

		/// <summary>
		/// Both time pairs are converted to local time before epoch conversion, and the script pair
		/// repeats the same oldest and newest values.
		/// </summary>
		public DataPointTimes GetDataTimes()
		{
			var stats = m_Project.Stats.DynamicStats;
			return new DataPointTimes
			       	{
			       		Oldest = GetEpochTime(stats.OldestActTime.ToLocalTime()),
			       		Newest = GetEpochTime(stats.NewestActTime.ToLocalTime()),
			       		OldestScript = GetEpochTime(stats.OldestActTime.ToLocalTime()),
			       		NewestScript = GetEpochTime(stats.NewestActTime.ToLocalTime())
			       	};
		}

		public void RunRCInternalFunction(string functionDescription)
		{
		}

		public bool SendSMS(string destination_number, string message)
		{
			return false;
		}

		public bool SendSMS(string destination_number, string message, int channel)
		{
			return false;
		}

		/// <summary>
		/// Follows a reference value property to its target's data point, reads that point's
		/// "LegacyRcAddress_V1" property, and returns its address together with the target
		/// property's interface index. Any broken link on the way yields a default TRCDataAddress;
		/// only an unresolved starting property throws.
		/// </summary>
		public TRCDataAddress GetRCAddressFromInterface(int equip, int group, int number, int interf)
		{
			var value = GetValueProperty(new RcDpAddr(equip, group, number), interf);
			if (value != null)
			{
				var valueRef = value as ReferenceValueProperty;
				
				if (valueRef != null && valueRef.ReferencedValueProperty != null)
				{
					var legacyAddrValue = 
						valueRef.ReferencedValueProperty.ParentDataPoint.GetValueProperty("LegacyRcAddress_V1") as LegacyRcAddressingValueProperty;

					if (legacyAddrValue != null)
					{
						var addrValue = legacyAddrValue.GetTypedValue<LegacyRcAddressingValue>();
						RcAddressMapper addrMapper;

						// Rebuilt from the three numbers so the lookup uses the same key shape as
						// GetDataPointGuid.
						if (m_RcAddressMappers.TryGetValue(new RcDpAddr { Equip = addrValue.DpAddr.Equip, Group = addrValue.DpAddr.Group, Number = addrValue.DpAddr.Number }, out addrMapper))
						{
							return new TRCDataAddress
									   {
										   TechnologyGroup = addrValue.DpAddr.Equip,
										   Group = addrValue.DpAddr.Group,
										   Number = addrValue.DpAddr.Number,
										   Interface = addrMapper.GetInterface(valueRef.ReferencedValueProperty.Name)
									   };
						}
					}
				}
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.GetRcAddressFromInterface - data point not found");
			}

			return new TRCDataAddress();
		}

		/// <summary>
		/// Resolves the primary default output first, so an unknown address throws before the
		/// interface lookup runs.
		/// </summary>
		public TRCDataAddress GetRCAddressFromInterface(int equip, int group, int number)
		{
			return GetRCAddressFromInterface(equip, group, number, GetDefaultOutput(equip, group, number, DefaultOutput.Primary));
		}

		public TRCDataAddress GetRCAddressFromInterface(int interf)
		{
			return GetRCAddressFromInterface(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		public void SetParameter(int equip, int group, int number, int interf, int parameter, string param_value)
		{
		}

		public void SetParameter(int interf, int parameter, string param_value)
		{
			SetParameter(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, parameter, param_value);
		}

		public void DoWrite(int equip, int group, int number, int interf)
		{
		}

		public void DoWrite(int interf)
		{
			DoWrite(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf);
		}

		public uint TimeProgFunc(int equip, int group, int number, int interf, int force_day)
		{
			return 0;
		}

		public uint TimeProgFunc(int interf, int force_day)
		{
			return TimeProgFunc(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number, interf, force_day);
		}

		public uint TimeProgFunc(int interf)
		{
			return TimeProgFunc(interf, 0);
		}

		/// <summary>
		/// Project-wide: true when any alarm in the project is counted as active, not only the
		/// current point's alarm.
		/// </summary>
		public bool GetAnyAlarm()
		{
			return m_Project.Stats.DynamicStats.AlarmActiveCount > 0;
		}

		/// <summary>
		/// Acknowledges only an existing, enabled alarm, as the System identity under the data
		/// point's lock. Unknown addresses throw.
		/// </summary>
		public void QuitAlarm(int equip, int group, int number)
		{
			int outputInterface;
			var mapper = FindMapperForRcAddr(new RcDpAddr(equip, group, number), out outputInterface);

			if (mapper != null)
			{
				lock (mapper.CurrentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					var alarm = mapper.CurrentDataPoint.Alarm;

					if (alarm != null && alarm.AlarmDefinition.Enabled)
					{
						alarm.AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock("AcknowledgeAlarm from script.", SystemIdentity.System, m_EventSystems);
					}
				}
			}
			else
			{
				throw new ArgumentException("JalmeDorApp.QuitAlarm - data point not found");
			}
		}

		public void QuitAlarm()
		{
			QuitAlarm(m_CurrentDp.Equip, m_CurrentDp.Group, m_CurrentDp.Number);
		}

		public string GetLoggedUserName()
		{
			return "unknown";
		}

		#region Database stuff

		public DbValueResult GetParticularData(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification)
		{
			return new DbValueResult()
			       	{
			       		DataValid = false
			       	};
		}

		public DbValueResult GetParticularData(int equip, int group, int number, DateTime timeStamp, DbParticularDataSpecification particularDataSpecification)
		{
			return new DbValueResult()
			       	{
			       		DataValid = false
			       	};
		}

		public DbValueResult GetParticularData(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification, string[] keysValues, string[] keysPresence)
		{
			return new DbValueResult()
			       	{
			       		DataValid = false
			       	};
		}

		public DbValueResult GetParticularData(int equip, int group, int number, DateTime timeStamp, DbParticularDataSpecification particularDataSpecification, string[] keysValues, string[] keysPresence)
		{
			return new DbValueResult()
			       	{
			       		DataValid = false
			       	};
		}

		public double GetParticularDataSimple(DateTime timeStamp, DbParticularDataSpecification particularDataSpecification,
			double unknownResultValue, string[] keysValues, string[] keysPresence)
		{
			return unknownResultValue;
		}

		public double GetParticularDataSimple(int equip, int group, int number, DateTime timeStamp, DbParticularDataSpecification particularDataSpecification,
			double unknownResultValue, string[] keysValues, string[] keysPresence)
		{
			return unknownResultValue;
		}

		#endregion

		/// <summary>
		/// Does nothing without an event system. The record is passed as a factory producing an
		/// ACTION_EXEC entry formatted "[topic1] [topic2] message1 | message2 | message3", with the
		/// user falling back to "SYSTEM".
		/// </summary>
		public void WriteToLog(string topic1, string topic2, string message1, string message2, string message3)
		{
			if (m_EventSystems != null)
			{
				var domain = m_SystemPrincipal?.Identity?.Domain;
				var user = m_SystemPrincipal?.Identity?.Name ?? "SYSTEM";
				m_EventSystems.AddNewEvent(m_Project.Id,
					() => EventRecord.New(domain, user, "ACTION_EXEC", "[{0}] [{1}] {2} | {3} | {4}", topic1, topic2, message1, message2, message3));
			}
		}

		public void SaveToDatabase(object[] what, string dataType, string[][] keysValues, DateTime[] timeStamps)
		{
		}

		public bool SaveAnalogToDatabase(double what, string[] keysValues, DateTime timeStamp)
		{
			return false;
		}

		public bool SaveDigitalToDatabase(int what, string[] keysValues, DateTime timeStamp)
		{
			return false;
		}

		public bool SaveStringToDatabase(string what, string[] keysValues, DateTime timeStamp)
		{
			return false;
		}

		/// <summary>
		/// Changes only the three address numbers, so any other field of m_CurrentDp, such as its
		/// default output interface, keeps its earlier value.
		/// </summary>
		public void SetCurrentDP(int p_eq, int p_gr, int p_nm)
		{
			m_CurrentDp.Equip = p_eq;
			m_CurrentDp.Group = p_gr;
			m_CurrentDp.Number = p_nm;
		}

		/// <summary>
		/// Returning null gives this remoted object an unlimited lifetime lease, so its proxy does
		/// not expire while scripts hold it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Subtracts 1970-01-01 without regard to DateTime.Kind, clamps earlier times to 0 and
		/// truncates fractions. Example: 1970-01-01 00:01:30.7 gives 90.
		/// </summary>
		public static UInt32 GetEpochTime(DateTime dateTime)
		{
			double span = (dateTime - new System.DateTime(1970, 1, 1)).TotalSeconds;
			return (UInt32)(span < 0 ? 0 : span);
		}
	}
}
