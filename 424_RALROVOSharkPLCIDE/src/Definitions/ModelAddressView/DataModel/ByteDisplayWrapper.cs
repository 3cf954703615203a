/*
 * Holds one displayed byte string as a value text and an edit text that are kept in step, along
 * with the ByteFormat used to show it.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
	public class ByteDisplayWrapper : RALROVO.Core.Utility.PropertyChangedNotifierBase, ICloneable, IEquatable<ByteDisplayWrapper>
	{
		#region Properties

		private string m_ValueProperty;
		public string ValueProperty 
		{
			get => m_ValueProperty;
			// Setting the value also copies it to the edit text unless it is null or whitespace,
			// so blanking the value leaves the last edit text in place.
			set
			{
				ChangeProperty(ref m_ValueProperty, value);
				UpdateEditProperty();
			}
		}

		private string m_EditProperty;
		public string EditProperty
		{
			get => m_EditProperty;
			// Setting the edit text always overwrites the value, blank text included, and both
			// notifications are raised.
			set
			{
				ChangeProperty(ref m_EditProperty, value);
				UpdateValueProperty();
			}
		}
		private void UpdateEditProperty()
		{
			if (!string.IsNullOrWhiteSpace(ValueProperty))
			{
				m_EditProperty = ValueProperty;
				this.RaisePropertyChanged(nameof(EditProperty));
			}
		}
		private void UpdateValueProperty()
		{
			m_ValueProperty = EditProperty;
			this.RaisePropertyChanged(nameof(ValueProperty));
		}


		public ByteFormat ByteFormat { get; set; }

		#endregion

		public override string ToString() => EditProperty;
		/// <summary>
		/// The object overload keeps the base comparison; only the typed Equals compares
		/// ValueProperty text, and a null other equals a wrapper whose own value is null.
		/// </summary>
		public override bool Equals(object obj) => base.Equals(obj);
		public override int GetHashCode() => ValueProperty?.GetHashCode() ?? 0;
		public bool Equals(ByteDisplayWrapper other)
		{
			if (other is null)
				return ValueProperty is null;
			if (other.ValueProperty is null)
				return ValueProperty is null;
			return string.Equals(ValueProperty, other.ValueProperty);
		}

		public object Clone() => MemberwiseClone();
	}
}
