namespace RALROVO.Core.Nt.DI;

using System;
using System.Reflection;
using System.Threading.Tasks;

/// <summary>
/// A proxy for creating a service that uses a null (no op) implmentation of the specified interface.
/// </summary>
public class NullImplementationProxy<TInterface> : DispatchProxy where TInterface : class
{
    protected override object Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // A null method has nothing to answer, so null is returned.
        if (targetMethod == null) return null;

        var returnType = targetMethod.ReturnType;

        if (returnType == typeof(void))
        {
            // For void methods, do nothing and return null
            return null;
        }

        if (returnType == typeof(Task))
        {
            // For non-generic Task-returning methods
            return Task.CompletedTask;
        }

        // Awaiting callers need a completed Task<T>, since a null task would throw when awaited.
        if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
        {
            // For generic Task<T> methods, return a default-completed Task<T>
            var resultType = returnType.GetGenericArguments()[0];
            // Unboxing the result back to a value type needs a boxed default, so null is used only
            // for reference types.
            var defaultValue = resultType.IsValueType
                ? Activator.CreateInstance(resultType) // Default value for value types
                : null; // Null for reference types

            // Task.FromResult is generic, so it is closed over resultType at run time; for
            // Task<int> this yields a completed task holding 0.
            return typeof(Task)
                .GetMethod(nameof(Task.FromResult))!
                .MakeGenericMethod(resultType)
                .Invoke(null, [defaultValue]);
        }

        // For methods that return value types, return the default value
        if (returnType.IsValueType)
        {
            // Returning null for a value-type return would fail on unboxing, so a boxed default is
            // made.
            return Activator.CreateInstance(returnType);
        }

        // For reference types, return null
        return null;
    }

    public static TInterface Create() => Create<TInterface, NullImplementationProxy<TInterface>>()!;
}
