/*
 * Calls visitor handlers by reflection: public instance methods named OnVisiting or OnVisited on
 * the runtime visitor class, each taking one parameter of the visited object's type. Handlers are
 * looked up once for each pair of visitor type and object type, and the results are cached in
 * static dictionaries that all instances of a visitor subclass share. With general-method search
 * on, the lookup walks up the object's base types. Otherwise only the exact type is tried. A
 * missing handler is cached as null, and that callback then does nothing.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace RALROVO.Core.VisitorPattern {

    public class VisitorBase_Cached : IVisitor {
        
        /// <summary>
        /// These hold the last handler and object invoked by either callback, so an immediate
        /// repeat of the same pair is skipped.
        /// </summary>
        private MethodInfo m_Lastmethod = null;
        private object m_Lastvisitable = null;
        private Dictionary<Type, MethodInfo> m_VisitingMethodDictionary;
        private Dictionary<Type, MethodInfo> m_VisitedMethodDictionary;
        /// <summary>
        /// The static caches are keyed by the concrete visitor type, so every instance of one
        /// subclass reuses the same object-type-to-handler map.
        /// </summary>
        private static Dictionary<Type, Dictionary<Type, MethodInfo>> m_VisitingDicts = new Dictionary<Type, Dictionary<Type, MethodInfo>>();
        private static Dictionary<Type, Dictionary<Type, MethodInfo>> m_VisitedDicts = new Dictionary<Type, Dictionary<Type, MethodInfo>>();
        private bool m_TryToFindGeneralMethods;
        
        /// <summary>
        /// Lazily binds this instance to its type's shared cache. Locking on the type object keeps
        /// concurrent instances from creating separate maps for one type.
        /// </summary>
        private Dictionary<Type, MethodInfo> VisitingMethodDictionary {
            get {
                if (m_VisitingMethodDictionary == null) {
                    lock (GetType())
                    { 
                        if (!m_VisitingDicts.TryGetValue(GetType(), out m_VisitingMethodDictionary)) {
                            m_VisitingMethodDictionary = new Dictionary<Type, MethodInfo>();
                            m_VisitingDicts[GetType()] = m_VisitingMethodDictionary;
                        }
                    }                    
                }
                
                return m_VisitingMethodDictionary;
            }
        }

        private Dictionary<Type, MethodInfo> VisitedMethodDictionary {
            get {
                if (m_VisitedMethodDictionary == null) {
                    lock (GetType()) 
                    { 
                        if (!m_VisitedDicts.TryGetValue(GetType(), out m_VisitedMethodDictionary)) {
                            m_VisitedMethodDictionary = new Dictionary<Type, MethodInfo>();
                            m_VisitedDicts[GetType()] = m_VisitedMethodDictionary;
                        }
                    }
                }    
                return m_VisitedMethodDictionary;
            }
        }
        
        /// <summary>
        /// Returns the handler cached for objType and searches by reflection only on a miss. A miss
        /// is stored as null, so each type is searched just once.
        /// </summary>
        private MethodInfo GetMethodFor(Dictionary<Type, MethodInfo> dict, string prefix, Type objType) {
            MethodInfo method = null;
            Type originalType = objType;
            if (!dict.TryGetValue(originalType, out method)) {
                while(true) { 
                    // The search stops before reaching object, so a handler whose parameter is
                    // object is never matched.
                    if (objType == typeof(object)) {
                        dict.Add(originalType, null);
                        break;                
                    }
                    MethodInfo mi = GetType().GetMethod(prefix, BindingFlags.Public | BindingFlags.Instance | BindingFlags.ExactBinding,
                        Type.DefaultBinder, new Type[] { objType }, new ParameterModifier[] {});
                    if (mi != null) {
                        dict.Add(originalType, mi);
                        method = mi;
                        break;
                    }
                    if (!m_TryToFindGeneralMethods) {
                        dict.Add(originalType, null);
                        break;
                    }
                    // For example, with general search on, a Derived object whose only handler is
                    // OnVisiting(Base) resolves to that method, which is cached under Derived.
                    objType = objType.BaseType;
                }
            }
            return method;
        }

        /// <summary>
        /// By default, only handlers for the object's exact runtime type are matched.
        /// </summary>
        public VisitorBase_Cached() {
            m_TryToFindGeneralMethods = false;
        }

        public VisitorBase_Cached(bool tryFindGeneralMethods) {
            m_TryToFindGeneralMethods = tryFindGeneralMethods;
        }

        public bool OnVisiting(object o) {
            bool continueVisiting = true;
            try {
                Type objType = o.GetType();
                
                MethodInfo method = GetMethodFor(VisitingMethodDictionary, "OnVisiting", objType);

                // If the same handler was just invoked on this very object, the call is skipped,
                // and OnVisiting then reports true.
                if (
                    method != null && (
                    method != m_Lastmethod ||
                    o != m_Lastvisitable
                    )
                    ) {
                    m_Lastmethod = method;
                    m_Lastvisitable = o;
                    Nullable<bool> retval = method.Invoke(this, new object[] { o }) as bool?;
                    // Handlers that return void or a non-bool value yield null here, which means
                    // visiting continues.
                    continueVisiting = retval != null ? retval.Value : true;
                }
            } catch (Exception ex) {
                // Reflection wraps a handler's exception, and rethrowing the inner one hands
                // callers the handler's own exception type.
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                } else {
                    throw ex;
                }
                
            }
            return continueVisiting;
        }

        public void OnVisited(object o) {            
            try {
                Type objType = o.GetType();

                MethodInfo method = GetMethodFor(VisitedMethodDictionary, "OnVisited", objType);
                
                if (
                    method != null && (
                    method != m_Lastmethod ||
                    o != m_Lastvisitable
                    )
                    ) {
                    m_Lastmethod = method;
                    m_Lastvisitable = o;
                    method.Invoke(this, new object[] { o });
                }
            } catch (Exception ex) {
                if (ex.InnerException != null) {
                    throw ex.InnerException;
                } else {
                    throw ex;
                }                
            }
        }        
    }
}
