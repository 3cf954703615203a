using System;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.View.Dialog
{
	/// <summary>
	/// Implements a dialog for value acquiring.
	/// </summary>
	/// <typeparam name="T">
	/// type of the value requested
	/// </typeparam>
	public class ValueDialog<T> : DialogLogicBase<T>
	{
		/// <summary>
		/// Returns true for a valid value; it also sets ErrorMessage as a side effect.
		/// </summary>
		private Predicate<T> m_ValueValidator;
		private Func<T, string> m_ValueHinter;

		private string m_Label = null;
		/// <summary>
		/// Optional label which can be used to display
		/// the content of value and meaning.
		/// </summary>
		public string Label
		{
			get { return m_Label; }
			// HasResult is cleared before the change and recomputed after it, so it is never true
			// for a value that has not been checked.
			set
			{
				HasResult = false;
				this.DoPropertyChange( ref m_Label, () => Label, value );
				UpdateResult();
			}
		}

		private T m_Value = default(T);
		/// <summary>
		/// Value, it is able to be set.
		/// </summary>
		public T Value
		{
			get { return m_Value; }
			set
			{
				HasResult = false;
				this.DoPropertyChange( ref m_Value, () => Value, value );
				UpdateResult();
			}
		}

		private string m_ErrorMessage = null;
		public string ErrorMessage
		{
			get { return m_ErrorMessage; }
			set
			{
				this.DoPropertyChange( ref m_ErrorMessage, () => ErrorMessage, value );
			}
		}

		private string m_Hint= null;
		public string Hint
		{
			get { return m_Hint; }
			set
			{
				this.DoPropertyChange(ref m_Hint, () => Hint, value);
			}
		}

		private ValueDialog()
		{
		}

		protected ValueDialog( string label, Predicate<T> valueValidator )
		{
			// Assigned to the field directly, skipping the setter, because the setter calls
			// UpdateResult before a validator exists.
			m_Label = label; // used here because no result should be thrown as a thing.
			m_ValueValidator = valueValidator;
			m_ValueHinter = null;
		}

		/// <summary>
		/// A dynamic hint overrides the static one; an empty dynamic hint falls back to m_Hint.
		/// </summary>
		protected void UpdateResult()
		{
			HasResult = false;
			if (m_ValueHinter != null)
			{
				var hint = m_ValueHinter(Value);
				if (String.IsNullOrEmpty(hint))
					hint = m_Hint;
				Hint = hint;
			}
			// Result is only written for a valid value, so an invalid edit leaves the last valid
			// Result in place but with HasResult false.
			if (m_ValueValidator(Value))
			{
				Result = Value;
				HasResult = true;
			}
		}

		/// <summary>
		/// Creates a dialog with given label and validation function.
		/// </summary>
		/// <param name="label">
		/// Label for the value.
		/// </param>
		/// <param name="isValueValid">
		/// Validation function.
		/// </param>
		/// <returns>
		/// <see cref="IDialogLogic{T}"/> containing valid value.
		/// </returns>
		public static ValueDialog<T> Create(String label, String hint, params Func<T, Tuple<Boolean, String>>[] isValueValid)
		{
			// The static hint is stored in m_Hint through the Hint setter, which makes it the
			// fallback for an empty dynamic hint.
			return ValueDialog<T>.Create(label, hint, null, isValueValid) as ValueDialog<T>;
		}

		public static ValueDialog<T> Create(String label, String staticHint, Func<T,String> valueHinter, params Func<T, Tuple<Boolean, String>>[] isValueValid)
		{
			// A value hinter set after Create's first UpdateResult takes effect only from the next
			// Value or Label change.
			var dialog = ValueDialog<T>.Create(label, isValueValid) as ValueDialog<T>;
			dialog.Hint = staticHint;
			dialog.m_ValueHinter = valueHinter;
			return dialog;
		}

		public static ValueDialog<T> Create( String label, params Func<T, Tuple<Boolean, String>>[] isValueValid)
		{
			ValueDialog<T> handle = null;
			// Checks run in order and stop at the first failure, whose message becomes
			// ErrorMessage; with no checks every value is valid.
			Predicate<T> isValid = value =>
				{
					handle.ErrorMessage = null;
					for(int i = 0; i < isValueValid.Length; ++i)
					{
						var result = isValueValid[i](value);
						if(result.Item1 == false)
						{
							handle.ErrorMessage = result.Item2; 
							return false;
						}
					}
					return true;
				};

			// handle is assigned before the predicate first runs, which the predicate needs
			// because it writes handle.ErrorMessage.
			handle = new ValueDialog<T>(label, isValid);
			handle.UpdateResult();

			return handle;
		}
	}

}
