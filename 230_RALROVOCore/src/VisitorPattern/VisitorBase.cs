/*
 * Dispatches OnVisiting and OnVisited by reflection to a public overload on the concrete visitor
 * type whose single parameter matches the node's runtime type. Lookups are cached in static tables
 * keyed by visitor type, shared by all instances and guarded by locks. Each instance remembers the
 * last method and object it dispatched. An overload that calls back into the object-typed entry
 * point for the same node is therefore not dispatched again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RALROVO.Core.VisitorPattern
{
	public class VisitorBase : IVisitor
	{
		private MethodInfo m_Lastmethod;
		private object m_Lastvisitable;
		/// <summary>
		/// When true, a node with no exact overload is retried with each base type up to, but not
		/// including, Object; for example, a Derived node reaches OnVisiting(Base).
		/// </summary>
		private bool m_TryToFindGeneralMethods;

		public VisitorBase()
		{
			m_TryToFindGeneralMethods = false;
		}

		public VisitorBase(bool tryFindGeneralMethods)
		{
			m_TryToFindGeneralMethods = tryFindGeneralMethods;
		}

		/// <summary>
		/// Allows the same object to be dispatched to the same method again right after its last
		/// dispatch.
		/// </summary>
		public void ClearLastMethodAndObject()
		{
			m_Lastmethod = null;
			m_Lastvisitable = null;
		}

		public virtual bool OnVisiting(Object o)
		{
			const bool RetVal = true; // traversal will go down

			try
			{
				Type type = o.GetType();
				while (true)
				{
					// Stopping before Object keeps the OnVisiting(Object) method itself from being
					// found and invoked.
					if (type == typeof(Object))
						break;

					OnVisitingMethodCacheItem item = GetOnVisitingCacheItem(GetType(), type);
					if (item.Method != null)
					{
						if (item.Method == m_Lastmethod && Object.ReferenceEquals(o, m_Lastvisitable))
							break;

						m_Lastmethod = item.Method;
						m_Lastvisitable = o;

						// Any result that is not a bool gives false, so traversal does not descend
						// into children.
						bool? result = item.MethodCall(this, new object[] { o }) as bool?;
						return result.GetValueOrDefault();
					}

					if (!m_TryToFindGeneralMethods)
						break;

					type = type.BaseType;
				}
			}
			catch (Exception e)
			{
				if (e.InnerException != null)
					throw e.InnerException;
				throw e;
			}
			return RetVal;
		}

		/// <summary>
		/// The outer key is the visitor type and the inner key is the parameter type; 200 only
		/// presizes the outer table.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<Type, OnVisitingMethodCacheItem>> m_OnVisitingMethodCache = new Dictionary<Type, Dictionary<Type, OnVisitingMethodCacheItem>>(200);
		private static readonly Dictionary<Type, Dictionary<Type, OnVisitedMethodCacheItem>> m_OnVisitedMethodCache = new Dictionary<Type, Dictionary<Type, OnVisitedMethodCacheItem>>(200);

		private static OnVisitingMethodCacheItem GetOnVisitingCacheItem(Type visitorType, Type paramType)
		{
			OnVisitingMethodCacheItem item;
			lock (m_OnVisitingMethodCache)
			{
				Dictionary<Type, OnVisitingMethodCacheItem> visitorDict;
				if (!m_OnVisitingMethodCache.TryGetValue(visitorType, out visitorDict))
				{
					visitorDict = new Dictionary<Type, OnVisitingMethodCacheItem>();
					m_OnVisitingMethodCache[visitorType] = visitorDict;
				}

				if (!visitorDict.TryGetValue(paramType, out item))
				{
					// ExactBinding with one parameter type accepts only an overload declared for
					// exactly that type, not one taking a base type.
					var method = visitorType.GetMethod("OnVisiting", BindingFlags.Public | BindingFlags.Instance | BindingFlags.ExactBinding, Type.DefaultBinder, new[] { paramType }, new ParameterModifier[0]);
					if (method != null)
					{
						var methodInfo = new FastMethodInfo(method);
						item = new OnVisitingMethodCacheItem
						{
							Method = method,
							MethodCall = methodInfo.Invoke
						};
					}
					// Misses are stored too, as the default item, so the reflection search runs
					// once per pair of visitor type and parameter type.
					visitorDict[paramType] = item;
				}
			}
			return item;
		}

		public virtual void OnVisited(Object o)
		{
			try
			{
				Type type = o.GetType();
				while (true)
				{
					if (type == typeof(Object))
						break;

					OnVisitedMethodCacheItem item = GetOnVisitedCacheItem(GetType(), type);
					if (item.Method != null)
					{
						if (item.Method == m_Lastmethod && Object.ReferenceEquals(o, m_Lastvisitable))
							break;

						m_Lastmethod = item.Method;
						m_Lastvisitable = o;

						item.MethodCall(this, new object[] { o });
						// Only one overload is invoked per call, even with general lookup enabled.
						break;
					}

					if (!m_TryToFindGeneralMethods)
						break;

					type = type.BaseType;
				}
			}
			catch (Exception e)
			{
				if (e.InnerException != null)
					throw e.InnerException;
				throw e;
			}
		}

		private static OnVisitedMethodCacheItem GetOnVisitedCacheItem(Type visitorType, Type paramType)
		{
			OnVisitedMethodCacheItem item;
			lock (m_OnVisitedMethodCache)
			{
				Dictionary<Type, OnVisitedMethodCacheItem> visitorDict;
				if (!m_OnVisitedMethodCache.TryGetValue(visitorType, out visitorDict))
				{
					visitorDict = new Dictionary<Type, OnVisitedMethodCacheItem>();
					m_OnVisitedMethodCache[visitorType] = visitorDict;
				}

				if (!visitorDict.TryGetValue(paramType, out item))
				{
					var method = visitorType.GetMethod("OnVisited", BindingFlags.Public | BindingFlags.Instance | BindingFlags.ExactBinding, Type.DefaultBinder, new[] { paramType }, new ParameterModifier[0]);
					if (method != null)
					{
						var methodInfo = new FastMethodInfo(method);
						item = new OnVisitedMethodCacheItem
						{
							Method = method,
							MethodCall = methodInfo.Invoke
						};
					}
					visitorDict[paramType] = item;
				}
			}
			return item;
		}
	}
}
