using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public static class PropertyDefinitions
    {
        #region Functions

        /// <summary>
        /// Precalculated factory to create GetPropertyDefinition`1 with specific getter
        /// </summary>
        /// <typeparam name="Ttarget">type of target</typeparam>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">definition to override</param>
        /// <param name="getter">Getter</param>
        public static GetPropertyDefinition<T>
            OverrideGet<Ttarget, T>(this PropertyDefinitionBase<T> def,
                                    Func<Ttarget, T> getter)
        {
            // The target is cast to Ttarget on every call. A target of another type throws
            // InvalidCastException inside the getter.
            return new GetPropertyDefinition<T>(def, x => getter.Invoke((Ttarget)x));
        }

        /// <summary>
        /// Precalculated factory to create GetPropertyDefinition`1 with specific getter
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">definition to override</param>
        /// <param name="getter">Getter</param>
        public static GetPropertyDefinition<T>
            OverrideGet<T>(this PropertyDefinitionBase<T> def,
                           Func<object, T> getter)
        {
            return new GetPropertyDefinition<T>(def, getter);
        }

        /// <summary>
        /// Precalculated factory to create SimplePropertyDefinition`1 with specific initializer
        /// that can use the target within the initializing function.
        /// </summary>
        /// <typeparam name="Ttarget">type of target</typeparam>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static SimplePropertyDefinition<T>
            OverrideSimple<Ttarget, T>(
            this PropertyDefinitionBase<T> def,
            T defaultValue = default(T),
            Func<Ttarget, T> initializer = null)
        {
            // A null initializer stays null rather than being wrapped. The new definition then
            // keeps its default with no lazy initialization, and the Simple set path can drop
            // entries equal to the default.
            return new SimplePropertyDefinition<T>(def, defaultValue, initializer != null ? x => initializer.Invoke((Ttarget)x) : (Func<object, T>)null);
        }

        /// <summary>
        /// Precalculated factory to create SimplePropertyDefinition`1 with specific initializer
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static SimplePropertyDefinition<T>
            OverrideSimple<T>(
            this PropertyDefinitionBase<T> def,
            T defaultValue = default(T),
            Func<object, T> initializer = null)
        {
            return new SimplePropertyDefinition<T>(
                def, defaultValue, initializer);
        }

        /// <summary>
        /// Precalculated factory to create AggregablePropertyDefinition`1 with specific initializer
        /// that can use the target within the initializing function.
        /// </summary>
        /// <typeparam name="Ttarget">type of target</typeparam>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static AggregablePropertyDefinition<T>
            OverrideAggregable<Ttarget, T>(
            this PropertyDefinitionBase<T> def,
            T defaultValue = default(T),
            Func<Ttarget, T> initializer = null)
        {
            // The aggregator (aggr, val) => val keeps one value rather than combining layers.
            return new AggregablePropertyDefinition<T>(
                def, defaultValue, initializer != null ? init => initializer((Ttarget)init) : (Func<object, T>)null,
                (aggr, val) => val);
        }

        /// <summary>
        /// Precalculated factory to create AggregablePropertyDefinition`1 with specific initializer
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static AggregablePropertyDefinition<T>
            OverrideAggregable<T>(
            this PropertyDefinitionBase<T> def,
            T defaultValue = default(T),
            Func<object, T> initializer = null)
        {
            // The aggregator (aggr, val) => val keeps one value rather than combining layers.
            return new AggregablePropertyDefinition<T>(
                def, defaultValue, initializer != null ? init => initializer((object)init) : (Func<object, T>)null,
                (aggr, val) => val);
        }
        
        /// <summary>
        /// Precalculated factory to create SimplePropertyDefinitions basing on existing ones.
        /// It can be used to change initializer,defaultValue and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static SimplePropertyDefinition<T>
            Override<T>(
            this SimplePropertyDefinition<T> def,
            T defaultValue = default(T),
            Func<object, T> initializer = null)
        {
            return new SimplePropertyDefinition<T>(
                def,
                defaultValue,
                initializer);
        }

        /// <summary>
        /// Precalculated factory to create SimplePropertyDefinitions basing on existing ones with specific initializer
        /// and ability to use target in the initializer function.
        /// It can be used to change initializer,defaultValue and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static SimplePropertyDefinition<T>
            Override<Ttarget, T>(
            this SimplePropertyDefinition<T> def,
            T defaultValue = default(T),
            Func<Ttarget, T> initializer = null)
        {
            return new SimplePropertyDefinition<T>(
                def,
                defaultValue,
                initializer != null ? init => initializer((Ttarget)init) : (Func<object, T>)null);
        }

        /// <summary>
        /// Precalculated factory to create GetPropertyDefinitions basing on existing ones.
        /// It can be used to change getter and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="getter">getter of new instance</param>
        public static GetPropertyDefinition<T>
            Override<T>(
            this GetPropertyDefinition<T> def,
            Func<object, T> getter = null)
        {
            // A null getter keeps the getter of the definition being overridden.
            // GetPropertyDefinition would throw on null otherwise.
            return new GetPropertyDefinition<T>(
                def,
                getter == null ? def.Getter : getter);
        }

        /// <summary>
        /// Precalculated factory to create GetPropertyDefinitions basing on existing ones with specific getter
        /// and target type.
        /// It can be used to change getter and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="getter">getter of new instance</param>
        public static GetPropertyDefinition<T>
            Override<Ttarget, T>(
            this GetPropertyDefinition<T> def,
            Func<Ttarget, T> getter = null)
        {
            // A null getter keeps the getter of the definition being overridden. The cast to
            // Ttarget happens on each call.
            return new GetPropertyDefinition<T>(
                def,
                getter == null ? def.Getter : init => getter((Ttarget)init));
        }

        /// <summary>
        /// Precalculated factory to create AggregablePropertyDefinition`1 basing on existing ones.
        /// It can be used to change initializer,defaultValue and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static AggregablePropertyDefinition<T>
            Override<T>(
            this AggregablePropertyDefinition<T> def,
            T defaultValue = default(T),
            Func<object, T> initializer = null)
        {
            // Any aggregator on def is not carried over. The new definition always keeps one
            // value.
            return new AggregablePropertyDefinition<T>(
                def,
                defaultValue,
                initializer,
                aggr: (aggr, val) => val);
        }

        /// <summary>
        /// Precalculated factory to create AggregablePropertyDefinition`1 basing on existing ones.
        /// It can be used to change initializer,defaultValue and other parameters such as
        /// metadata, flags, etc.
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="def">baseprop of new instance</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static AggregablePropertyDefinition<IEnumerable<T>>
            Override<T>(
            this AggregablePropertyDefinition<IEnumerable<T>> def,
            IEnumerable<T> defaultValue = null,
            Func<object, IEnumerable<T>> initializer = null)
        {
            // Unlike DefineAggregableSeq, this overload does not concatenate and does not replace
            // a null default with an empty sequence.
            return new AggregablePropertyDefinition<IEnumerable<T>>(
                def,
                defaultValue,
                initializer,
                aggr: (aggr, val) => val);
        }

        /// <summary>
        /// Factory to create SimplePropertyDefinition`1
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="name">name of a new property</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static SimplePropertyDefinition<T>
            DefineSimple<T>(
            string name,
            T defaultValue = default(T),
            Func<object, T> initializer = null,
            PropertyFlags flags = PropertyFlags.Normal)
        {
            return new SimplePropertyDefinition<T>(
                name, defaultValue, initializer, flags: flags);
        }

        /// <summary>
        /// Factory to create GetPropertyDefinition`1
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="name">name of a new property</param>
        /// <param name="getter">getter of new instance</param>
        public static GetPropertyDefinition<T>
            DefineGet<T>(
            string name,
            Func<object, T> getter,
            PropertyFlags flags = PropertyFlags.Normal)
        {
            return new GetPropertyDefinition<T>(
                name, getter, flags);
        }

        /// <summary>
        /// Factory to create AggregablePropertyDefinition`1
        /// </summary>
        /// <typeparam name="T">type of property</typeparam>
        /// <param name="name">name of a new property</param>
        /// <param name="defaultValue">default value of new instance</param>
        /// <param name="initializer">initializer of new instance</param>
        public static AggregablePropertyDefinition<T>
            DefineAggregable<T>(
            string name,
            T defaultValue = default(T),
            Func<object, T> initializer = null,
            PropertyFlags flags = PropertyFlags.Normal)
        {
            // The aggregator (aggr, val) => val keeps one value rather than combining layers.
            return new AggregablePropertyDefinition<T>(
                name, defaultValue, initializer, aggr: (aggr, val) => val, flags: flags);
        }

        /// <summary>
        /// The same with the flags in third place, no initializer (the form 424's link and protocol
        /// parameters call).
        /// </summary>
        public static AggregablePropertyDefinition<T>
            DefineAggregable<T>(
            string name,
            T defaultValue,
            PropertyFlags flags)
        {
            return DefineAggregable(name, defaultValue, null, flags);
        }

        /// <summary>
        /// A null default becomes an empty sequence, so the aggregator never concatenates onto
        /// null. Each layer's sequence is placed before the value aggregated so far: combining [1]
        /// with [2,3] gives [2,3,1].
        /// </summary>
        public static AggregablePropertyDefinition<IEnumerable<T>>
            DefineAggregableSeq<T>(
            string name,
            IEnumerable<T> defaultValue = null,
            Func<object, IEnumerable<T>> initializer = null,
            PropertyFlags flags = PropertyFlags.Normal)
        {
            return new AggregablePropertyDefinition<IEnumerable<T>>(
                name,
                defaultValue ?? Enumerable.Empty<T>(),
                initializer,
                aggr: (aggr, val) => val.Concat(aggr),
                flags: flags);
        }

        #endregion
    }
}
