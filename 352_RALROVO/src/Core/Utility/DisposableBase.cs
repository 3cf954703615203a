using System;

namespace RALROVO.Core.Utility
{
    /// <summary>The dispose pattern: managed resources are released once, by Dispose.</summary>
    public abstract class DisposableBase : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            DisposeManaged();
            GC.SuppressFinalize(this);
        }

        public virtual void DisposeManaged()
        {
        }
    }
}
