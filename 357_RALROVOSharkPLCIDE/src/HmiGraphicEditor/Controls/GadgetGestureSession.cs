/*
 * Gives each editor view one latch that only one gesture owner can hold at a time. For returns the
 * same session for the same editor and creates it on first request. TryBegin claims a free latch,
 * End frees it only for the current holder, and each change raises PropertyChanged for IsActive.
 * Both calls check access against the session's dispatcher.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls
{
	/// <summary>
	/// The per-editor interaction latch of a <see cref="HmiGraphicTemplateEditorView"/>.
	/// </summary>
	internal sealed class GadgetGestureSession
			: DispatcherObject, INotifyPropertyChanged
	{
		/// <summary>
		/// The weak table ties each session to its editor without keeping the editor alive.
		/// </summary>
		private static readonly ConditionalWeakTable<HmiGraphicTemplateEditorView, GadgetGestureSession>
			s_Sessions = new();

		private object? m_Owner;

		private GadgetGestureSession()
		{
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public bool IsActive => m_Owner is not null;

		/// <summary>
		/// Returns the interaction latch that belongs to an
		/// <see cref="HmiGraphicTemplateEditorView"/>.
		/// </summary>
		public static GadgetGestureSession For(
			HmiGraphicTemplateEditorView editor)
		{
			if (editor is null)
			{
				throw new System.ArgumentNullException(nameof(editor));
			}

			return s_Sessions.GetValue(
				editor,
				_ => new GadgetGestureSession());
		}

		public bool IsOwner(object? candidate)
		{
			// A null candidate is never the owner, even when the latch is free.
			return candidate is not null && m_Owner == candidate;
		}

		public bool TryBegin(object candidate)
		{
			VerifyAccess();

			if (candidate is null)
			{
				throw new System.ArgumentNullException(nameof(candidate));
			}

			// Claiming is not re-entrant: the current owner calling again also gets false.
			if (m_Owner is not null)
			{
				return false;
			}

			m_Owner = candidate;
			OnPropertyChanged(nameof(IsActive));
			return true;
		}

		public void End(object? owner)
		{
			VerifyAccess();

			// A null or foreign owner is ignored silently, so a stale End cannot release another
			// gesture's latch.
			if (!IsOwner(owner))
			{
				return;
			}

			m_Owner = null;
			OnPropertyChanged(nameof(IsActive));
		}

		private void OnPropertyChanged(
			string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
