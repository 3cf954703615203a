using System;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// Base class for simple value properties, like <see cref="StringValueProperty"/>.
	/// 
	/// This provides relatively simple support for all "normal" value properties, 
	/// providing greater support for customized value properties.
	/// </summary>
	/// <typeparam name="T">The type of the value stored.</typeparam>
	public abstract class SimpleValueProperty<T>
		: DPValueProperty
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parentDataPoint">The owning data point.</param>
		public SimpleValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{ }

		/// <summary>
		/// Indicates that this is not a server-only property.
		/// </summary>
		public override bool IsServerProperty { get { return false; } }

		/// <summary>
		/// Actual storage of the value. This should be typed well.
		/// </summary>
		protected T m_Value;

		/// <summary>
		/// Must be implemented to return whether or not two values
		/// are the same. This can be done with a simple == operator call
		/// or with Object.Equals. Derived types which wish to implement
		/// case-sensitive string handling, for example, would need
		/// to do case-sensitive comparison here.
		/// </summary>
		/// <param name="newValue">The new value to compare against the
		/// existing <see cref="m_Value"/>.</param>
		/// <returns>True if the values are the same.</returns>
		protected abstract bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(T newValue);

		/// <summary>
		/// The returned object is the stored field itself; for a reference type T the caller shares
		/// it with this property.
		/// </summary>
		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value;
		}

		/// <summary>
		/// Sets the value. If it changes, then the value property changed method 
		/// <see cref="RALROVO.SCADA.Shared.Data.DPValueProperty.LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(bool)"/> is called.
		/// 
		/// If the value does not change and force change is not set to true in the attributes,
		/// then no events are fired.
		/// </summary>
		/// <param name="value">The new value.</param>
		/// <param name="attributes">Any attributes for the new value.</param>
		/// <param name="initOnly">If this change is being transmitted from the server to a subscribing client
		/// as a part of a subscription confirm.</param>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			// The cast throws InvalidCastException if value is not a T; derived classes run
			// CheckSetValue first so this should not happen.
			T typedValue = (T)value;

			// Attribute changes alone can trigger the notification, even when the value itself
			// stays the same.
			bool launchChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

			// Compare the values
			if (!ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(typedValue))
			{
				// The stored value is replaced only when it differs, so an equal value keeps the
				// existing instance.
				launchChanged = true;
				m_Value = typedValue;
			}

			// See if we need to notify others
			if (launchChanged)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		/// <summary>
		/// CheckGetValue runs first and rejects unsupported types; the throw below only fires if a
		/// derived class lists a type other than T.
		/// </summary>
		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			CheckGetValue(t);
			if (t == typeof(T)) return m_Value;
			else throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		/// <summary>
		/// This returns a delegate which can be used to write the object supported
		/// by this value property.
		/// 
		/// The delegate writes non-null values as an element.
		/// </summary>
		/// <returns>A delegate for writing the data.</returns>
		protected override Action<IWriter, object> GetHistoryValueWriter()
		{
			// Null values write no element at all, so the reader falls back to default(T) for
			// them.
			return (IWriter writer, object value) =>
			{
				if (value != null)
					writer.WriteValueAsElement<T>("http://dev.example/scada/basic-props", "v", (T)value);
			};
		}

		/// <summary>
		/// This returns a delegate which can be used to read the object supproted
		/// by this value property.
		/// 
		/// The delegate reads the value from an element.
		/// </summary>
		/// <returns>A delegate for reading the data.</returns>
		protected override Func<IReader, object> GetHistoryValueReader()
		{
			return (IReader reader) =>
			{
				// A missing element yields default(T), for example null for string or
				// TimeSpan.Zero for TimeSpan.
				return reader.ReadValueAsElement<T>("http://dev.example/scada/basic-props", "v", default(T));
			};
		}

		/// <summary>
		/// Creates an instance of a cycle count pending action manager.
		/// </summary>
		/// <param name="rereadLimit">Creation details.</param>
		/// <returns>The instantiated manager.</returns>
		public override IPendingActionManager CreatePendingActionManager(DateTime rereadLimit)
		{
			// The rereadLimit argument is ignored; every simple property uses a fixed cycle count
			// of 2.
			return new CycleCountPendingActionManager(2);
		}

		/// <summary>
		/// Reads the information about this object from the args.
		/// </summary>
		/// <param name="reader">The information source. It should be in the state
		/// after a call to ReadFrom has completed.</param>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			//
			// First read the base
			//
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// The base content must be read before the value, matching the order in which
			// WriteContent writes them.
			m_Value = reader.ReadValueAsElement<T>("http://dev.example/scada/basic-props", "v", default(T));
		}

		/// <summary>
		/// Writes any remaining values contained by the inheriting type.
		/// 
		/// These would typically be written after the BaseObjectWriteTo method.
		/// </summary>
		/// <param name="writer">The location to where the data is written.</param>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			//
			// No history environment, then we need to write the current value
			//
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			// With a history environment present the current value is not written here, so a read
			// afterwards gets default(T) unless the value comes from elsewhere.
			if (m_HistoryEnvironment == null)
				writer.WriteValueAsElement("http://dev.example/scada/basic-props", "v", m_Value);
		}
	}
}
