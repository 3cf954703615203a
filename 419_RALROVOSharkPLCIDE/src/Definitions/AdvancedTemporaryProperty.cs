/*
 * Exposes a property on a target object whose value really lives on another object. On each access
 * the manager picks a handler by the key and the target's type, the handler maps the target to a
 * get or set object, and the wrapped source property is read or written there. Create builds the
 * instance and wires the base getter and setter to GetImplementation and SetImplementation. When
 * change delegation is on, each read also installs hooks, so that a change of the source property
 * on the mapped object, or the late resolution of a deferred mapping, calls Refresh on the
 * original target. The three hook tables share m_Locker and hold their objects through weak keys.
 * They are pruned at most every 30 seconds, and Cleanup empties them and disposes their
 * subscriptions.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions {

    public class AdvancedTemporaryProperty<TValue> : TemporaryPropertyDefinition<TValue, object>, IAdvancedTemporaryProperty
    {
        #region Static Init

        /// <summary>
        /// Prepended to the source property's name to form this property's name, so a source named
        /// Color yields Temporary.Color.
        /// </summary>
        public const string TEMPORARY_PROPERTY_PREFIX = "Temporary.";


        #endregion

        #region Init

        #region Members
        /// <summary>
        /// Selects which handler the manager returns for a target; Create rejects a null or empty
        /// key.
        /// </summary>
        private string m_Key;

        /// <summary>
        /// When true, every read through GetImplementation, TryGetNonDefaultValueImpl or
        /// HasDefaultValueInternal installs change hooks; GetWithoutDefaultValueGenerator never
        /// does.
        /// </summary>
        private bool m_DelegatePropertyChanges;
        /// <summary>
        /// When true, a null source value counts as unset: reads fall back to a default, and the
        /// constructor refuses value types.
        /// </summary>
        private bool m_NullAsTakeSourcePropertyDefault;

        /// <summary>
        /// The wrapped property; all reads and writes go to it on whichever object the handler
        /// supplies.
        /// </summary>
        private PropertyDefinitionBase<TValue> m_ValueProperty;


        //We are receiving the ATP changes notification on the ApplicationPropertyChanged event in order to detect when
        //a new ResourceTreeNode is installed on top of a previous RTN that still have the same deffering ReferenceTreeNode resource.  
        private Lazy<Dictionary<WeakReferenceKey<object>, Tuple<WeakReferenceKey<object>, IDisposable>>> m_RaisePropertyChangeDictionary;
        /// <summary>
        /// Maps a key for a get target that lacks INotifyPropertyChanged to the weak key of the
        /// original target; the application-wide event handler reads it to find what to refresh.
        /// </summary>
        private Lazy<Dictionary<Object, WeakReferenceKey<object>>> m_ApplicationPropertyChangeDictionary;
        /// <summary>
        /// Maps the weak key of an original target whose mapping is still deferred to its pending
        /// resolution subscription, at most one per target.
        /// </summary>
        private Lazy<Dictionary<WeakReferenceKey<object>, IDisposable>> m_IsResolvedPropertyChangeDictionary;

        /// <summary>
        /// Optional override from Create; when set, it receives the original target, not the mapped
        /// one, and supplies the value whenever the source has none.
        /// </summary>
        private Func<Object, TValue> m_DefaultValueGetter;

        /// <summary>
        /// One application-wide subscription, created on first need for a get target without
        /// INotifyPropertyChanged; Cleanup disposes it and replaces the Lazy.
        /// </summary>
        private Lazy<IDisposable> m_ApplicationPropertyChangeSubscription;
        /// <summary>
        /// Next UTC tick count at which CleanupIfNeeded may prune; it starts at zero, so the first
        /// call prunes.
        /// </summary>
        private long m_NextCleanupTime;
        #endregion


        #region Properties

        public PropertyDefinitionBase<TValue> ValueProperty
        {
            get
            {
                return m_ValueProperty;
            }
        }

        public String Key
        {
            get
            {
                return m_Key;
            }
        }

        #endregion

        /// <summary>
        /// Guards all three hook tables; the shared cleanup registry uses its own static lock
        /// instead.
        /// </summary>
        private object m_Locker = new object();

        #region Constructors

        /// <summary>
        /// Internal so that instances come from Create, which supplies getter and setter closures
        /// bound to the new instance.
        /// </summary>
        internal AdvancedTemporaryProperty(string name, Func<Object, TValue> getter, Action<Object, TValue> setter,
                                           PropertyDefinitionBase<TValue> sourceProperty, string key, Func<Object, TValue> defaultValueGetter,
                                           bool delegatePropertyChanges, bool nullAsTakeSourcePropertyDefault)
            : base(name, getter, setter, null)
        {
            m_ValueProperty = sourceProperty;
            m_DefaultValueGetter = defaultValueGetter;
            m_Key = key;
            m_DelegatePropertyChanges = delegatePropertyChanges;
            m_RaisePropertyChangeDictionary = new Lazy<Dictionary<WeakReferenceKey<object>, Tuple<WeakReferenceKey<object>, IDisposable>>>(() => new Dictionary<WeakReferenceKey<object>, Tuple<WeakReferenceKey<object>, IDisposable>>());
            m_ApplicationPropertyChangeDictionary = new Lazy<Dictionary<Object, WeakReferenceKey<object>>>(() => new Dictionary<Object, WeakReferenceKey<object>>());
            m_ApplicationPropertyChangeSubscription = new Lazy<IDisposable>(CreateApplicationPropertyChangeSubscription);
            m_IsResolvedPropertyChangeDictionary = new Lazy<Dictionary<WeakReferenceKey<object>, IDisposable>>(() => new Dictionary<WeakReferenceKey<object>, IDisposable>());
            m_NullAsTakeSourcePropertyDefault = nullAsTakeSourcePropertyDefault;

            // A value type can never hold null, so the null-as-default rule could never apply;
            // Nullable types are value types as well and are rejected here too.
            if((m_NullAsTakeSourcePropertyDefault)&&(typeof(TValue).IsValueType == true))
            {
                throw new System.InvalidCastException("NullAsTakeSourcePropertyDefault cannot be applied to a value type");
            }

            // Adds the instance, wrapped by AsWeakRef, to the shared list held by
            // ATPCleanupHelper, under that helper's static lock.
            lock (ATPCleanupHelper.m_CleanupLocker)
            {
                ATPCleanupHelper.AdvancedTemporaryProperties.Value.Add(DefferedExtensions.AsWeakRef(this));
            }

        }
        #endregion

        #endregion

        /// <summary>
        /// Listener to property change of the app property, used for targets
        /// that do not implement INotifyPropertyChanged.
        /// </summary>
        IDisposable CreateApplicationPropertyChangeSubscription()
        {
            // The filter only passes events for m_ValueProperty, and only once
            // m_ApplicationPropertyChangeDictionary has been created; events for other properties never
            // reach the lookup.
            return Core.Extensions.EventExtensions.Subscribe(RALROVO.ApplicationModel.Definitions.Events.ApplicationEvents.PropertyChangedEvent,
                                                             args =>
                                                             {

                                                                 // Events carry the changed object as Item1 and the
                                                                 // property as Item2; the mapped original target is
                                                                 // looked up by Item1 under the lock, and stays null
                                                                 // if unmapped or already collected.
                                                                 object target = null;

                                                                 lock (m_Locker)
                                                                 {
                                                                     WeakReferenceKey<object> targetRef;
                                                                     if (m_ApplicationPropertyChangeDictionary.Value.TryGetValue(args.Item1, out targetRef))
                                                                     {
                                                                         target = targetRef.Target;
                                                                     }

                                                                 }

                                                                 // Refresh runs on the UI thread, per the
                                                                 // subscription's thread option, and only after the
                                                                 // lock has been released.
                                                                 if (target != null)
                                                                 {
                                                                     this.Refresh(target);
                                                                 }
                                                             },
                                                             ThreadOption.UIThread,
                                                             args => args.Item2 == m_ValueProperty && m_ApplicationPropertyChangeDictionary.IsValueCreated);
        }


        /// <summary>
        /// Called when the handler cannot map the target yet; asks the deferred handler to call
        /// back once the mapping resolves.
        /// </summary>
        private void InstallDefferredPropertyTargetHooks(object originalTarget, IDeferredPropertyTargetHandler handler)
        {

            //cannot prevent the garbage collection of objects that are still listened.
            //    If the cast referenced by the deferring proxy is collected, 
            //    knowing that foreverreference cannot be collected,
            //    setting the cast will install a hook onto the non - deferred target.

            var originalTargetKey = DefferedExtensions.AsWeakKey(originalTarget);

            lock (m_Locker)
            {
                IDisposable tmp;
                // Only one pending resolution subscription is kept per original target, so
                // repeated reads before resolution do not subscribe again.
                if ((m_IsResolvedPropertyChangeDictionary.IsValueCreated)
                    && (m_IsResolvedPropertyChangeDictionary.Value.TryGetValue(originalTargetKey, out tmp)))
                {
                    //Already installed
                }
                else
                {
                    //possibly returning null ... until resolved
                    var onResolvedDisposable = handler.CreateResolvedChangedSubscription(originalTarget, CreateOnResolvedSubscriptionCallback(originalTargetKey, handler));

                    // A null subscription is not stored, so the next read asks the handler again.
                    if (onResolvedDisposable != null)
                    {
                        m_IsResolvedPropertyChangeDictionary.Value[originalTargetKey] = onResolvedDisposable;
                    }
                }
            }

            // Pruning runs after this lock is released; CleanupIfNeeded takes the lock itself, and
            // only when the interval has elapsed.
            this.CleanupIfNeeded();
        }

        /// <summary>
        /// Builds the callback for a resolution event. It removes and disposes the pending
        /// subscription and refreshes the original target, then asks the handler again. A mapped
        /// object gets value-change hooks, and a still-missing one gets a new deferred hook, so the
        /// chain repeats until resolution succeeds.
        /// </summary>
        Action CreateOnResolvedSubscriptionCallback(WeakReferenceKey<object> originalTargetKey, IDeferredPropertyTargetHandler handler)
        {
            return () =>
            {
                bool hadValue = false;
                lock (m_Locker)
                {
                    IDisposable tmp;
                    // A missing entry means the subscription was already consumed or pruned, so
                    // the callback stops; the assignment records this for the check below.
                    if (hadValue = m_IsResolvedPropertyChangeDictionary.Value.TryGetValue(originalTargetKey, out tmp))
                    {
                        tmp.Dispose();
                        m_IsResolvedPropertyChangeDictionary.Value.Remove(originalTargetKey);
                    }
                }
                //Was not long lived ...
                if (!hadValue)
                {
                    return;
                }
                // The original target is held only weakly; if it has been collected, nothing is
                // refreshed.
                var target = originalTargetKey.Target as object;
                if (target != null)
                {
                    this.Refresh(target);
                    object getTarget = handler.GetGetTarget(target);
                    if (getTarget != null)
                    {
                        InstallUpdatePropertyChangeHooks(target, getTarget);
                    }
                    else
                    {
                        //Target is not long lived, install new deferred hooks.
                        InstallDefferredPropertyTargetHooks(target, handler);
                    }
                }

            };
        }

        /// <summary>
        /// Keeps one change source per original target. A get target with INotifyPropertyChanged
        /// gets a subscription on the source property's name. Any other get target relies on the
        /// application-wide event and is recorded in the lookup table. A different get target for
        /// the same original target replaces the old entry.
        /// </summary>
        private void InstallUpdatePropertyChangeHooks(object originalTarget, object getTarget)
        {

            //installing a hook that the key and value are both alived
            var originalTargetKey = DefferedExtensions.AsWeakKey(originalTarget);
            var getTargetKey = DefferedExtensions.AsWeakKey(getTarget);

            lock (m_Locker)
            {
                bool alreadyExist = false;
                if (getTarget is INotifyPropertyChanged)
                {
                    Tuple<WeakReferenceKey<object>, IDisposable> previousSubscriptionTuple;
                    // The same get target as before means the hook is current; a different one
                    // means the mapping moved, so the old subscription is disposed before a new
                    // one is added.
                    if (m_RaisePropertyChangeDictionary.Value.TryGetValue(originalTargetKey, out previousSubscriptionTuple))
                    {
                        WeakReferenceKey<object> previousKey = previousSubscriptionTuple.Item1;
                        if (previousKey.Equals(getTargetKey))
                        {
                            alreadyExist = true;
                        }
                        else
                        {
                            if (previousSubscriptionTuple.Item2 != null)
                            {
                                previousSubscriptionTuple.Item2.Dispose();
                            }
                            m_RaisePropertyChangeDictionary.Value.Remove(originalTargetKey);
                        }
                    }
                    if (alreadyExist == false)
                    {
                        // The handler captures only the weak key of the original target; each
                        // change of the named property calls Refresh on that target if it still
                        // exists.
                        var disposable = (getTarget as INotifyPropertyChanged).AddPropertyChangedHandler(
                                obj =>
                                {
                                    var target = originalTargetKey.Target;
                                    if (target != null)
                                    {
                                        this.Refresh(target);
                                    }
                                }, this.ValueProperty.Name);

                        m_RaisePropertyChangeDictionary.Value[originalTargetKey] = new Tuple<WeakReferenceKey<object>, IDisposable>(getTargetKey, disposable);
                    }
                }
                else
                {

                    // Reading Value creates the application-wide subscription the first time; the
                    // exception is reached only if that creation returns null.
                    if ((!m_ApplicationPropertyChangeSubscription.IsValueCreated) && (m_ApplicationPropertyChangeSubscription.Value == null))
                    {
                        throw new System.Exception("Universe just exploded, come back on friday during business hours exception.");
                    }
                    // Entries are keyed by get target, so finding the entry for this original
                    // target scans all values.
                    var previousKeyPair = m_ApplicationPropertyChangeDictionary.Value.FirstOrDefault(pair => pair.Value.Equals(originalTargetKey));


                    // A default pair, with null key and null value, means no entry was found.
                    if (!previousKeyPair.Equals(default(KeyValuePair<object, WeakReferenceKey<object>>)))
                    {
                        if (previousKeyPair.Key.Equals(getTargetKey))
                        {
                            alreadyExist = true;
                        }
                        else
                        {
                            m_ApplicationPropertyChangeDictionary.Value.Remove(previousKeyPair.Key);
                        }
                    }
                    if (alreadyExist == false)
                    {
                        m_ApplicationPropertyChangeDictionary.Value[getTargetKey] = originalTargetKey;
                    }
                }
            }

            this.CleanupIfNeeded();


        }

        /// <summary>
        /// Runs the prune at most once per 30-second window across threads. Only the caller whose
        /// compare-exchange moves the deadline forward does the work; the others see the new
        /// deadline or lose the exchange.
        /// </summary>
        private void CleanupIfNeeded()
        {

            //Cleanup
            long nextCleanup = m_NextCleanupTime;
            bool needsCleanup = false;
            if (nextCleanup < DateTime.UtcNow.Ticks)
            {
                // A tick is 100 nanoseconds, so 30 × 10,000,000 ticks is 30 seconds.
                long newNextCleanup = DateTime.UtcNow.Ticks + (30L * 10000000L); //30 seconds
                if (System.Threading.Interlocked.CompareExchange(ref m_NextCleanupTime, newNextCleanup, nextCleanup) == nextCleanup)
                {
                    needsCleanup = true;
                }
            }
            if (needsCleanup)
            {
                if (m_RaisePropertyChangeDictionary.IsValueCreated)
                {
                    lock (m_Locker)
                    {

                        // ToList copies the entries, so removing from the dictionary inside the
                        // loop is allowed.
                        foreach (var pair in m_RaisePropertyChangeDictionary.Value.ToList())
                        {
                            // An entry is kept only while both the original target and its get
                            // target are alive; otherwise it is removed and its subscription
                            // disposed.
                            if ((pair.Key.IsAlive && pair.Value.Item1.IsAlive)) continue;

                            m_RaisePropertyChangeDictionary.Value.Remove(pair.Key);

                            if (pair.Value.Item2 != null)
                            {
                                pair.Value.Item2.Dispose();
                            }
                        }
                    }
                }
                if (m_ApplicationPropertyChangeDictionary.IsValueCreated)
                {
                    lock (m_Locker)
                    {
                        foreach (var pair in m_ApplicationPropertyChangeDictionary.Value.ToList())
                        {
                            // Keys are stored as object but are weak keys, so the cast is needed
                            // to read their liveness.
                            if (((WeakReferenceKey<object>)pair.Key).IsAlive && pair.Value.IsAlive) continue;

                            m_ApplicationPropertyChangeDictionary.Value.Remove(pair.Key);
                        }
                    }
                }
                if (m_IsResolvedPropertyChangeDictionary.IsValueCreated)
                {
                    lock (m_Locker)
                    {
                        foreach (var pair in m_IsResolvedPropertyChangeDictionary.Value.ToList())
                        {
                            if (pair.Key.IsAlive)
                            {
                                //if the underlying object is already dead, we can consider the event as unsubscribed.
                                continue;
                            }
                            m_IsResolvedPropertyChangeDictionary.Value.Remove(pair.Key);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Reports whether the mapped object holds a non-default source value. With no mapped
        /// object it returns false with this property's DefaultValue. In null-as-default mode a
        /// null result is also reported as false, and value is left null.
        /// </summary>
        protected override bool TryGetNonDefaultValueImpl(PropertyDefinitionBase prop, object target, out object value)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);
            object getTarget = handler.GetGetTarget(target);
            // The same hook setup runs in all three read paths. An unmapped target gets a deferred
            // hook if the handler supports it, and a mapped object different from the target gets
            // change hooks. A target mapped to itself gets no hooks.
            if (m_DelegatePropertyChanges)
            {
                if (getTarget == null)
                {
                    if (handler is IDeferredPropertyTargetHandler)
                    {
                        InstallDefferredPropertyTargetHooks(target, handler as IDeferredPropertyTargetHandler);
                    }
                }
                else if (getTarget != target)
                {
                    InstallUpdatePropertyChangeHooks(target, getTarget);
                }
            }
            if (getTarget == null)
            {

                value = DefaultValue;
                return false;
            }

            var tryVal = m_ValueProperty.TryGetNonDefaultValue(getTarget, out value);
            if ((m_NullAsTakeSourcePropertyDefault) && (value == null))
            {

                return false;
            }

            return tryVal;
        }

        /// <summary>
        /// Returns true when there is no mapped object; otherwise asks the source, where in
        /// null-as-default mode only a null value counts as default.
        /// </summary>
        protected override bool HasDefaultValueInternal(object target)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);

            object getTarget = handler.GetGetTarget(target);
            if (m_DelegatePropertyChanges)
            {
                if (getTarget == null)
                {
                    if (handler is IDeferredPropertyTargetHandler)
                    {
                        InstallDefferredPropertyTargetHooks(target, handler as IDeferredPropertyTargetHandler);
                    }
                }
                else if (getTarget != target)
                {
                    InstallUpdatePropertyChangeHooks(target, getTarget);
                }
            }

            if (getTarget == null)
            {
                return true;
            }
            if (m_NullAsTakeSourcePropertyDefault)
            {
                return (m_ValueProperty.Get(getTarget) == null);
            }
            else
            {
                return m_ValueProperty.HasDefaultValue(getTarget);
            }


        }
        /// <summary>
        /// Backs the base getter. In order, it tries the default-value getter, when set and the
        /// source has no value; then the source's DefaultValue when nothing is mapped; then the
        /// source value. Example: with null-as-default on, no default getter and a null source
        /// value, it returns m_ValueProperty.DefaultValue.
        /// </summary>
        TValue GetImplementation(object target)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);

            object getTarget = handler.GetGetTarget(target);
            if (m_DelegatePropertyChanges)
            {
                if (getTarget == null)
                {
                    if (handler is IDeferredPropertyTargetHandler)
                    {
                        InstallDefferredPropertyTargetHooks(target, handler as IDeferredPropertyTargetHandler);
                    }
                }
                else if (getTarget != target)
                {
                    InstallUpdatePropertyChangeHooks(target, getTarget);
                }
            }

            if (m_DefaultValueGetter != null)
            {
                // What counts as no value depends on the mode: in null-as-default mode only null,
                // otherwise whatever the source reports as its default.
                if ((getTarget == null)
                    || ((m_NullAsTakeSourcePropertyDefault) && (m_ValueProperty.Get(getTarget) == null))
                    || ((!m_NullAsTakeSourcePropertyDefault) && (m_ValueProperty.HasDefaultValue(getTarget))))
                {
                    return m_DefaultValueGetter(target);
                }
            }

            if (getTarget == null)
            {
                return ValueProperty.DefaultValue;
            }

            if (m_NullAsTakeSourcePropertyDefault)
            {
                TValue vals = m_ValueProperty.Get(getTarget);
                if (vals == null)
                {
                    return m_ValueProperty.DefaultValue;
                }
                return vals;
            }
            else
            {
                return m_ValueProperty.Get(getTarget);
            }
        }
        /// <summary>
        /// Reads the source value without installing hooks, calling the default-value getter or
        /// substituting for null; an unmapped target yields the source's DefaultValue.
        /// </summary>
        public TValue GetWithoutDefaultValueGenerator(object target)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);

            object getTarget = handler.GetGetTarget(target);
            if (getTarget == null)
            {
                return ValueProperty.DefaultValue;
            }
            return m_ValueProperty.Get(getTarget);
        }


        /// <summary>
        /// Backs the base setter; writes go to the handler's set target, which may differ from the
        /// get target, and are dropped when there is none.
        /// </summary>
        void SetImplementation(object target, TValue value)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);

            object setTarget = handler.GetSetTarget(target);
            if (setTarget != null)
            {
                m_ValueProperty.Set(setTarget, value);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Resets by writing the UnsetValue marker on the set target; nothing happens when there is
        /// no set target.
        /// </summary>
        protected override void ResetValueInternal(object target)
        {
            var handler = AdvancedTemporaryPropertyManager.Current.GetPropertyTargetHandler(target, m_Key);

            object setTarget = handler.GetSetTarget(target);
            if (setTarget != null)
            {
                m_ValueProperty.Set(setTarget, PropertyDefinitionBase.UnsetValue);
            }
        }


        #region Factory

        /// <summary>
        /// Builds an instance. The getter and setter must exist before the constructor runs, so
        /// they capture the variable prop and resolve to this instance's methods once prop is
        /// assigned. The default arguments give no default getter, no change delegation and normal
        /// null handling.
        /// </summary>
        public static AdvancedTemporaryProperty<TValue> Create(string key, PropertyDefinitionBase<TValue> sourceProperty, Func<object, TValue> defaultValueOverride = null, bool delegatePropertyChanges = false, bool nullAsTakeSourcePropertyDefault = false)
        {
            if (string.IsNullOrEmpty(key))
            {
                // An empty key is rejected as well, since the manager would then hand any target
                // the default handler.
                throw new ArgumentNullException("key");
            }
            AdvancedTemporaryProperty<TValue> prop = null;
            Func<object, TValue> getter = obj => prop.GetImplementation(obj);
            Action<object, TValue> setter = (obj, value) => prop.SetImplementation(obj, value);
            prop = new AdvancedTemporaryProperty<TValue>(TEMPORARY_PROPERTY_PREFIX + sourceProperty.Name, getter, setter, sourceProperty, key, defaultValueOverride, delegatePropertyChanges, nullAsTakeSourcePropertyDefault);
            return prop;
        }
        #endregion

        /// <summary>
        /// Disposes every subscription this instance holds and empties all three tables under the
        /// lock. The application-wide subscription is replaced with a new Lazy, so a later hook
        /// install for an object without INotifyPropertyChanged subscribes again.
        /// </summary>
        public void Cleanup()
        {
            lock (m_Locker)
            {

                if ((m_ApplicationPropertyChangeSubscription.IsValueCreated)
                    && (m_ApplicationPropertyChangeSubscription.Value != null))
                {
                    m_ApplicationPropertyChangeSubscription.Value.Dispose();
                    m_ApplicationPropertyChangeSubscription = new Lazy<IDisposable>(CreateApplicationPropertyChangeSubscription);
                }

                if ((m_RaisePropertyChangeDictionary.IsValueCreated)
                    && (m_RaisePropertyChangeDictionary.Value != null))
                {
                    foreach (var subscription in m_RaisePropertyChangeDictionary.Value)
                    {
                        if ((subscription.Value != null)
                            && (subscription.Value.Item2 != null))
                        {
                            subscription.Value.Item2.Dispose();
                        }
                    }
                    m_RaisePropertyChangeDictionary.Value.Clear();
                }

                if ((m_IsResolvedPropertyChangeDictionary.IsValueCreated)
                    && (m_IsResolvedPropertyChangeDictionary.Value != null))
                {
                    foreach (var subscription in m_IsResolvedPropertyChangeDictionary.Value)
                    {
                        if (subscription.Value != null)
                        {
                            subscription.Value.Dispose();
                        }
                    }
                    m_IsResolvedPropertyChangeDictionary.Value.Clear();
                }

                if ((m_ApplicationPropertyChangeDictionary.IsValueCreated)
                    && (m_ApplicationPropertyChangeDictionary.Value != null))
                {

                    m_ApplicationPropertyChangeDictionary.Value.Clear();
                }
            }
        }

    }
}
