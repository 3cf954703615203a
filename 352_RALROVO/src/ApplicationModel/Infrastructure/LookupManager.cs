using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The application's lookups: GlobalLookup merges the modules' lookups (ModulesLookup: command
    /// implementations, running commands and tasks, open dialogs) and the lookups of the focused
    /// UI (UIContextLookup). GetLookup gives an object's own lookup, made once per object and
    /// lookup type: by the factory given, by a generator registered for the object's type, or by
    /// default one that offers the object under the name of each interface it implements (and a view
    /// model's contexts as "IContext").
    /// </summary>
    [Export]
    public class LookupManager
    {
        private readonly ConditionalWeakTable<object, List<LookupBase>> m_Lookups = new ConditionalWeakTable<object, List<LookupBase>>();
        private readonly List<Tuple<Type, Func<object, LookupBase>>> m_Generators = new List<Tuple<Type, Func<object, LookupBase>>>();
        private readonly CompositeLookup m_GlobalLookup = new CompositeLookup();
        private readonly CompositeLookup m_ModulesLookup = new CompositeLookup();
        private readonly CompositeLookup m_UIContextLookup = new CompositeLookup();

        public LookupManager()
        {
            m_GlobalLookup.AddChild(m_ModulesLookup);
            m_GlobalLookup.AddChild(m_UIContextLookup);
        }

        public LookupBase GlobalLookup
        {
            get { return m_GlobalLookup; }
        }

        public LookupBase ModulesLookup
        {
            get { return m_ModulesLookup; }
        }

        public LookupBase UIContextLookup
        {
            get { return m_UIContextLookup; }
        }

        /// <summary>Makes the lookups of objects of type T (and derived) with the generator.</summary>
        public void RegisterLookupGenerator<T, TLookup>(Func<T, TLookup> generator)
            where TLookup : LookupBase
        {
            lock (m_Generators)
            {
                m_Generators.Add(Tuple.Create(typeof(T), new Func<object, LookupBase>(x => generator((T)x))));
            }
        }

        /// <summary>
        /// The object's lookup: the first one made for it, else a new one (by a registered
        /// generator or the default), kept for the object when useCached is set.
        /// </summary>
        public LookupBase GetLookup(object target, bool useCached = true)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            var lookups = m_Lookups.GetOrCreateValue(target);
            lock (lookups)
            {
                if (lookups.Count > 0)
                    return lookups[0];
                var lookup = CreateLookup(target);
                if (useCached)
                    lookups.Add(lookup);
                return lookup;
            }
        }

        /// <summary>The object's lookup of type TLookup, made by the factory when there is none.</summary>
        public TLookup GetLookup<T, TLookup>(T target, Func<T, TLookup> factory, bool useCached = true)
            where TLookup : LookupBase
        {
            if (target == null)
                throw new ArgumentNullException("target");

            var lookups = m_Lookups.GetOrCreateValue(target);
            lock (lookups)
            {
                var lookup = lookups.OfType<TLookup>().FirstOrDefault();
                if (lookup != null)
                    return lookup;
                lookup = factory(target);
                if (useCached)
                    lookups.Add(lookup);
                return lookup;
            }
        }

        /// <summary>A new lookup for the object, made by the factory; it replaces the kept one of
        /// its type when cache is set.</summary>
        public TLookup GetNewLookup<T, TLookup>(T target, Func<T, TLookup> factory, bool cache = false)
            where TLookup : LookupBase
        {
            if (target == null)
                throw new ArgumentNullException("target");

            var lookup = factory(target);
            if (cache)
            {
                var lookups = m_Lookups.GetOrCreateValue(target);
                lock (lookups)
                {
                    lookups.RemoveAll(x => x is TLookup);
                    lookups.Add(lookup);
                }
            }
            return lookup;
        }

        private LookupBase CreateLookup(object target)
        {
            Func<object, LookupBase> generator;
            lock (m_Generators)
            {
                generator = m_Generators.Where(x => x.Item1.IsInstanceOfType(target)).Select(x => x.Item2).LastOrDefault();
            }
            if (generator != null)
                return generator(target);

            var lookup = new SingleElementLookup();
            foreach (var contract in target.GetType().GetInterfaces().Select(x => x.Name).Distinct())
                lookup.SetValue(contract, new[] { target });
            // A view model offers what it put among its contexts (its items, documents) as "IContext",
            // followed as its list changes.
            var viewModel = target as ViewModelBase;
            if (viewModel != null)
                lookup.SetValue("IContext", viewModel.ContextsList);
            return lookup;
        }
    }
}
