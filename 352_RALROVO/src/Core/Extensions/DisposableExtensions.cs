using System;

namespace RALROVO.Core.Extensions
{
    // Written from its caller (419's SerializeTemplate: File.Create(path).Using(fs => ...)):
    // the action runs on the object, which is disposed afterwards.
    public static class DisposableExtensions
    {
        public static void Using<T>(this T disposable, Action<T> action)
            where T : IDisposable
        {
            using (disposable)
                action(disposable);
        }
    }
}
