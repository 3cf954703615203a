/*
 * Gathers the values a LocalDataStoreSlot holds in every local data store registered with its
 * manager, by reaching into non-public runtime members through reflection. The reflective access
 * is built once into a compiled expression-tree delegate inside a nested class's static
 * constructor. The cost is paid on the first call, and later calls only invoke the delegate.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace RALROVO.Core.Extensions
{
    public static class ThreadHelper
    {
        /// <summary>
        /// The list has one entry per managed store, with null where GetData returned null or
        /// threw.
        /// </summary>
        public static List<object> GetAllThreadData(this LocalDataStoreSlot slot)
        {
            return PrecompiledFunctions.GetAllThreadData(slot);
        }

        private static class PrecompiledFunctions
        {
            /// <summary>
            /// Assigned once by the static constructor and read on every call.
            /// </summary>
            public static readonly Func<LocalDataStoreSlot, List<object>> GetAllThreadData;

            /// <summary>
            /// Runs once before first use. If a reflected type or member is absent on the running
            /// runtime, its lookup yields null, the constructor throws, and every call then
            /// surfaces a TypeInitializationException.
            /// </summary>
            static PrecompiledFunctions()
            {
                GetAllThreadData = CreateGetAllThreadDataMethod();
            }

            private static Func<LocalDataStoreSlot, List<object>> CreateGetAllThreadDataMethod()
            {
                // The types are resolved by name, so this depends on the runtime's internal
                // layout; Type.GetType returns null when a name does not resolve.
                Type localDataStoreMgrType = Type.GetType("System.LocalDataStoreMgr");
               Type localDataStore = Type.GetType("System.LocalDataStore");
                FieldInfo slotDataStoreManager = typeof(LocalDataStoreSlot).GetField("m_mgr", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo localManagedStores = localDataStoreMgrType.GetField("m_ManagedLocalDataStores", BindingFlags.Instance | BindingFlags.NonPublic);
                MethodInfo localDataStoreGetData = localDataStore.GetMethod("GetData", BindingFlags.Instance | BindingFlags.Public);
                MethodInfo localStoreGetEnumerator = typeof(IEnumerable).GetMethod("GetEnumerator", BindingFlags.Instance | BindingFlags.Public);
                MethodInfo enumerableMoveNext = typeof(IEnumerator).GetMethod("MoveNext", BindingFlags.Instance | BindingFlags.Public);
                PropertyInfo enumeratorCurrent = typeof(IEnumerator).GetProperty("Current", BindingFlags.Instance | BindingFlags.Public);
                

                // buffer collects the results, dataStoreManager holds the slot's manager,
                // localStores holds that manager's store collection, and enumerator walks the
                // collection.
                ParameterExpression buffer = Expression.Variable(typeof(List<object>), "buffer");
                ParameterExpression slotParameter = Expression.Parameter(typeof(LocalDataStoreSlot), "slot");
                ParameterExpression dataStoreManager = Expression.Variable(localDataStoreMgrType, "dataStoreManager");
                ParameterExpression localStores = Expression.Variable(typeof(IEnumerable), "localStores");
                ParameterExpression enumerator = Expression.Variable(typeof(IEnumerator), "enumerator");
                ParameterExpression data = Expression.Variable(typeof(object), "data");

                // The loop jumps to this label once MoveNext returns false; the label carries no
                // value.
                LabelTarget breakLabel = Expression.Label("break");

                // The block creates the list and reads the slot's m_mgr and the manager's
                // m_ManagedLocalDataStores. It then casts each enumerated Current to the store
                // type and calls GetData with the slot. An exception from any store is caught and
                // recorded as null, so one failing store does not stop the scan. The block's last
                // expression, buffer, becomes the lambda's return value.
                return Expression.Lambda<Func<LocalDataStoreSlot, List<object>>>(
                    Expression.Block(new[]
                        {
                            buffer, dataStoreManager, localStores, enumerator
                        },
                        Expression.Assign(buffer, Expression.New(typeof(List<object>))),
                        Expression.Assign(dataStoreManager, Expression.Field(slotParameter, slotDataStoreManager)),
                        Expression.Assign(localStores, Expression.Field(dataStoreManager, localManagedStores)),
                        Expression.Assign(enumerator, Expression.Call(localStores, localStoreGetEnumerator)),
                        Expression.Loop(
                            Expression.IfThenElse(
                                Expression.IsTrue(Expression.Call(enumerator, enumerableMoveNext)),
                                Expression.Block(new[] { data },
                                    Expression.TryCatch(
                                        Expression.Assign(data, Expression.Call(
                                            Expression.Convert(Expression.Property(enumerator, enumeratorCurrent),
                                                localDataStore), localDataStoreGetData, slotParameter)),
                                        Expression.Catch(typeof(Exception), Expression.Assign(data, Expression.Constant(null, typeof(object))))),
                                    Expression.Call(buffer, typeof(List<object>).GetMethod("Add"), data)), Expression.Break(breakLabel)), breakLabel), buffer), slotParameter).Compile();
            }
        }
    }
}
