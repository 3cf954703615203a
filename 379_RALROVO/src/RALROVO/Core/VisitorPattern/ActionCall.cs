/*
 * Defines a two-callback visitor contract and internal cache items. Each cache item pairs a
 * reflected MethodInfo with a delegate that takes an instance and an object array and returns an
 * object.
 */
using System;
using System.Reflection;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// Visitor interface...spoustí se in-order
    /// </summary>
    public interface IVisitor
    {
        /// <summary>
        /// Returns a bool, unlike OnVisited, which returns nothing.
        /// </summary>
        bool OnVisiting(object o);
        void OnVisited(object o);
    }

    internal delegate object OnVisitingDelegate(object instance, object[] o);

    internal struct OnVisitingMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitingDelegate MethodCall;
    }

    internal delegate object OnVisitedDelegate(object instance, object[] o);

    /// <summary>
    /// Type to build dynamic callbacks.
    /// </summary>
    internal struct OnVisitedMethodCacheItem
    {
        public MethodInfo Method;
        public OnVisitedDelegate MethodCall;
    }
}
