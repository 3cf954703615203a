/*
 * Tracks one HMI text menu entry for a parent memory validator, following the entry's gadget, its
 * child collection and the gadget properties the validator watches for the current display type.
 * When the gadget changes, the old display type is withdrawn from the parent and the new one is
 * normalized and added. Property watches are then rebuilt, and a subclass hook resets its values.
 * Child entries that are added or removed are registered or unregistered with the parent.
 * Connections are counted per Guid, so the parent sees only the first add and the last remove, and
 * disposal releases the subscriptions and any connections still counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System.Linq.Expressions;
using System.Collections.Specialized;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class EntryMemoryRegistrationBase : DisposeTransactionsPatternBase
    {
        /// <summary>
        /// Keyed by the watched value property; a later watch for the same property replaces the
        /// stored registration, and clearing disposes it.
        /// </summary>
        protected Dictionary<PropertyDefinitionBase, PropertyMemoryWatchRegistration> m_WatchedPropertyChangedSubscriptions;
        protected ITextTemplateMemoryValidator m_ParentValidator;
        /// <summary>
        /// Reference count per connection Guid; a key is present only while its count is at least
        /// one.
        /// </summary>
        protected Dictionary<Guid, int> m_Connections;
        protected IHmiTextGadget m_Gadget;
        protected IHmiTextGadgetDefinition m_NormalizedDisplayType;

        public IHmiTextGadgetDefinition DisplayType
        {
            get
            {
                return m_NormalizedDisplayType;
            }
            set
            {
                m_NormalizedDisplayType = value;
            }
        }

        private int m_Depth;

        public int Depth
        {
            get
            {
                return m_Depth;
            }
            set
            {
                m_Depth = value;
            }
        }

        // Системные подписки на другие объекты
        // При уничтожении подписчика задача считается
        // выполненной и если обработчик с некоторого
        // момента не вызывается, то это не memory leak.
        // Мы слишком долго с этим боролись!!!
        IDisposable m_ChildrenCollectionChangedSubscription;
        IDisposable m_SourceGadgetChangedSubscription;

        /// <summary>
        /// Both subscriptions are made here; a root menu entry gets no gadget subscription and no
        /// initial gadget pass, so its display type stays null.
        /// </summary>
        public EntryMemoryRegistrationBase(
            HmiTextMenuEntry target,
            ITextTemplateMemoryValidator parentValidator,
            int depth)
        {
            m_ParentValidator = parentValidator;
            m_ChildrenCollectionChangedSubscription = target.Children.AddCollectionChangedHandler(OnTargetChildrenCollectionChanged);
            m_WatchedPropertyChangedSubscriptions = new Dictionary<PropertyDefinitionBase, PropertyMemoryWatchRegistration>();
            m_Connections = new Dictionary<Guid, int>();
            Depth = depth;
            if (!(target is HmiTextRootMenuEntry))
            {
                m_SourceGadgetChangedSubscription = target.AddPropertyChangedHandler(
                    t =>
                    {
                        OnGadgetChanged(t, false);
                    }, 
                    HmiTextProperties.TextGadget.Name);
                // The initial pass skips child registration, so existing children are not
                // registered by this call; the children handler subscribed above covers later
                // additions.
                OnGadgetChanged(target, true);
            }
        }

        private void ClearPropertyWatch(bool includeDisplayType = true)
        {
            // Iterates a copy because entries are removed from the dictionary inside the loop.
            foreach (var pair in m_WatchedPropertyChangedSubscriptions.ToList())
            {

                // With includeDisplayType false the TextDisplayType watch survives, while every
                // other watch is disposed and removed.
                if (includeDisplayType || !pair.Key.Equals(HmiTextTemporaryProperties.TextDisplayType))
                {
                    if (pair.Value != null)
                    {
                        pair.Value?.Dispose();
                    }
                    m_WatchedPropertyChangedSubscriptions.Remove(pair.Key);
                }
            }
            // The gadget subscription is dropped only on full clearing, which in the shown calls
            // happens at disposal.
            if (includeDisplayType && m_SourceGadgetChangedSubscription != null)
            {
                m_SourceGadgetChangedSubscription.Dispose();
                m_SourceGadgetChangedSubscription = null;
            }
        }

        /// <summary>
        /// Handles the change only when TryRunTransaction hands out a transaction, which is
        /// disposed afterwards; child registration is not skipped.
        /// </summary>
        private void OnGadgetChanged(object obj, EventArgs args)
        {
            IDisposable trans;
            if (TryRunTransaction(out trans))
            {
                using (trans)
                {
                    OnGadgetChanged(obj as HmiTextMenuEntry, false);
                }
            }
        }

        private void OnGadgetChanged(
            HmiTextMenuEntry target,
            bool skipChildrenRegistration = false)
        {
            var gadget = target.Gadget;
            // Обработаем редкие случаи, когда DisplayType может отсутствовать!
            var displayType = m_ParentValidator.NormalizeDisplayType(gadget);
            // Удаляем объект из механизма заморозки значений, если он был добавлен
            if (DisplayType != null)
            {
                // The previous display type is withdrawn before the new one is added below, so a
                // switch moves this entry from one display type to the other in the parent.
                m_ParentValidator.RemoveDisplayTypeObject(DisplayType);
            }
            // Если тип дисплея кастомный, то у объекта не может быть одновременно 
            // и пользовательских и остальных объектов.
            // Поэтому часть с регистрации дочерних компонентов отрабатывает только
            // если тип дисплея не кастомный (MenuRoot, User0-4)
            // При этом учитывается специфика, когда мы таскаем вложенность за собой!
            // Если тип HmiTextGadgetDefinitions.HmiTemplateGadget, то есть ещё один 
            // уровень подвложенности. 
            if (!skipChildrenRegistration && gadget is ICustomChildrenTextGadget && displayType != null)
            {
                // Children are registered only for custom-children gadgets with a known display
                // type, and never on the constructor's initial pass; the old children subscription
                // is replaced rather than duplicated.
                if (m_ChildrenCollectionChangedSubscription != null)
                {
                    m_ChildrenCollectionChangedSubscription.Dispose();
                    m_ChildrenCollectionChangedSubscription = null;
                }
                m_ChildrenCollectionChangedSubscription = target.Children.AddCollectionChangedHandler(OnTargetChildrenCollectionChanged);
                // Existing children are registered here because the collection handler only reacts
                // to later Add and Remove events.
                foreach (var child in target.ChildrenEx)
                {
                    m_ParentValidator.RegisterEntry(child);
                }
            }

            // Перепишем значения.
            m_NormalizedDisplayType = displayType;
            m_Gadget = gadget;
            
            // Watches of the previous gadget are dropped, except the TextDisplayType one, and the
            // subclass resets its values before the null check, so removing the gadget still
            // resets them.
            ClearPropertyWatch(false);
            ResetValuesOnGadgetChange(m_Gadget, target);
            
            // With no gadget, the display type is not added back to the parent and no watches are
            // installed.
            if (gadget == null)
                return;
            m_ParentValidator.AddDisplayTypeObject(displayType);
            InstallPropertyWatch(target);
        }

        /// <summary>
        /// Picks the watch list by DisplayType, which OnGadgetChanged has just replaced; each
        /// registration is stored by its value property and immediately fed the gadget so it starts
        /// from its current state.
        /// </summary>
        protected virtual void InstallPropertyWatch(HmiTextMenuEntry target)
        {
            foreach (var watch in m_ParentValidator.WatchedProperties[DisplayType])
            {
                var disp = watch.Register(target.Gadget, this);
                m_WatchedPropertyChangedSubscriptions[watch.ValueProperty] = disp;
                disp.OnPropertyChanged(target.Gadget);
            }
        }

        /// <summary>
        /// Вызывается в момент, когда сбрасываются значения все значения для предыдущего
        /// гаджета.
        /// </summary>
        /// <param name="m_Gadget">Новый гаджет</param>
        /// <param name="target">Целевое меню</param>
        protected virtual void ResetValuesOnGadgetChange(IHmiTextGadget m_Gadget, HmiTextMenuEntry target)
        {
        }

        /// <summary>
        /// Only Add and Remove are handled; Replace, Move and Reset change nothing here, and items
        /// that are not HmiTextMenuEntry are skipped.
        /// </summary>
        private void OnTargetChildrenCollectionChanged(
                INotifyCollectionChanged col, 
                NotifyCollectionChangedEventArgs args)
        {
            IDisposable trans;
            if (TryRunTransaction(out trans))
            {
                using (trans)
                {
                    switch (args.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            if (args.NewItems == null)
                                return;
                            foreach (var newEntry in args.NewItems.OfType<HmiTextMenuEntry>())
                            {
                                m_ParentValidator.RegisterEntry(newEntry);
                            }
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            if (args.OldItems == null)
                                return;
                            foreach (var oldEntry in args.OldItems.OfType<HmiTextMenuEntry>())
                            {
                                m_ParentValidator.UnregisterEntry(oldEntry);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses cannot override this; subscriptions go first, then each Guid still counted
        /// gets one parent RemoveConnection, and then the parent reference is cleared.
        /// </summary>
        protected sealed override void DisposeInternal()
        {
            if (m_ChildrenCollectionChangedSubscription != null)
            {
                m_ChildrenCollectionChangedSubscription.Dispose();
                m_ChildrenCollectionChangedSubscription = null;
            }
            ClearPropertyWatch(true);
            // A Guid counted 3 times still produces a single parent RemoveConnection, matching the
            // single AddConnection the parent received.
            foreach (var connection in m_Connections.Where(pair => pair.Value > 0))
            {
                m_ParentValidator.RemoveConnection(connection.Key);
            }
            m_ParentValidator = null;
            m_WatchedPropertyChangedSubscriptions.Clear();
        }

        /// <summary>
        /// Only the last removal deletes the key and tells the parent. For example, after two
        /// AddConnection calls the count is 2; the first RemoveConnection leaves 1, and the second
        /// removes the key and calls the parent. Unknown Guids are ignored.
        /// </summary>
        internal void RemoveConnection(Guid m_OldTarget)
        {
            IDisposable trans;
            if (TryRunTransaction(out trans))
            {
                using (trans)
                {
                    if (!m_Connections.ContainsKey(m_OldTarget))
                    {
                        return;
                    }
                    else
                    {
                        if (m_Connections[m_OldTarget] == 1)
                        {
                            m_Connections.Remove(m_OldTarget);
                            if (m_ParentValidator != null)
                            {
                                m_ParentValidator.RemoveConnection(m_OldTarget);
                            }
                        }
                        else
                        {
                            m_Connections[m_OldTarget] -= 1;
                        }
                    }
                } //using
            }
        }

        /// <summary>
        /// Only the first add of a Guid reaches the parent; later adds just raise the count.
        /// </summary>
        internal void AddConnection(Guid newTarget)
        {
            IDisposable trans;
            if (TryRunTransaction(out trans))
            {
                using (trans)
                {
                    if (!m_Connections.ContainsKey(newTarget))
                    {
                        m_Connections[newTarget] = 1;
                        m_ParentValidator.AddConnection(newTarget);
                    }
                    else
                    {
                        m_Connections[newTarget] += 1;
                    }
                } //using
            }
        }

        /// <summary>
        /// Hook for subclasses to react to a watched value change; the base does nothing.
        /// </summary>
        public virtual void UpdateValue(PropertyMemoryWatchRegistration propReg, string key, object newValue, object oldValue)
        {
            return;
        }
    }
}
