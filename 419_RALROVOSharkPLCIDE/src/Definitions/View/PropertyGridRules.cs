/*
 * Builds the property-grid rules for the IDE. Each rule part sits in a private static field marked
 * with ItemDefinition and Definition, and most generators also have a second public static
 * instance. A generator's GenerateRulesFor looks at one property and returns rules for it, or
 * EmptyRules when it does not apply. The rules can cover writeability, visibility, validation,
 * getter, setter, sensitivity and the view. CommonWrappingRules runs at priority -100. Its Wrap
 * rebuilds another rules object so that each delegate traces exceptions instead of throwing, and
 * it layers decorators over the view. The remote-debug rules share static state: one lazily
 * created editing-mode subscription and a locked set of callback registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    /// <summary>
    /// Holds no instance state; every rule part and generator hangs off its static fields and
    /// nested classes.
    /// </summary>
    public static class PropertyGridRules
    {
        /// <summary>
        /// Wrap reads only the passed-in rules and this instance's Priority, so the class's own T
        /// plays no part in the result.
        /// </summary>
        public class CommonWrappingRules<T> : SimplePropertyGridRules<T>
        {
            /// <summary>
            /// Because the field is a static member of a generic class, each closed
            /// CommonWrappingRules&lt;T&gt; type gets its own copy, translated once when that type
            /// initialises.
            /// </summary>
            private static readonly String Category = GT._("PG non-fatal exception");
            public override SimplePropertyGridRules<Y> Wrap<Y>(SimplePropertyGridRules<Y> other)
            {
                // The lambdas below capture result itself and read its delegate properties each
                // time they run, not when Wrap is called. A delegate replaced on other after
                // wrapping is therefore the one invoked.
                var result = other;

                // A missing delegate stays null rather than becoming a wrapper, so the wrapped
                // rules still show that this rule is absent.
                var generatorWrapper = result.OptionGenerator == null
                    ? null
                    : new Func<object, IEnumerable<Y>>(t =>
                    {
                        try
                        {
                            return result.OptionGenerator(t);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when generating the options list for the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // After tracing, a failed generator yields a null options list rather than
                        // propagating the exception into the grid.
                        return null;
                    });

                var writeabilityPredicateWrapper = result.WriteabilityPredicate == null
                    ? null
                    : new Func<object, bool>(t =>
                    {
                        try
                        {
                            return result.WriteabilityPredicate(t);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when determining the writeability of the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // A failing writeability check treats the property as read-only.
                        return false;
                    });

                var sensitivityWrapper = result.Sensitivity == null
                    ? null
                    : new Func<object, Action, IDisposable>((t, action) =>
                    {
                        try
                        {
                            return result.Sensitivity(t, action);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when registering for notifications for the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // If registering fails, the caller gets a null handle, so there is no
                        // subscription to dispose.
                        return null;
                    });

                var visibilityPredicateWrapper = result.VisibilityPredicate == null
                    ? null
                    : new Func<object, bool>(t =>
                    {
                        try
                        {
                            return result.VisibilityPredicate(t);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when determining the visibility for the property for the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // A failing visibility check hides the property.
                        return false;
                    });

                var validationWrapper = result.Validation == null
                    ? null
                    : new Func<object, Y, Exception>((t, value) =>
                    {
                        try
                        {
                            return result.Validation(t, value);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when validating the provided value for the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // The exception thrown by the validator is only traced; the value returned
                        // in its place is null, not that exception.
                        return null;
                    });

                var setterWrapper = result.Setter == null
                    ? null
                    : new Action<object, Y>((t, value) =>
                    {
                        try
                        {
                            result.Setter(t, value);
                        }
                        catch (Exception ex)
                        {
                            // A failing setter is traced and swallowed, so the caller gets no sign
                            // that the value was not applied.
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when setting the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }
                    });

                var getterWrapper = result.Getter == null
                    ? null
                    : new Func<object, Y>(t =>
                    {
                        try
                        {
                            return result.Getter(t);
                        }
                        catch (Exception ex)
                        {
                            CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine,
                                PropertyGridRules.CommonWrappingRules<T>.Category,
                                "An exception occured when getting the property {0}\n{1}",
                                result.Property.Name, ex.ToString());
                        }

                        // default(Y) is null for reference types and zero or the all-default
                        // struct for value types.
                        return default(Y);
                    });

                // A reset wrapper is added only for aggregable property definitions, and only when
                // none is already in the chain of view wrappers.
                var shouldUseResetViewWrapper = other.Property is IAggregablePropertyDefinition;
                if (shouldUseResetViewWrapper)
                {
                    // Walks the chain through WrappedView until it runs out of
                    // SimplePropertyViewWrapper<Y> layers or finds a reset wrapper. Example: for
                    // Validated(Reset(SimpleView)) the second step finds Reset, so no second reset
                    // layer is added. A view that is not a wrapper leaves prun null, and the flag
                    // stays true.
                    var prun = other.View as SimplePropertyViewWrapper<Y>;
                    while (prun != null && shouldUseResetViewWrapper)
                    {
                        if (prun is ResetPropertyViewWrapper<Y>) { shouldUseResetViewWrapper = false; }
                        prun = prun.WrappedView as SimplePropertyViewWrapper<Y>;
                    }
                }

                // OptionGeneratorResultsOperation and SensitivityRefreshAction are copied
                // unwrapped. Priority comes from this wrapping rule, not from other. Outermost to
                // innermost, the view becomes aggregable, then difference highlighting, then
                // validation, then the optional reset, around the original view.
                return new SimplePropertyGridRules<Y>()
                {
                    OptionGeneratorResultsOperation = result.OptionGeneratorResultsOperation,
                    OptionGenerator = generatorWrapper,
                    Sensitivity = sensitivityWrapper,
                    SensitivityRefreshAction = result.SensitivityRefreshAction,
                    WriteabilityPredicate = writeabilityPredicateWrapper,
                    VisibilityPredicate = visibilityPredicateWrapper,
                    Setter = setterWrapper,
                    Getter = getterWrapper,
                    Validation = validationWrapper,
                    Priority = this.Priority,
                    Property = other.Property,
                    View = new AggregablePropertyView<Y>(
                        new DifferentValueHighlightPropertyViewWrapper<Y>(
                            new ValidatedPropertyViewWrapper<Y>(
                                shouldUseResetViewWrapper ? new ResetPropertyViewWrapper<Y>(other.View) : other.View
                            )
                        )
                    ),
                };
            }
        }

        /// <summary>
        /// Registers a generator instance through the composition attributes;
        /// CommonWrappingRulesGen below is a separate instance.
        /// </summary>
        [ItemDefinition]
        [Definition]
        static SimplePropertyGridPart m_CommonWrappingRules = new CommonWrappingRulesGenerator();

        public class CommonWrappingRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Returns a fresh wrapping rule for every property, whatever the property or target.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                return new CommonWrappingRules<T>() { Priority = (-100) };
            }
        }

        public static readonly SimplePropertyGridRulesGenerator CommonWrappingRulesGen = new CommonWrappingRulesGenerator();

        /// <summary>
        /// Built with no arguments, so Properties is empty and only the ReadOnlyInPropertyGrid
        /// metadata makes a property read-only for this registered instance.
        /// </summary>
        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_NeverWritablePolicyDefinition = new NeverWritableRulesGenerator();

        public class NeverWritableRulesGenerator : SimplePropertyGridRulesGenerator
        {
            public readonly IEnumerable<PropertyDefinitionBase> Properties;

            /// <summary>
            /// Array.AsReadOnly wraps the given array without copying it, so later writes to the
            /// caller's array show through Properties.
            /// </summary>
            public NeverWritableRulesGenerator(params PropertyDefinitionBase[] notwritableProps)
            {
                Properties = Array.AsReadOnly(notwritableProps);
            }

            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                // Two sources mark a property read-only: the explicit list passed to the
                // constructor, and the ReadOnlyInPropertyGrid metadata flag.
                if ((Properties.Contains(prop)) || (MetadataProperties.ReadOnlyInPropertyGrid.Get(prop)))
                {
                    // Only WriteabilityPredicate is set; every other member keeps its default, so
                    // the other rules still supply the rest.
                    return new SimplePropertyGridRules<T>()
                    {
                        WriteabilityPredicate = (x) => { return false; }
                    };
                }
                return EmptyRules<T>();
            }
        }

        public static readonly SimplePropertyGridRulesGenerator NeverWritableRulesGen = new NeverWritableRulesGenerator();

        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_DefaultValueTypeRules = new DefaultValueTypeRulesGenerator();

        public class DefaultValueTypeRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// TimeSpan properties are shown through TimeSpanValue, so the returned rules are typed
            /// on TimeSpanValue rather than on T.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                if (typeof(T) == typeof(TimeSpan))
                {
                    // The setter goes through the non-generic PropertyDefinitionBase.Set with the
                    // unwrapped TimeSpan. The getter casts T to TimeSpan by boxing through Object,
                    // because a direct generic cast does not compile.
                    var rulesForTimeSpan = new SimplePropertyGridRules<TimeSpanValue>()
                    {
                        Setter = (x, value) => ((PropertyDefinitionBase)prop).Set(x, value.TimeSpan),
                        Getter = (x) => new TimeSpanValue((TimeSpan)(Object)prop.Get(x)),
                        View = new EditablePropertyViewWrapper<TimeSpanValue>(
                            new SimplePropertyView<TimeSpanValue>(target, prop)),
                    };
                    // -1 is numerically above the -100 given to CommonWrappingRules.
                    rulesForTimeSpan.Priority = -1;
                    return rulesForTimeSpan;
                }
                // Properties of any other type get no rules from this generator.
                return EmptyRules<T>();
            }
        }

        public static readonly SimplePropertyGridRulesGenerator DefaultValueTypeRulesGen = new DefaultValueTypeRulesGenerator();

        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_RemoteDebugWritableRules = new RemoteDebugWritableRulesGenerator();

        public class RemoteDebugWritableRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Handle returned from Sensitivity; disposing it ends one callback's subscription.
            /// </summary>
            private class EditingModeSubscriptionRegistration : IDisposable
            {
                public Action Callback;
                void IDisposable.Dispose()
                {
                    // Clearing Callback before taking the lock means a notification that walks the
                    // set in between sees null and drops the entry instead of calling it.
                    Callback = null;
                    lock (m_Locker)
                    {
                        m_Registrations.Remove(this);
                    }
                }
            }

            /// <summary>
            /// Created on first access to Value, which happens in SubscribeToEditingModeChange, so
            /// the event subscription exists only after a first registration.
            /// ThreadOption.PublisherThread runs OnEditingModeChanged on the thread that publishes
            /// the event.
            /// </summary>
            private static readonly Lazy<IDisposable> m_EditingModeChangedEventSubscription =
                new Lazy<IDisposable>(() =>
                    ApplicationEvents.EditingModeChangedEvent.Subscribe(OnEditingModeChanged, ThreadOption.PublisherThread,
                        (tuple) => 
                        { 
                            // The filter only passes events whose two tuple items are different
                            // objects; a tuple holding the same ModeIdentity twice is dropped.
                            return (!object.ReferenceEquals(tuple.Item1,tuple.Item2)); 
                        })
                );

            /// <summary>
            /// Every live registration across all generator instances, guarded by m_Locker.
            /// </summary>
            private static readonly HashSet<EditingModeSubscriptionRegistration> m_Registrations =
                new HashSet<EditingModeSubscriptionRegistration>();

            private static readonly object m_Locker = new object();

            /// <summary>
            /// Copies the callbacks under the lock and invokes them after releasing it. This way
            /// callbacks run without holding m_Locker, and a callback that disposes or adds a
            /// registration does not change the array being invoked.
            /// </summary>
            private static void OnEditingModeChanged(Tuple<ModeIdentity, ModeIdentity> obj)
            {
                var actions = new Action[] { };
                var counter = 0;
                lock(m_Locker)
                {
                    // The array is sized to the full set, but entries with cleared callbacks are
                    // removed and skipped, so counter can end below its length. Example: three
                    // registrations with one disposed gives counter 2, and only actions[0] and
                    // actions[1] are called.
                    actions = new Action[m_Registrations.Count];
                    // ToList iterates a copy, so removing stale entries inside the loop does not
                    // invalidate the HashSet's enumerator.
                    foreach (var reg in m_Registrations.ToList())
                    {
                        if(reg.Callback == null)
                        {
                            m_Registrations.Remove(reg);
                            continue;
                        }

                        actions[counter++] = reg.Callback;
                    }
                }

                for(var i = 0; i < counter; i++)
                {
                    actions[i]();
                }
            }

            private IDisposable SubscribeToEditingModeChange(Object target, Action callback)
            {
                // Reading Value here forces the lazy event subscription to be created before the
                // first registration is stored.
                if(m_EditingModeChangedEventSubscription.Value == null)
                {
                    throw new ApplicationException("Lazy initialization");
                }

                var reg = new EditingModeSubscriptionRegistration() { Callback = callback };
                lock(m_Locker)
                {
                    m_Registrations.Add(reg);
                }

                return reg;
            }

            /// <summary>
            /// Rules are produced only for properties not flagged IsWritableDuringRemoteDebug;
            /// flagged properties get EmptyRules.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                if (!MetadataProperties.IsWritableDuringRemoteDebug.Get(prop))
                {
                    // The property is writable only while the default editing mode is current.
                    // Sensitivity hands the grid's action to the shared registration set, which
                    // calls it on each editing-mode change that passes the filter.
                    return new SimplePropertyGridRules<T>
                    {
                        WriteabilityPredicate = (x) =>
                        {
                            return EditingModes.Default.IsCurrent();
                        },

                        Sensitivity = this.SubscribeToEditingModeChange
                    };
                }
                return EmptyRules<T>();
            }
        }

        public static readonly SimplePropertyGridRulesGenerator RemoteDebugWritableRulesGen = new RemoteDebugWritableRulesGenerator();

        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_MeFValidationRules = new MeFValidationRulesGenerator();

        public class MeFValidationRulesGenerator : SimplePropertyGridRulesGenerator
        {
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                // Adds validation only when the default validator group has validators for this
                // property; otherwise no Validation delegate is attached.
                if (ValidationManager.Current.HasPropertyValidatorsForProperty(prop, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
                {
                    // Matches the TimeSpanValue typing used by DefaultValueTypeRulesGenerator. An
                    // empty TimeSpan becomes TimeSpan.Zero through GetValueOrDefault before it is
                    // cast back to T and validated.
                    if (typeof(T) == typeof(TimeSpan))
                    {
                        return new SimplePropertyGridRules<TimeSpanValue>
                        {
                            Validation = (x, value) => Validate(prop, x, (T)(Object)value.TimeSpan.GetValueOrDefault())
                        };
                    }
                    return new SimplePropertyGridRules<T>
                    {
                        Validation = (x, value) => Validate(prop, x, value)
                    };
                }
                return EmptyRules<T>();
            }

            /// <summary>
            /// Runs only validators whose value type accepts T. The first result at Error level
            /// or above ends the loop and is returned. Otherwise the most severe lower result is
            /// returned, and ValidationResult.OK when there are no validators.
            /// </summary>
            private Exception Validate<T>(PropertyDefinitionBase<T> prop, Object target, T value)
            {
                var validator= ValidationManager.Current
                    .GetPropertyValidatorsForTarget(prop, target, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup");

                var worstResult = ValidationResult.OK;

                foreach (var item in validator)
                {
                    // A validator whose ValueType is a base of T also runs. For example, one
                    // declared for Object applies to every property, while one for String is
                    // skipped for an Int32 property.
                    if(item.ValueType.IsAssignableFrom(typeof(T)))
                    {
                        var result = item.Validate(target, value);
                        if (result.Level >= ValidationResult.Levels.Error) { return result.ToException(); }
                        // Strictly greater keeps the first of several results at the same level.
                        // Example: Warning then Info returns the Warning, while Warning then Error
                        // returns the Error at once.
                        if (result.Level > worstResult.Level) { worstResult = result; }
                    }
                }
                return worstResult.ToException();
            }
        }

        /// <summary>
        /// Hides any property flagged HideInPropertyGrid, and always hides
        /// ItemProperties.SelfProperty.
        /// </summary>
        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_HidingPolicyDefinition =
                            SimplePropertyGridPart.CreateHide((target, property) =>
                            {
                                if (MetadataProperties.HideInPropertyGrid.Get(property))
                                {
                                    return true;
                                }

                                if (property == ItemProperties.SelfProperty)
                                {
                                    return true;
                                }

                                return false;
                            });

        /// <summary>
        /// Skips any property flagged SkipInPropertyGrid; the target is not consulted.
        /// </summary>
        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_SkipPolicyDefinition =
                        SimplePropertyGridPart.CreateSkip((target, property) =>
                        {
                            if (MetadataProperties.SkipInPropertyGrid.Get(property))
                            {
                                return true;
                            }

                            return false;
                        });

        [ItemDefinition]
        [Definition]
        private static SimplePropertyGridPart m_NameEditPolicyDefinition =
                        new ItemNameRulesGenerator();

        public class ItemNameRulesGenerator : SimplePropertyGridRulesGenerator
        {
            /// <summary>
            /// Both branches return rules typed on string rather than on T, for NameProperty only.
            /// </summary>
            protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, Object targetSource, Object target)
            {
                // For an Item source, the setter does not write the name directly; it attaches a
                // RenameItem invocation to the current command context. Writeability follows
                // whether the item can invoke RenameItem.
                if (targetSource is Item && prop.Equals(ItemProperties.NameProperty))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        Setter = (x, value) => CommandContext.Current.AttachInContextPost(cc => ((Item)x).Invoke(BaseCommands.RenameItem, value)),
                        WriteabilityPredicate = (x) => ((Item)x).CanInvoke(BaseCommands.RenameItem, String.Empty),
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                // A name on a target whose source is not an Item gets only an editable view, with
                // no setter or writeability rule from this generator.
                if (prop.Equals(
                ItemProperties.NameProperty))
                {
                    return new SimplePropertyGridRules<string>()
                    {
                        View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop))
                    };
                }
                // Any other property gets no rules from this generator.
                return EmptyRules<T>();
            }
        }
    }
}
