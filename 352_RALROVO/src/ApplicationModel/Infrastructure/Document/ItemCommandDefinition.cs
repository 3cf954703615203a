using System;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    public static class ItemCommandDefinition
    {
        #region overloady s default categories

        /// <summary>
        /// custom exec a custom can exec bez guardu bez finalializeru, s defaultným warp execute a can exec
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <typeparam name="ParamT"></typeparam>
        /// <param name="mapping"></param>
        /// <param name="exec"></param>
        /// <param name="canexec"></param>
        /// <returns></returns>
        public static ItemCommandDefinition<TTarget, ParamT> Create<TTarget, ParamT>(RoutedCommand mapping, Action<TTarget, ParamT> exec, Func<TTarget, ParamT, bool> canexec)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => new RoutedCommandModel<ParamT>(_mapping, param => exec(_target, param), param => canexec(_target, param)));
        }

        /// <summary>
        /// The form without type arguments the modules write for an item's command (371's controller
        /// and variables-collection commands): the target an Item, any parameter.
        /// </summary>
        public static ItemCommandDefinition<Item, object> Create(RoutedCommand mapping, Action<Item, object> exec, Func<Item, object, bool> canexec)
        {
            return Create<Item, object>(mapping, exec, canexec);
        }

        /// <summary>
        /// custom exec a custom can exec bez guardu a finalializeru, s defaultným warp execute a can exec, s categories
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <typeparam name="ParamT"></typeparam>
        /// <param name="mapping"></param>
        /// <param name="exec"></param>
        /// <param name="canexec"></param>
        /// <returns></returns>
        public static ItemCommandDefinition<TTarget, ParamT> Create<TTarget, ParamT>(RoutedCommand mapping, CategoryDefinition[] categories, Action<TTarget, ParamT> exec, Func<CategoryDefinition[], TTarget, ParamT, bool> canexec)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => new RoutedCommandModel<ParamT>(_mapping, param => exec(_target, param), param => canexec(categories, _target, param)));
        }

        /// <summary>
        /// custom exec a custom can exec s guardom s finalializerom s defaultným warp execute a can exec
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <typeparam name="ParamT"></typeparam>
        /// <param name="mapping"></param>
        /// <param name="exec"></param>
        /// <param name="finalizer"></param>
        /// <param name="canexec"></param>
        /// <param name="guard"></param>
        /// <returns></returns>
        public static ItemCommandDefinition<TTarget, ParamT> Create<TTarget, ParamT>(RoutedCommand mapping, Action<TTarget, ParamT> exec, Action<TTarget, ParamT> finalizer, Func<TTarget, ParamT, bool> canexec, Func<TTarget, ParamT, bool> guard)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.Create<ParamT>(_mapping, param => exec(_target, param), param => finalizer(_target, param), param => canexec(_target, param), param => guard(_target, param)));
        }

        /// <summary>
        /// custom exec a custom can exec s guardom s finalializerom s defaultným warp execute a can exec, s categories
        /// </summary>
        /// <typeparam name="TTarget"></typeparam>
        /// <typeparam name="ParamT"></typeparam>
        /// <param name="mapping"></param>
        /// <param name="exec"></param>
        /// <param name="finalizer"></param>
        /// <param name="canexec"></param>
        /// <param name="guard"></param>
        /// <returns></returns>
        public static ItemCommandDefinition<TTarget, ParamT> Create<TTarget, ParamT>(RoutedCommand mapping, CategoryDefinition[] categories, Action<TTarget, ParamT> exec, Action<TTarget, ParamT> finalizer, Func<CategoryDefinition[], TTarget, ParamT, bool> canexec, Func<CategoryDefinition[], TTarget, ParamT, bool> guard)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.Create<ParamT>(_mapping, categories, param => exec(_target, param), param => finalizer(_target, param), (cat, param) => canexec(cat, _target, param), (cat, param) => guard(cat, _target, param)));
        }

        #endregion

        /// <summary>
        /// The command only carries a finalizer for the mapping.
        /// </summary>
        public static ItemCommandDefinition<TTarget, ParamT> CreateFinalizer<TTarget, ParamT>(RoutedCommand mapping, Action<TTarget, ParamT> finalizer)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.CreateFinalizer<ParamT>(_mapping, param => finalizer(_target, param)));
        }

        /// <summary>
        /// The command only carries a guard for the mapping.
        /// </summary>
        public static ItemCommandDefinition<TTarget, ParamT> CreateGuard<TTarget, ParamT>(RoutedCommand mapping, Func<TTarget, ParamT, bool> guard)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.CreateGuard<ParamT>(_mapping, param => guard(_target, param)));
        }

        public static ItemCommandDefinition<TTarget, ParamT> CreateGuard<TTarget, ParamT>(RoutedCommand mapping, CategoryDefinition[] categories, Func<CategoryDefinition[], TTarget, ParamT, bool> guard)
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.CreateGuard<ParamT>(_mapping, categories, (cat, param) => guard(cat, _target, param)));
        }

        /// <summary>
        /// Parts are passed to CommandFactory together with the target, so each built command works
        /// on that target.
        /// </summary>
        public static ItemCommandDefinition<TTarget, ParamT> CreateCompound<TTarget, ParamT>(RoutedCommand mapping, ItemCommandPartColl<TTarget, ParamT> parts, Func<TTarget, ParamT, bool> canexec)
                 where TTarget : class
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.CreateCompound(_mapping, _target, parts, canexec));
        }

        public static ItemCommandDefinition<TTarget, ParamT> CreateCompound<TTarget, ParamT>(RoutedCommand mapping, CategoryDefinition[] categories, ItemCommandPartColl<TTarget, ParamT> parts, Func<CategoryDefinition[], TTarget, ParamT, bool> canexec)
                 where TTarget : class
        {
            return new ItemCommandDefinition<TTarget, ParamT>(
                mapping,
                (_mapping, _target) => CommandFactory.CreateCompound(_mapping, categories, _target, parts, canexec));
        }
    }

    /// <summary>
    /// A prototype: it keeps the routed command and a factory, and builds a new ICommand for each
    /// target on request.
    /// </summary>
    public class ItemCommandDefinition<TTarget, ParamT> : ICommandPrototype, IDefinitionChunk, IRoutedCommandAttacheable
    {
        public RoutedCommand Mapping { get; private set; }

        public Func<RoutedCommand, TTarget, ICommand> CommandFactory { get; private set; }

        public ICommand GetCommandInstance(TTarget target)
        {
            // Each call runs the factory again, so two calls for the same target give two separate
            // command instances.
            return this.CommandFactory(Mapping, target);
        }

        internal ItemCommandDefinition(RoutedCommand mapping, Func<RoutedCommand, TTarget, ICommand> factory)
        {
            Mapping = mapping;
            CommandFactory = factory;
        }

        [Obsolete]
        public ItemCommandDefinition(RoutedCommand mapping, Action<TTarget, ParamT> exec, Func<TTarget, ParamT, bool> canexec)
        {
            Mapping = mapping;
            CommandFactory = (_mapping, _target) => new RoutedCommandModel<ParamT>(_mapping, param => exec(_target, param), param => canexec(_target, param));
        }

        [Obsolete]
        public ItemCommandDefinition(RoutedCommand mapping, Action<TTarget, ParamT> exec)
            : this(mapping, exec, (x, y) => true)
        {
        }

        public override string ToString()
        {
            return "prototype" + "\t" + Mapping.Name;
        }

        public ICommand GetCommandInstance(object target)
        {
            // Throws InvalidCastException if the target is not a TTarget.
            return this.GetCommandInstance((TTarget)target);
        }

        RoutedCommand IRoutedCommandAttacheable.Command
        {
            get
            {
                return Mapping;
            }
        }
    }
}
