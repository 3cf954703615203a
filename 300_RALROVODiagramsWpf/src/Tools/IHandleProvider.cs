/*
 * Contract for objects that expose handles and report when those handles changed.
 */
using System.Collections.Generic;
using RALROVO.Diagrams.Wpf.HandlesBase;

namespace RALROVO.Diagrams.Wpf.Tools
{
    public interface IHandleProvider
	{
        IEnumerable<HandleBase> GetHandles();
        bool HasChangedHandles { get; }
        void UpdateHandles();
	}
}
