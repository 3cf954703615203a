using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// (369's FBD editor hands its layout refresh to the undo manager's events): a delegate calling the
    /// given one on its target through a weak reference, so the subscription does not keep the target alive; once
    /// the target is collected the call does nothing.
    /// </summary>
    public static class WeakDelegate
    {
        public static Action Create(Action action)
        {
            if (action.Target == null)
                return action;
            var target = new WeakReference(action.Target);
            var method = action.Method;
            return () =>
            {
                var t = target.Target;
                if (t != null)
                    method.Invoke(t, null);
            };
        }
    }
}
