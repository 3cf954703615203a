/*
 * Produces property grid rules that take the object shown in the grid, resolve it to the real
 * target with a resolver delegate, and only then call the wrapped rules' delegates. Wrap copies
 * the plain settings of the given rules and wraps their view. It replaces each non-null delegate
 * with one that resolves first, while delegates left null stay null. When resolution yields null,
 * each replacement returns a fixed fallback instead of calling the original.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Utility;
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Rules(getters, setters, etc) wrapping a <see cref="SimplePropertyGridRules{T}"/> set so that each of them
    /// is applied to the target resolved from the object supplied at runtime.
    /// Unresolved targets are masked by returning defaults.
    /// </summary>
    public class ProxyPropertyWrappingRules<T> : SimplePropertyGridRules<T>
    {
        #region Members
        /// <summary>
        /// Invoked on every delegate call and never cached, so each read or write resolves again.
        /// </summary>
        private Func<object, object> m_TargetResolver;
        private Func<object, IDisposable> m_SetterWrapping;
        #endregion

        #region Constructor
        public ProxyPropertyWrappingRules(Func<object, object> targetResolver, Func<object, IDisposable> setterWrapping)
        {
            m_TargetResolver = targetResolver;
            m_SetterWrapping = setterWrapping;
        }
        #endregion

        #region Functionality
        public override SimplePropertyGridRules<Y> Wrap<Y>(SimplePropertyGridRules<Y> other)
        {
            // Fallback defaults come from the original property: a proxy is unwrapped to its
            // SourceProperty first.
            var prop = other.Property ?? Property;
            if(prop is IProxyProperty proxy)
            {
                prop = proxy.SourceProperty;
            }
            // Property is copied from other as given, not the unwrapped prop. The view wrapper
            // receives the same resolver and setter wrapping.
            var toRet = new SimplePropertyGridRules<Y>
            {
                OptionGeneratorResultsOperation = other.OptionGeneratorResultsOperation,
                SensitivityRefreshAction = other.SensitivityRefreshAction,
                Property = other.Property,
                View = new ProxyPropertyWrappingViewWrapper<Y>(other.View, m_TargetResolver, m_SetterWrapping)
            };
            var getter = other.Getter;
            if (getter != null)
            {
                toRet.Getter = x =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        return getter(target);
                    }
                    else
                    {
                        // Example: with Y as int and a default boxed as 5, the getter returns 5; a
                        // null or differently typed default yields default(Y), here 0.
                        if(prop.DefaultValue is Y defVal)
                        {
                            return defVal;
                        }
                        else
                        {
                            return default;
                        }
                    }
                };
            }
            var setter = other.Setter;
            if (setter != null)
            {
                // With no resolved target, the write is dropped without any error.
                toRet.Setter = (x, value) =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        setter(target, value);
                    }
                };
            }
            var validation = other.Validation;
            if (validation != null)
            {
                toRet.Validation = (x, value) =>
                {
                    var target = m_TargetResolver(x);
                    if (target != null)
                    {
                        return validation(target, value);
                    }
                    else
                    {
                        // An unresolved target fails validation through a returned exception
                        // object, not a thrown one.
                        return new Exception("Unresolved");
                    }
                };
            }
            // Unresolved fallbacks for the remaining delegates: sensitivity and option generation
            // give null, while visibility and writeability give false.
            var sensitivity = other.Sensitivity;
            if (sensitivity != null)
            {
                toRet.Sensitivity = (x, action) =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        return sensitivity(target, action);
                    }
                    else
                    {
                        return null;
                    }
                };
            }
            var visibility = other.VisibilityPredicate;
            if (visibility != null)
            {
                toRet.VisibilityPredicate = x =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        return visibility(target);
                    }
                    else
                    {
                        return false;
                    }
                };
            }
            var writeability = other.WriteabilityPredicate;
            if (writeability != null)
            {
                toRet.WriteabilityPredicate = x =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        return writeability(target);
                    }
                    else
                    {
                        return false;
                    }
                };
            }
            var optionGenerator = other.OptionGenerator;
            if (optionGenerator != null)
            {
                toRet.OptionGenerator = x =>
                {
                    var target = m_TargetResolver(x);
                    if(target != null)
                    {
                        return optionGenerator(target);
                    }
                    else
                    {
                        return null;
                    }
                };
            }

            return toRet;
        }
        /// <summary>
        /// Never returns null: both a missing delegate and a null result from it fall back to
        /// DefaultDisposable.Instance.
        /// </summary>
        private IDisposable CreateWrapping(object x)
        {
            if (m_SetterWrapping != null)
            {
                return m_SetterWrapping(x) ?? DefaultDisposable.Instance;
            }
            return DefaultDisposable.Instance;
        }
        #endregion
    }
}
