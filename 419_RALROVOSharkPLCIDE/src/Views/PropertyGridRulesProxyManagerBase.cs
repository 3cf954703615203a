/*
 * Builds and caches proxy property definitions whose reads and writes are redirected from a
 * TSource object to a TTarget resolved from it. It also supplies the property grid parts and
 * override set registered under one contract name. The constructor loads the entry generators,
 * rule generators and handled properties from the global container. WrapProperty creates proxies
 * through a reflected generic factory. ResolveTarget, together with the subclass's
 * ResolveTargetImpl, is the resolver that proxies and wrapping rules call at runtime.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Manages creating proxy <see cref="PropertyDefinitionBase"/>s for a target type's properties, and that target
    /// type's <see cref="IPropertyDefinitionOverride"/>s to be handled via <typeparamref name="TSource"/>.
    /// </summary>
    /// <typeparam name="TTarget">Type of target the proxy wraps a property around.</typeparam>
    /// <typeparam name="TSource">Type of where the target is found from.</typeparam>
    public abstract class PropertyGridRulesProxyManagerBase<TTarget, TSource>
    {
        #region Members
        /// <summary>
        /// Cache keyed by the original property definition, so repeated WrapProperty calls for the
        /// same property go through one dictionary entry.
        /// </summary>
        private readonly Dictionary<PropertyDefinitionBase, PropertyDefinitionBase> m_PropertyProxies;
        private SimplePropertyGridEntryGenerator[] m_EntryGenerators;
        private SimplePropertyGridRulesGenerator[] m_RuleGenerators;
        private HashSet<PropertyDefinitionBase> m_Overrides;
        /// <summary>
        /// The open generic WrapPropertyImpl is closed at runtime over each property's value type,
        /// because T is not known statically in WrapProperty.
        /// </summary>
        private static readonly MethodInfo m_Factory = typeof(PropertyGridRulesProxyManagerBase<TTarget, TSource>).GetMethod("WrapPropertyImpl", BindingFlags.NonPublic | BindingFlags.Static);
        #endregion

        #region Constructor
        /// <summary>
        /// Both exports are read once here. Parts of neither generator type are dropped, and
        /// duplicate override exports collapse into one entry in the set.
        /// </summary>
        protected PropertyGridRulesProxyManagerBase(string contractName)
        {
            var parts = GlobalContext.Container.GetExportedValues<SimplePropertyGridPart>(contractName);
            m_EntryGenerators = parts.OfType<SimplePropertyGridEntryGenerator>().ToArray();
            m_RuleGenerators = parts.OfType<SimplePropertyGridRulesGenerator>().ToArray();
            var overrides = GlobalContext.Container.GetExportedValues<PropertyDefinitionBase>(contractName);
            m_Overrides = new HashSet<PropertyDefinitionBase>(overrides);

            m_PropertyProxies = new Dictionary<PropertyDefinitionBase, PropertyDefinitionBase>();
        }
        #endregion

        #region Functionality
        public IEnumerable<SimplePropertyGridEntryGenerator> EntryGenerators => m_EntryGenerators;
        public IReadOnlyList<SimplePropertyGridRulesGenerator> RulesGenerators => m_RuleGenerators;

        /// <summary>
        /// True only for properties exported as overrides under the contract name; membership uses
        /// the definitions' own equality.
        /// </summary>
        public virtual bool IsHandled(PropertyDefinitionBase prop)
        {
            return m_Overrides.Contains(prop);
        }
        private static ProxyProp<T> WrapPropertyImpl<T>(PropertyDefinitionBase<T> baseProp, Func<object, object> targetResolver)
        {
            return new ProxyProp<T>(baseProp, targetResolver);
        }
        public PropertyDefinitionBase WrapProperty(PropertyDefinitionBase prop)
        {
            return m_PropertyProxies.GetCreate(prop, () =>
            {
                // Example: a property whose PropertyValueType is int closes the factory to
                // WrapPropertyImpl<int>, producing a ProxyProp<int> that resolves targets through
                // ResolveTargetGeneric.
                return (PropertyDefinitionBase)m_Factory.MakeGenericMethod(prop.PropertyValueType).Invoke(null, new object[]{ prop, new Func<object, object>(ResolveTargetGeneric)});
            });
        }
        /// <summary>
        /// An object already of TTarget is returned as is. A non-null object of neither type is
        /// unwrapped by the property grid and resolved again; InvalidCastException is thrown when
        /// unwrapping hands back the same object, which prevents endless recursion. Null or a
        /// TSource goes to ResolveTargetImpl.
        /// </summary>
        public TTarget ResolveTarget(object source)
        {
            if (source is TTarget goodTarget)
            {
                return goodTarget;
            }
            else if (!(source is TSource) && source != null)
            {
                var unwrapped = SimplePropertyGrid.UnwrapTarget(source);
                if (ReferenceEquals(unwrapped[0], source))
                {
                    throw new InvalidCastException();
                }
                else
                {
                    return ResolveTarget(unwrapped[0]);
                }
            }
            return ResolveTargetImpl((TSource)source);
        }
        /// <summary>
        /// Untyped form handed to proxies and wrapping rules as their Func&lt;object, object&gt;
        /// resolver.
        /// </summary>
        public object ResolveTargetGeneric(object source)
        {
            return ResolveTarget(source);
        }
        protected abstract TTarget ResolveTargetImpl(TSource source);
        /// <summary>
        /// The returned rules resolve targets through this manager; the prop argument only fixes T.
        /// </summary>
        protected SimplePropertyGridRules CreateWrappingRules<T>(PropertyDefinitionBase<T> prop, Func<object, IDisposable> setterWrapping)
        {
            return new ProxyPropertyWrappingRules<T>(ResolveTargetGeneric, setterWrapping);
        }
        #endregion
    }
}
