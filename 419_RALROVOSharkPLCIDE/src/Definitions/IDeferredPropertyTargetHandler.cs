/*
 * Extends the target handler with a disposable subscription that fires when resolution changes.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IDeferredPropertyTargetHandler : IPropertyTargetHandler
	{
		IDisposable CreateResolvedChangedSubscription(Object target, System.Action onResolvedChanged);
	}
}
