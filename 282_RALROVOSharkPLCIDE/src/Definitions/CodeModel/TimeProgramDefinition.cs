/*
 * Groups a schedules array, an exceptions array, optional state descriptions and a default value
 * into one time program for values of type T. Create fills every slot up front. The internal array
 * setters then wire each element's property changes to a blank-named change notification on the
 * program, so editing any entry signals that the whole program changed. Clone, Equals and
 * GetHashCode work element by element, and Dispose releases the element subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public class TimeProgramDefinition<T> : PropertyChangedNotifierBase, ICloneable, IEquatable<TimeProgramDefinition<T>>, IDisposable
	{
		/// <summary>
		/// One disposable that bundles the handlers attached to the current Schedules elements.
		/// </summary>
		private IDisposable m_SchedulesChangedSubscription;

		private IDisposable m_ExceptionsChangedSubscription;

		private ScheduleDefinition<T>[] m_Schedules;

		private ScheduleExceptionDefinition<T>[] m_Exceptions;

		private StateDescription<T>[] m_StateDescriptions;

		private T m_DefaultValue;

		public ScheduleDefinition<T>[] Schedules
		{
			get
			{
				return m_Schedules;
			}
			internal set
			{
				// The old elements are detached first so that an array this program no longer
				// holds stops raising changes here.
				m_SchedulesChangedSubscription?.Dispose();
				m_SchedulesChangedSubscription = null;
				m_Schedules = value;
				if (value != null)
				{
					// The handler from each element is gathered into one disposable. A change to
					// any property of any schedule raises RaisePropertyChanged with an empty name.
					m_SchedulesChangedSubscription = (from s in value
						select s.AddPropertyChangedHandler(_ =>
					{
						RaisePropertyChanged(string.Empty);
					}, string.Empty)).ToDisposable();
				}
			}
		}

		public ScheduleExceptionDefinition<T>[] Exceptions
		{
			get
			{
				return m_Exceptions;
			}
			internal set
			{
				m_ExceptionsChangedSubscription?.Dispose();
				m_ExceptionsChangedSubscription = null;
				m_Exceptions = value;
				if (value != null)
				{
					m_ExceptionsChangedSubscription = (from s in value
						select s.AddPropertyChangedHandler(_ =>
					{
						RaisePropertyChanged(string.Empty);
					}, string.Empty)).ToDisposable();
				}
			}
		}

		public StateDescription<T>[] StateDescriptions
		{
			get
			{
				return m_StateDescriptions;
			}
			internal set
			{
				DoPropertyChange(ref m_StateDescriptions, "StateDescriptions", value);
			}
		}

		public T DefaultValue
		{
			get
			{
				return m_DefaultValue;
			}
			internal set
			{
				DoPropertyChange(ref m_DefaultValue, "DefaultValue", value);
			}
		}

		internal TimeProgramDefinition()
		{
		}

		public static TimeProgramDefinition<T> Create(T defaultValue, bool isBase, int maxSchedulesCount, int maxExceptionsCount, IEnumerable<PersistentStateDescription> descriptions = null)
		{
			// Slots are preallocated. For example, Create(v, false, 8, 4) gives 8 schedules with
			// From = ushort.MaxValue and Value = v, plus 4 exceptions with From = To = 0.
			ScheduleDefinition<T>[] schedules = new ScheduleDefinition<T>[maxSchedulesCount];
			for (int i = 0; i < schedules.Length; i++)
			{
				schedules[i] = new ScheduleDefinition<T>
				{
					Value = defaultValue,
					From = ushort.MaxValue
				};
			}
			// A base program gets an empty, non-null exceptions array, whatever maxExceptionsCount
			// is.
			ScheduleExceptionDefinition<T>[] exceptions = new ScheduleExceptionDefinition<T>[isBase ? 0 : maxExceptionsCount];
			for (int j = 0; j < exceptions.Length; j++)
			{
				exceptions[j] = new ScheduleExceptionDefinition<T>
				{
					Value = defaultValue,
					From = 0u,
					To = 0u
				};
			}
			// StateDescriptions stays null when no descriptions are passed.
			return new TimeProgramDefinition<T>
			{
				Schedules = schedules,
				Exceptions = exceptions,
				StateDescriptions = descriptions?.Select((PersistentStateDescription d) => d.Convert<T>()).ToArray(),
				DefaultValue = defaultValue
			};
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
		}

		public object Clone()
		{
			// Array.Clone copies only the arrays, so the clone shares its schedule and exception
			// objects with this program and subscribes to them as well. An edit to a shared entry
			// notifies both programs.
			return new TimeProgramDefinition<T>
			{
				Schedules = ((Schedules != null) ? ((ScheduleDefinition<T>[])Schedules.Clone()) : null),
				Exceptions = ((Exceptions != null) ? ((ScheduleExceptionDefinition<T>[])Exceptions.Clone()) : null),
				StateDescriptions = ((StateDescriptions != null) ? ((StateDescription<T>[])StateDescriptions.Clone()) : null),
				DefaultValue = DefaultValue
			};
		}

		public override int GetHashCode()
		{
			// Every element of all three arrays is combined with XOR, so element order does not
			// change the result. DefaultValue is left out, as it is in Equals.
			int code = 0;
			if (Schedules != null)
			{
				ScheduleDefinition<T>[] schedules = Schedules;
				foreach (ScheduleDefinition<T> schedule in schedules)
				{
					code ^= schedule.GetHashCode();
				}
			}
			if (Exceptions != null)
			{
				ScheduleExceptionDefinition<T>[] exceptions = Exceptions;
				foreach (ScheduleExceptionDefinition<T> scheduleException in exceptions)
				{
					code ^= scheduleException.GetHashCode();
				}
			}
			if (StateDescriptions != null)
			{
				StateDescription<T>[] stateDescriptions = StateDescriptions;
				foreach (StateDescription<T> stateDescription in stateDescriptions)
				{
					code ^= stateDescription.GetHashCode();
				}
			}
			return code;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TimeProgramDefinition<T>);
		}

		public bool Equals(TimeProgramDefinition<T> other)
		{
			if (other == null)
			{
				return false;
			}
			// Arrays are compared position by position. Two programs that differ only in
			// DefaultValue are equal.
			if (!CompareEnumerableEquatable(Schedules, other.Schedules) || !CompareEnumerableEquatable(Exceptions, other.Exceptions))
			{
				return false;
			}
			return CompareEnumerableEquatable(StateDescriptions, other.StateDescriptions);
		}

		private static bool CompareEnumerableEquatable<inT>(IEnumerable<IEquatable<inT>> first, IEnumerable<IEquatable<inT>> second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first != null && second == null)
			{
				return false;
			}
			if (first == null && second != null)
			{
				return false;
			}
			// Counts must match because Zip stops at the shorter sequence. For example, [a,b]
			// against [b,a] passes this check but fails the pairwise Equals below.
			if (first != null && second != null && first.Count() != second.Count())
			{
				return false;
			}
			return !(from e in first.Zip(second, (IEquatable<inT> firstItem, IEquatable<inT> secondItem) => firstItem.Equals(secondItem))
				where !e
				select e).Any();
		}

		public void Dispose()
		{
			m_SchedulesChangedSubscription?.Dispose();
			m_ExceptionsChangedSubscription?.Dispose();
		}
	}
}
