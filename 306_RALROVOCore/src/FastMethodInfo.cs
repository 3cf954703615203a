/*
 * Compiles a reflected method into a delegate once, so later calls don't go through
 * MethodInfo.Invoke. The constructor builds an expression tree that casts the instance to the
 * method's ReflectedType and converts each element of the argument array to its parameter type.
 * Non-void results are boxed to object, while void methods are wrapped so they return null. Invoke
 * only runs the stored delegate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.Reflection;
using System.Linq.Expressions;

/// <summary>
/// Fast method invoking based on expression trees (.NET 3.0+).
/// </summary>
public class FastMethodInfo
{
    internal MethodInfo m_MethodInfo;

    private delegate void VoidDelegate(object instance, object[] arguments);

    private delegate object ReturnValueDelegate(object instance, object[] arguments);

    /// <summary>
    /// All compilation work happens here; for a static method the call has no target, so the
    /// instance argument is ignored.
    /// </summary>
    public FastMethodInfo(MethodInfo methodInfo)
    {
        m_MethodInfo = methodInfo;

        /*
         * Instance parameter.
        */
        var instanceParameterExpression = Expression.Parameter(typeof(object), "instance");

        /*
         * Arguments parameter.
        */
        var argumentsParameterExpression = Expression.Parameter(typeof(object[]), "arguments");

        List<Expression> argumentExpressions = new List<Expression>();
        var methodParameters = methodInfo.GetParameters();
        // Each parameter reads its own slot of the argument array and converts it, which unboxes
        // value types; an array that is too short or holds a wrong type fails only when Invoke
        // runs.
        for (int i = 0; i < methodParameters.Length; i++)
        {
            var parameterInfo = methodParameters[i];
            /*
             * arguments[i]
            */
            var indexExpression = Expression.ArrayIndex(
                    argumentsParameterExpression,
                    Expression.Constant(i));
            /*
             * (Type)(arguments[i])
            */
            argumentExpressions.Add(Expression.Convert(indexExpression, parameterInfo.ParameterType));
        }
        //Call.
        var methodCallExpression = Expression.Call(
            methodInfo.IsStatic ? null : Expression.Convert(instanceParameterExpression, methodInfo.ReflectedType), methodInfo, argumentExpressions);
        /*
         * Returns null if the method is void.
         * o => {o(...); return null;}
        */
        if (methodCallExpression.Type == typeof(void))
        {
            var @delegate = Expression.Lambda<VoidDelegate>(methodCallExpression, instanceParameterExpression, argumentsParameterExpression).Compile();
            // Adapts the void delegate to the common signature, so Invoke has one code path.
            Delegate = (object instance, object[] arguments) =>
            {
                @delegate(instance, arguments);
                return null;
            };
        }
        else
        {
            //Cast.
            var castMethodCallExpression = Expression.Convert(methodCallExpression, typeof(object));
            Delegate = Expression.Lambda<ReturnValueDelegate>(castMethodCallExpression, instanceParameterExpression, argumentsParameterExpression).Compile();
        }
    }

    private ReturnValueDelegate Delegate
    {
        get;
        set;
    }

    /// <summary>
    /// Because arguments is params, an object[] passed here is used as the whole argument array.
    /// </summary>
    public object Invoke(object instance, params object[] arguments)
    {
        return Delegate(instance, arguments);
    }
}
