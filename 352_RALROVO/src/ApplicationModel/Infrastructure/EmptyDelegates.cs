/*
 * Default command delegates: execute does nothing, can-execute always returns true, and the after-
 * and before-execute hooks are null.
 */
using System;

namespace RALROVO.ApplicationModel.Infrastructure
{
	internal static class EmptyDelegates<T>
	{
		public static readonly Action<T> DefaultExecute = delegate { };
		public static readonly Action<T> DefaultAfterExecute = null;

		public static readonly Func<T, bool> DefaultCanExecute = (T parameter) => true;
		public static readonly Func<T, bool> DefaultBeforeExecute = null;
	}
}
