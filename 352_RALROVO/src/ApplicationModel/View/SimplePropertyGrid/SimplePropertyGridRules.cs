/*
 * Defines the pieces a simple property grid definition is assembled from. Generators produce
 * property entries for a set of targets, and filters decide for each target and property whether
 * to skip or hide it. There is also the abstract untyped base for rules. SimplePropertyGridPart's
 * static factories create the filters, and each filter holds one of two predicate shapes, with or
 * without the compound target. The rules base lets its Property be assigned once and declares
 * combining, overriding and view application for typed subclasses.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public class SimplePropertyGridEntryGenerator : SimplePropertyGridPart
    {
        private SimplePropertyGridEntryGenerator() { }

        /// <summary>
        /// Given the two object arrays passed to GenerateEntriesFor, returns the property
        /// definitions to show.
        /// </summary>
        Func<object[], object[], System.Collections.Generic.IEnumerable<PropertyDefinitionBase>> m_Factory;

        public static SimplePropertyGridEntryGenerator
            Create(Func<object[], object[], System.Collections.Generic.IEnumerable<PropertyDefinitionBase>>  factory)
        {
            return new SimplePropertyGridEntryGenerator
                {
                    m_Factory =factory
                };
        }

        /// <summary>
        /// Both arrays go straight to the factory supplied to Create; nothing is cached, so each
        /// call runs the factory again.
        /// </summary>
        public System.Collections.Generic.IEnumerable<PropertyDefinitionBase>  GenerateEntriesFor(object[] targetSource, object[] target)
        {
            return m_Factory(targetSource, target);
        }

    }


    public class SimplePropertyGridFilter : SimplePropertyGridPart
    {
        /// <summary>
        /// Each constructor sets only one of these predicates; the other stays null.
        /// </summary>
        readonly Func<object, PropertyDefinitionBase, bool> m_FilterOut;
        readonly Func<object, object, PropertyDefinitionBase, bool> m_FilterOutInCompound;
        public readonly SimplePropertyGridFilterKind Kind;

        internal SimplePropertyGridFilter(SimplePropertyGridFilterKind kind,Func<object, PropertyDefinitionBase, bool> filteroutpredicate)
        {
            m_FilterOut = filteroutpredicate;
            this.Kind = kind;
        }

        /// <summary>
        /// A predicate that also gets the compound target the target was reached through.
        /// </summary>
        internal SimplePropertyGridFilter(SimplePropertyGridFilterKind kind, Func<object, object, PropertyDefinitionBase, bool> filteroutpredicate)
        {
            m_FilterOutInCompound = filteroutpredicate;
            this.Kind = kind;
        }


        /// <summary>
        /// The two-argument form passes a null compound target, which only the three-argument
        /// predicate would see.
        /// </summary>
        public bool FilterOut(object target, PropertyDefinitionBase prop)
        {
            return FilterOut(target, null, prop);

        }

        public bool FilterOut(object target, object compoundTarget, PropertyDefinitionBase prop)
        {
            // The compound-aware predicate takes precedence when present; otherwise the plain one
            // is used and the compound target is dropped.
            if (m_FilterOutInCompound != null)
                return m_FilterOutInCompound(target, compoundTarget, prop);
            return m_FilterOut(target, prop);
        }
    }

    public abstract class SimplePropertyGridPart : IDefinitionChunk
    {
        protected SimplePropertyGridPart()
        {
        }

        /// <summary>
        /// Skip and hide filters differ only in Kind; how each kind is acted on is decided by the
        /// code that reads Kind.
        /// </summary>
        public static SimplePropertyGridPart CreateSkip(Func<object, PropertyDefinitionBase, bool> filteroutpred)
        {

            return new SimplePropertyGridFilter( SimplePropertyGridFilterKind.SkipProcessing,filteroutpred);
        }

        public static SimplePropertyGridPart CreateHide(Func<object, PropertyDefinitionBase, bool> filteroutpred)
        {
            return new SimplePropertyGridFilter(SimplePropertyGridFilterKind.HideFromView, filteroutpred);
        }

        /// <summary>
        /// Creates a filter of kind HideFromView whose predicate gets the target, the compound
        /// target it was reached through and the property.
        /// </summary>
        public static SimplePropertyGridPart CreateHide(Func<object, object, PropertyDefinitionBase, bool> filteroutpred)
        {
            return new SimplePropertyGridFilter(SimplePropertyGridFilterKind.HideFromView, filteroutpred);
        }


    }

    public abstract partial class SimplePropertyGridRules
    {
        PropertyDefinitionBase m_Property;
        public PropertyDefinitionBase Property
        {
            get { return this.m_Property; }
            set
            {
                // Property is write-once: assigning the same instance again does nothing, but
                // assigning any other value, null included, after one is set throws
                // InvalidOperationException.
                if (ReferenceEquals(value, this.m_Property))return;
                if (this.m_Property != null) throw new InvalidOperationException();
                this.m_Property= value;
            }
        }
        public int Priority = 1;

        public System.Nullable<OptionGeneratorResultsOperation> OptionGeneratorResultsOperation;

        public abstract void ApplyToView(SimplePropertyView model);

        public abstract SimplePropertyGridRules ApplyOverrides(object target);

        public abstract bool HasView { get; }
        /// <summary>The type of the property value these rules show (T of <see cref="SimplePropertyGridRules{T}"/>).</summary>
        public abstract Type ValueType { get; }
        public abstract SimplePropertyView GetView { get; }

        public abstract SimplePropertyGridRules CreateEmpty();
        public abstract SimplePropertyGridRules Combine(SimplePropertyGridRules other);
    }

    public class SimplePropertyGridTypedRule : SimplePropertyGridPart
    {
        SimplePropertyGridTypedRule()
        {
        }

        public static SimplePropertyGridPart
            Create<Targ, Tout>(
            Func< Infrastructure.Document.PropertyDefinitionBase<Targ>,  object, object, Tout> factory)
        {
            return null;
        }

        public static SimplePropertyGridPart
            Create<Targ, Ttarget, Tpt, Tout>(Func< Infrastructure.Document.PropertyDefinitionBase<Targ>,  Ttarget, Tpt, Tout> factory)
        {
            return null;
        }

        internal SimplePropertyGridRules TryGet(Infrastructure.Document.PropertyDefinitionBase prop, object target, object tpt)
        {
            Func<Infrastructure.Document.PropertyDefinitionBase, object, object, SimplePropertyGridRules> factory = null;
            return factory(prop, target, tpt);
        }

    }
}
