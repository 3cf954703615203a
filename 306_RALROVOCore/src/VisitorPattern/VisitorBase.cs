using System;
using System.Collections.Generic;
using System.Reflection;

namespace RALROVO.Core.VisitorPattern
{
    /// <summary>
    /// Generic visitor.
    /// This assumes the classic "accept" method is implemented on IVisitable. When "accept"
    /// is called, the result of the virtual call reveals the underlying type and the compiler
    /// can choose the correct overload method to call.  Reflection is used to call the
    /// method on the visitor this visitable would have chosen had the compiler used
    /// reflection to find the overload.
    /// </summary>
    /// <example>
    /// <code>
    /// public class MemberMappingVisitor : VisitorBase
    /// {
    ///   public bool OnVisiting(IFSMember member)
    /// }
    /// 
    /// public class IFSMember
    /// {
    ///   public void Accept(IVisitor visitor)
    ///   {
    ///     bool?? isVisited = visitor.OnVisiting(this);
    ///     visitor.OnVisited(this);
    ///   }
    /// }        
    /// </code>
    /// </example>    
    public class VisitorBase : IVisitor
    {
        /// <summary>
        /// Shared across all visitor instances and keyed first by visitor type, then by parameter
        /// type. Misses are cached as null entries so a failed lookup is not repeated.
        /// </summary>
        private static Dictionary<Type,Dictionary<Type, OnVisitingMethodCacheItem>> m_OnVisitingMethodCache = new Dictionary<Type,Dictionary<Type,OnVisitingMethodCacheItem>>(200);

        /// <summary>
        /// Both dictionaries are read and written under the same lock, because Dictionary is not
        /// safe for concurrent writes.
        /// </summary>
        private static OnVisitingMethodCacheItem GetOnVisitingCacheItem(Type visitorType, Type paramType)
        {
            lock ( m_OnVisitingMethodCache)
            { 
                OnVisitingMethodCacheItem retval = null;
                Dictionary<Type, OnVisitingMethodCacheItem> typeMethods;
                if (!m_OnVisitingMethodCache.TryGetValue(visitorType, out typeMethods))
                {
                    typeMethods = new Dictionary<Type, OnVisitingMethodCacheItem>();
                    m_OnVisitingMethodCache[visitorType] = typeMethods;
                }
                if (!typeMethods.TryGetValue(paramType, out retval))
                {
                    // ExactBinding only matches an OnVisiting whose parameter type is exactly
                    // paramType, so an overload for a base type or interface is never found here;
                    // the base-type walk in OnVisiting covers base classes only.
                    MethodInfo mi = visitorType.GetMethod("OnVisiting", BindingFlags.Instance | BindingFlags.Public | BindingFlags.ExactBinding,
                            Type.DefaultBinder, new Type[] { paramType }, new ParameterModifier[0]);
                    if (mi != null)
                    {
                        FastMethodInfo methodInfo = new FastMethodInfo(mi);
                        retval = new OnVisitingMethodCacheItem()
                        {
                            Method = mi,
                        };
                        retval.MethodCall = new OnVisitingDelegate((o, l) => { return methodInfo.Invoke(o, l); });
                    }
                    typeMethods[paramType] = retval;
                }
                return retval;
            }
        }

        /// <summary>
        /// Remembers the last method and object dispatched, so a repeated call for the same pair is
        /// skipped. This state is per instance and not thread safe.
        /// </summary>
        MethodInfo m_Lastmethod;
        object m_Lastvisitable;

        private bool m_TryToFindGeneralMethods = false;

        /// <summary>
        /// Creates an instance of VisitorBase that does not try to find general methods for non abstract/interface types
        /// </summary>
        /// <remarks>This means methods like void OnVisiting(NavigationItem item), void OnVisited(NavigationItem item) will no be called for subclasses of NavigationItem</remarks>
        public VisitorBase() { this.m_TryToFindGeneralMethods = false; }

        /// <summary>
        /// Creates an instance of VisitorBase that tries to find general methods for non abstract/interface types
        /// </summary>
        /// <param name="tryFindGeneralMethods"></param>
        /// <remarks>This means methods like void OnVisiting(NavigationItem item), void OnVisited(NavigationItem item) might be called for subclasses of NavigationItem</remarks>
        public VisitorBase(bool tryFindGeneralMethods){this.m_TryToFindGeneralMethods = tryFindGeneralMethods;}
        
        /// <summary>
        /// Call between passes when the same object may legitimately be visited again with the same
        /// method.
        /// </summary>
        public void ClearLastMethodAndObject() { m_Lastmethod = null; m_Lastvisitable = null; }

        /// <summary>
        /// Dispatches to the public OnVisiting overload for the runtime type of o; a null o throws.
        /// Returns true when no overload matches or the call repeats the last method and object. A
        /// non-bool result gives false.
        /// </summary>
        public bool OnVisiting(object o)
        {
            bool result = true;
            try
            {
                Type paramType = o.GetType();
                // if we wish to find general methods...
                while (paramType != typeof(object))
                {
                    // cacheItem is null when no method matched, and reading Method then throws;
                    // that NullReferenceException has no inner exception and is rethrown as is.
                    OnVisitingMethodCacheItem cacheItem = GetOnVisitingCacheItem(this.GetType(), paramType);
                    if (cacheItem.Method != null)
                    {
                        // Prevents running the same handler twice in a row for one object, for
                        // example when Accept and a traverser both call in.
                        if (cacheItem.Method == m_Lastmethod && o == m_Lastvisitable)
                        {
                            break;
                        }
                        m_Lastmethod = cacheItem.Method;
                        m_Lastvisitable = o;
                        
                        return cacheItem.MethodCall(this, new object[] { o }) as bool? ?? false;
                    }
                    // if we want to find general methods continue, otherwise break out since we are done.
                    if (!this.m_TryToFindGeneralMethods)
                        break;

                    // check the visiting method with the base type
                    paramType = paramType.BaseType;
                }
            }
            catch (Exception outerInvocationEx)
            {
                // Unwraps exceptions that carry an inner exception so the caller sees the
                // handler's own exception; this resets the stack trace.
                if (outerInvocationEx.InnerException != null)
                    throw outerInvocationEx.InnerException;
                else
                    throw outerInvocationEx;
            }
            return result;
        }

        /// <summary>
        /// Separate cache with the same layout and locking rules as the OnVisiting cache.
        /// </summary>
        private static Dictionary<Type, Dictionary<Type, OnVisitedMethodCacheItem>> m_OnVisitedMethodCache = new Dictionary<Type, Dictionary<Type,OnVisitedMethodCacheItem>>(200);
        static private OnVisitedMethodCacheItem GetOnVisitedCacheItem(Type visitorType, Type paramType)
        {
            lock ( m_OnVisitedMethodCache)
            { 
                OnVisitedMethodCacheItem retval = null;
                Dictionary<Type, OnVisitedMethodCacheItem> typeMethods;
                if (!m_OnVisitedMethodCache.TryGetValue(visitorType, out typeMethods))
                {
                    typeMethods = new Dictionary<Type, OnVisitedMethodCacheItem>();
                    m_OnVisitedMethodCache[visitorType] = typeMethods;
                }
                if (!typeMethods.TryGetValue(paramType, out retval))
                {
                    MethodInfo mi = visitorType.GetMethod("OnVisited", BindingFlags.Instance | BindingFlags.Public | BindingFlags.ExactBinding,
                        Type.DefaultBinder, new Type[] { paramType }, new ParameterModifier[0]);
                    if (mi != null)
                    {
                        FastMethodInfo methodInfo = new FastMethodInfo(mi);
                        retval = new OnVisitedMethodCacheItem()
                        {
                            Method = mi,
                        };
                        retval.MethodCall = new OnVisitedDelegate((o, l) => { return methodInfo.Invoke(o, l); });
                    }
                    typeMethods[paramType] = retval;
                }
                return retval;
            }
        }

        /// <summary>
        /// Mirrors OnVisiting: the first matching overload, exact type then base types if enabled,
        /// is called once. Because the last method and object are shared with OnVisiting, an
        /// OnVisiting and OnVisited pair for one object both run, since the method differs.
        /// </summary>
        public void OnVisited(object o)
        {
            try
            {
                Type paramType = o.GetType();
                while (paramType != typeof(object))
                {
                    OnVisitedMethodCacheItem cacheItem = GetOnVisitedCacheItem(this.GetType(), paramType);
                    if (cacheItem.Method != null)
                    {
                        if (cacheItem.Method == m_Lastmethod && o == m_Lastvisitable)
                        {
                            break;
                        }
                        m_Lastmethod = cacheItem.Method;
                        m_Lastvisitable = o;
                        cacheItem.MethodCall(this, new object[] { o });
                        break;
                    }
                    // if we want to find general methods continue, otherwise break out since we are done.
                    if (!this.m_TryToFindGeneralMethods)
                        break;

                    // check the visiting method with the base again
                    paramType = paramType.BaseType;

                }
            }
            catch (Exception outerInvocationEx)
            {

                if (outerInvocationEx.InnerException != null)
                    throw outerInvocationEx.InnerException;
                else
                    throw outerInvocationEx;
            }
        }
    }
}
