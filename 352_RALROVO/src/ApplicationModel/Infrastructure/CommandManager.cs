using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// The application's commands: each registered routed command gets one composite command that
    /// gathers the implementations (IRoutedCommandAttacheable commands for it) of every
    /// ICommandable in the global lookup; the views bind the routed commands to them
    /// (AttachToCommands). Commands run by the user run inside a command context.
    /// </summary>
    [Export]
    public class CommandManager
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<RoutedCommand, CommandRegistration> m_Registrations = new Dictionary<RoutedCommand, CommandRegistration>();
        private readonly List<Action<RoutedCommand, ICommand>> m_Attached = new List<Action<RoutedCommand, ICommand>>();
        private int m_ActiveCommands;
        // The commands running now (IsActiveCommandInCategory)
        private readonly List<RoutedCommand> m_RunningCommands = new List<RoutedCommand>();

        public IEnumerable<CommandRegistration> Registrations
        {
            get { lock (m_Lock) return m_Registrations.Values.ToArray(); }
        }

        /// <summary>
        /// Registers a routed command (once): its composite command follows the implementations
        /// in the global lookup's "ICommandable" entries, and every attached view gets it.
        /// </summary>
        public void RegisterCommand(CommandRegistration registration)
        {
            Action<RoutedCommand, ICommand>[] attached;
            lock (m_Lock)
            {
                if (m_Registrations.ContainsKey(registration.Id))
                    return;
                m_Registrations.Add(registration.Id, registration);
                registration.CompositeCommand = new CompositeCommand();
                registration.TargetCommand = registration.CompositeCommand;
                attached = m_Attached.ToArray();
            }

            var composite = registration.CompositeCommand;
            var implementations = new List<ICommand>();
            registration.LookupSubscription = GlobalContext.LookupManager.GlobalLookup.Subscribe<ICommandable>("ICommandable", (commandables, args) =>
            {
                var current = (commandables ?? Enumerable.Empty<ICommandable>())
                    .Where(x => x.Commands != null)
                    .SelectMany(x => x.Commands)
                    .Where(x => x is IRoutedCommandAttacheable && ((IRoutedCommandAttacheable)x).Command == registration.Id)
                    .Distinct()
                    .ToList();
                lock (implementations)
                {
                    foreach (var removed in implementations.Except(current).ToArray())
                    {
                        composite.UnregisterCommand(removed);
                        implementations.Remove(removed);
                    }
                    foreach (var added in current.Except(implementations).ToArray())
                    {
                        composite.RegisterCommand(added);
                        implementations.Add(added);
                    }
                }
            });

            foreach (var handler in attached)
                handler(registration.Id, registration.TargetCommand);
        }

        /// <summary>The command registered for the routed command (null when none is).</summary>
        public ICommand GetCommand(RoutedCommand command)
        {
            lock (m_Lock)
            {
                CommandRegistration registration;
                return m_Registrations.TryGetValue(command, out registration) ? registration.TargetCommand : null;
            }
        }

        /// <summary>Gives the handler every registered command, now and when registered later.</summary>
        public void AttachToCommands(Action<RoutedCommand, ICommand> handler)
        {
            CommandRegistration[] registrations;
            lock (m_Lock)
            {
                m_Attached.Add(handler);
                registrations = m_Registrations.Values.ToArray();
            }
            foreach (var registration in registrations)
                handler(registration.Id, registration.TargetCommand);
        }

        /// <summary>
        /// Opens the command context a command runs in (with a cancel command when asked); the
        /// first item ends it.
        /// </summary>
        public Tuple<IDisposable, CommandContext> CreateExecuteContext(RoutedCommand command, bool emitCancel)
        {
            var context = new CommandContext(command, emitCancel);
            Interlocked.Increment(ref m_ActiveCommands);
            lock (m_RunningCommands) m_RunningCommands.Add(command);
            int ended = 0;
            IDisposable end = new ActionDisposable(() =>
            {
                if (Interlocked.Exchange(ref ended, 1) == 0)
                {
                    Interlocked.Decrement(ref m_ActiveCommands);
                    lock (m_RunningCommands) m_RunningCommands.Remove(command);
                    context.Dispose();
                }
            });
            return Tuple.Create(end, context);
        }

        /// <summary>True while a command started by the user runs.</summary>
        public bool IsActiveAnyCommand()
        {
            return Volatile.Read(ref m_ActiveCommands) > 0;
        }

        /// <summary>
        /// (written from 375's start/stop commands, which run one at a time): true while a command of the
        /// category (its metadata's CommandCategories) runs.
        /// </summary>
        public bool IsActiveCommandInCategory(string category)
        {
            lock (m_RunningCommands)
                return m_RunningCommands.Any(command => RALROVO.Core.Extensions.CommandCategoryExtensions.IsInCategory(command, category));
        }

        /// <summary>True inside an internal activity (a continuation of the user's earlier action).</summary>
        public bool IsInternalContext()
        {
            return InternalActivityContext.IsActive;
        }

        /// <summary>Whether the user may run the command on the target (its own implementation, else the registered one).</summary>
        public bool CanInvokeAsUser(ICommandable target, RoutedCommand command, object parameter)
        {
            var implementation = GetImplementation(target, command);
            return implementation != null && implementation.CanExecute(parameter);
        }

        /// <summary>Runs the command on the target as the user's action, inside its command context.</summary>
        public void InvokeAsUser(ICommandable target, RoutedCommand command, object parameter)
        {
            var implementation = GetImplementation(target, command);
            if (implementation == null)
                return;

            CommandRegistration registration;
            lock (m_Lock)
            {
                m_Registrations.TryGetValue(command, out registration);
            }

            var context = CreateExecuteContext(command, registration != null && registration.SupportsCancellation);
            using (context.Item1)
            {
                if (implementation.CanExecute(parameter))
                    implementation.Execute(parameter);
            }
        }

        private ICommand GetImplementation(ICommandable target, RoutedCommand command)
        {
            if (target != null && target.Commands != null)
            {
                var own = target.Commands.FirstOrDefault(x => x is IRoutedCommandAttacheable && ((IRoutedCommandAttacheable)x).Command == command);
                if (own != null)
                    return own;
            }
            return GetCommand(command);
        }
    }
}
