/*
 * Identifies view factories by a key name built from a view key and an optional object key. Each
 * generic subclass fixes the factory signature: an object target plus zero to three typed
 * arguments, returning TResult. RegisterView hands ViewsManager either a delegate supplied by the
 * caller or one compiled from a TFactoryResult constructor found by reflection. Equality combines
 * the key name with the runtime type, so keys with equal names but different generic arguments
 * stay distinct. The compiled factories cast the object target to the constructor's first
 * parameter type when they are called.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using RALROVO.ApplicationModel.View;

namespace RALROVO.ApplicationModel.View
{
    public abstract class ViewFactoryKey : IEquatable<ViewFactoryKey>
    {
        /// <summary>
        /// Set once in the constructor from ViewsManager.CreateKeyName; it drives both hashing and
        /// equality.
        /// </summary>
        public string KeyName { get; }

        internal ViewFactoryKey(string viewKey, string objectKey = null)
        {
            KeyName = ViewsManager.CreateKeyName(viewKey, objectKey);
        }

        /// <summary>
        /// Returns the first public constructor found whose parameter count equals the length of
        /// argumentTypes and whose parameters each accept the matching argument type by position.
        /// For example, a constructor taking (object) matches argument type string. If nothing
        /// matches, it throws NotImplementedException naming the type and the argument type names.
        /// </summary>
        protected static ConstructorInfo FindConstructor(Type type, Type[] argumentTypes)
        {
            foreach (var constructor in type.GetConstructors())
            {
                var parameterDeclarations = constructor.GetParameters();
                if (parameterDeclarations.Length != argumentTypes.Length)
                    continue;

                bool isMatch = true;
                for (int i = 0; i < parameterDeclarations.Length; ++i)
                {
                    // IsAssignableFrom lets a parameter declared as a base type or interface of
                    // the argument type also match.
                    if (!parameterDeclarations[i].ParameterType.IsAssignableFrom(argumentTypes[i]))
                    {
                        isMatch = false;
                        break;
                    }
                }

                if (isMatch)
                    return constructor;
            }

            throw new NotImplementedException("Missing matching constructor for type '" + type.FullName + "' arguments: " + string.Join(", ", argumentTypes.Select(t => t.Name)));
        }

        public override bool Equals(object obj) => Equals(obj as ViewFactoryKey);

        /// <summary>
        /// Hashes only KeyName, while Equals also compares runtime types. Keys of different generic
        /// types with the same name therefore share a hash but are not equal.
        /// </summary>
        public override int GetHashCode() => KeyName.GetHashCode();

        public bool Equals(ViewFactoryKey other)
        {
            if (other == null)
                return false;

            return ReferenceEquals(other, this) || (other.KeyName == KeyName && other.GetType() == GetType());
        }
    }

    /// <summary>
    /// Key for factories that take only the target object.
    /// </summary>
    public sealed class ViewFactoryKey<TResult> : ViewFactoryKey
        where TResult : class
    {
        public ViewFactoryKey(string viewKey, string objectKey = null)
                        : base(viewKey, objectKey)
        {
        }

        /// <summary>
        /// Builds the constructor factory right away, so a missing constructor throws here at
        /// registration rather than when a view is created.
        /// </summary>
        public void RegisterView<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            ViewsManager.RegisterViewFactory<TTarget, TResult>(this, CreateConstructorFactory<TTarget, TFactoryResult>());
        }

        public void RegisterView<TTarget>(Func<object, TResult> factory) => ViewsManager.RegisterViewFactory<TTarget, TResult>(this, factory);

        /// <summary>
        /// Compiles an expression equivalent to target =&gt; new TFactoryResult((ParamType)target),
        /// using the matched parameter's declared type. A target that cannot convert fails when the
        /// delegate is called. Every call compiles a new delegate.
        /// </summary>
        public static Func<object, TResult> CreateConstructorFactory<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            var constructor = FindConstructor(typeof(TFactoryResult), new[] { typeof(TTarget) });
            var parameters = constructor.GetParameters();

            var target = Expression.Parameter(typeof(object), "target");

            return Expression.Lambda<Func<object, TResult>>
            (
                Expression.New(constructor, Expression.Convert(target, parameters[0].ParameterType)),
                target
            ).Compile();
        }
    }

    /// <summary>
    /// Same pattern as the one-argument key, with TArg1 passed through to the constructor's second
    /// parameter.
    /// </summary>
    public sealed class ViewFactoryKey<TResult, TArg1> : ViewFactoryKey
        where TResult : class
    {
        public ViewFactoryKey(string viewKey, string objectKey = null)
                        : base(viewKey, objectKey)
        {
        }

        public void RegisterView<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            ViewsManager.RegisterViewFactory<TTarget, TResult>(this, CreateConstructorFactory<TTarget, TFactoryResult>());
        }

        public void RegisterView<TTarget>(Func<object, TArg1, TResult> factory) => ViewsManager.RegisterViewFactory<TTarget, TResult>(this, factory);

        public static Func<object, TArg1, TResult> CreateConstructorFactory<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            // The constructor must accept the target first and TArg1 second, in that order.
            var constructor = FindConstructor(typeof(TFactoryResult), new[] { typeof(TTarget), typeof(TArg1) });
            var parameters = constructor.GetParameters();

            var target = Expression.Parameter(typeof(object), "target");
            // arg1 is typed TArg1 and then converted to the constructor's declared second
            // parameter type, which may be a base type of TArg1.
            var arg1 = Expression.Parameter(typeof(TArg1), "arg1");

            return Expression.Lambda<Func<object, TArg1, TResult>>
            (
                Expression.New
                (
                    constructor,
                    Expression.Convert(target, parameters[0].ParameterType),
                    Expression.Convert(arg1, parameters[1].ParameterType)
                ),
                target, arg1
            ).Compile();
        }
    }

    /// <summary>
    /// Adds TArg2 as the constructor's third parameter.
    /// </summary>
    public sealed class ViewFactoryKey<TResult, TArg1, TArg2> : ViewFactoryKey
        where TResult : class
    {
        public ViewFactoryKey(string viewKey, string objectKey = null)
                        : base(viewKey, objectKey)
        {
        }

        public void RegisterView<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            ViewsManager.RegisterViewFactory<TTarget, TResult>(this, CreateConstructorFactory<TTarget, TFactoryResult>());
        }

        public void RegisterView<TTarget>(Func<object, TArg1, TArg2, TResult> factory) => ViewsManager.RegisterViewFactory<TTarget, TResult>(this, factory);

        public static Func<object, TArg1, TArg2, TResult> CreateConstructorFactory<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            var constructor = FindConstructor(typeof(TFactoryResult), new[] { typeof(TTarget), typeof(TArg1), typeof(TArg2) });
            var parameters = constructor.GetParameters();

            var target = Expression.Parameter(typeof(object), "target");
            var arg1 = Expression.Parameter(typeof(TArg1), "arg1");
            var arg2 = Expression.Parameter(typeof(TArg2), "arg2");

            return Expression.Lambda<Func<object, TArg1, TArg2, TResult>>
            (
                Expression.New
                (
                    constructor,
                    Expression.Convert(target, parameters[0].ParameterType),
                    Expression.Convert(arg1, parameters[1].ParameterType),
                    Expression.Convert(arg2, parameters[2].ParameterType)
                ),
                target, arg1, arg2
            ).Compile();
        }
    }

    /// <summary>
    /// Widest key shown: the target plus three typed arguments, matched to constructor parameters
    /// by position.
    /// </summary>
    public sealed class ViewFactoryKey<TResult, TArg1, TArg2, TArg3> : ViewFactoryKey
        where TResult : class
    {
        public ViewFactoryKey(string viewKey, string objectKey = null)
                        : base(viewKey, objectKey)
        {
        }

        public void RegisterView<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            ViewsManager.RegisterViewFactory<TTarget, TResult>(this, CreateConstructorFactory<TTarget, TFactoryResult>());
        }

        /// <summary>
        /// The supplied delegate is registered as it is, with no constructor lookup.
        /// </summary>
        public void RegisterView<TTarget>(Func<object, TArg1, TArg2, TArg3, TResult> factory) => ViewsManager.RegisterViewFactory<TTarget, TResult>(this, factory);

        public static Func<object, TArg1, TArg2, TArg3, TResult> CreateConstructorFactory<TTarget, TFactoryResult>()
            where TFactoryResult : TResult
        {
            var constructor = FindConstructor(typeof(TFactoryResult), new[] { typeof(TTarget), typeof(TArg1), typeof(TArg2), typeof(TArg3) });
            var parameters = constructor.GetParameters();

            var target = Expression.Parameter(typeof(object), "target");
            var arg1 = Expression.Parameter(typeof(TArg1), "arg1");
            var arg2 = Expression.Parameter(typeof(TArg2), "arg2");
            var arg3 = Expression.Parameter(typeof(TArg3), "arg3");

            return Expression.Lambda<Func<object, TArg1, TArg2, TArg3, TResult>>
            (
                Expression.New
                (
                    constructor,
                    Expression.Convert(target, parameters[0].ParameterType),
                    Expression.Convert(arg1, parameters[1].ParameterType),
                    Expression.Convert(arg2, parameters[2].ParameterType),
                    Expression.Convert(arg3, parameters[3].ParameterType)
                ),
                target, arg1, arg2, arg3
            ).Compile();
        }
    }
}
