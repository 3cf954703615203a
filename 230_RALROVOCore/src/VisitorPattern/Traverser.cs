/*
 * Declares internal delegates that take an instance and an object array. It also declares two
 * cache entry types, one for visiting hooks and one for visited hooks, each pairing a reflected
 * MethodInfo with such a delegate.
 */
using System.Reflection;

namespace RALROVO.Core.VisitorPattern
{
    internal delegate object OnVisitingDelegate(object instance, object[] o);
    internal delegate object OnVisitedDelegate(object instance, object[] o);

    internal struct OnVisitingMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitingDelegate MethodCall;
    }

    internal struct OnVisitedMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitedDelegate MethodCall;
    }
}
