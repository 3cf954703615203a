using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Data;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// A node of a document (written from its callers in 352, 419 and the IDE modules).
    /// Its type id names its definition (properties and commands registered for that id in the
    /// DefinitionManager); its property values live in the property definitions' stores, keyed by
    /// the item. Saved as an element carrying its type id, its properties and its item children
    /// in an "items" list (the shape 419's SolutionValidator tasks read).
    /// </summary>
    public class Item : TreeModel, ITypedById, IExposedChangedNotificationMethod, IRalrovoSerializable, ICommandable, ICloneable, IDocument
    {
        public const string Namespace = "http://dev.jalmedor.eu/shark-ide-2";

        // the flags the property definitions of items are declared with (Normal, spelt out)
        public const PropertyFlags IsWritableFlag = PropertyFlags.CategoryNormal;
        public const PropertyFlags IsParticipateOnChange = PropertyFlags.Copyable;
        public const PropertyFlags IsPersistentFlag = PropertyFlags.Serializable;

        public string TypeId { get; private set; }

        /// <summary>True while the item is being read from its stream.</summary>
        public bool IsDeserializing { get; private set; }

        public Item()
        {
        }

        public Item(string typeid)
        {
            TypeId = typeid;
        }

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// (371's controller views follow it: nameof(Item.Name)): the item's name, its Name property.
        /// </summary>
        public string Name => RALROVO.ApplicationModel.Definitions.BaseProperties.NameProperty.Get(this);

        #region tree

        /// <summary>The parent, its parent and so on, nearest first.</summary>
        public IEnumerable<object> Parents()
        {
            for (var p = Parent; p != null; p = p.Parent)
                yield return p;
        }

        public IEnumerable<object> ParentsAndSelf()
        {
            yield return this;
            foreach (var p in Parents())
                yield return p;
        }

        /// <summary>The children and their descendants, depth first, pre-order.</summary>
        public IEnumerable<object> Descendants()
        {
            foreach (var child in Children.ToArray())
            {
                yield return child;
                var item = child as Item;
                if (item != null)
                    foreach (var d in item.Descendants())
                        yield return d;
            }
        }

        public IEnumerable<object> DescendantsAndSelf()
        {
            yield return this;
            foreach (var d in Descendants())
                yield return d;
        }

        #endregion

        #region commands

        /// <summary>The commands its definition assigns, bound to this item.</summary>
        public IEnumerable<ICommand> Commands
        {
            get
            {
                var definition = DefinitionManager.Current.GetDefinition(this);
                return definition == null
                    ? Enumerable.Empty<ICommand>()
                    : definition.AssignedCommands.Select(x => x.GetCommandInstance(this)).Where(x => x != null).ToArray();
            }
        }

        private ICommand GetCommand(RoutedCommand command)
        {
            var definition = DefinitionManager.Current.GetDefinition(this);
            if (definition == null)
                return null;
            return definition.AssignedCommands.OfType<IRoutedCommandAttacheable>()
                .Where(x => x.Command == command).Cast<ICommandPrototype>()
                .Select(x => x.GetCommandInstance(this)).FirstOrDefault();
        }

        public bool CanInvoke(RoutedCommand command, object parameter = null)
        {
            var cmd = GetCommand(command);
            return cmd != null && cmd.CanExecute(parameter);
        }

        /// <summary>
        /// Runs the item's implementation of the command in a command context of its own and
        /// returns that context (awaiting it resumes when the command is done).
        /// </summary>
        public CommandContext Invoke(RoutedCommand command, object parameter = null)
        {
            var manager = GlobalContext.CommandManager;
            var registration = manager.Registrations.FirstOrDefault(r => r.Id == command);
            var execution = manager.CreateExecuteContext(command, registration != null && registration.SupportsCancellation);
            using (execution.Item1)
            {
                var cmd = GetCommand(command);
                if (cmd != null && cmd.CanExecute(parameter))
                    cmd.Execute(parameter);
            }
            return execution.Item2;
        }

        #endregion

        /// <summary>A deep copy: same type id, the copyable property values, the children copied.</summary>
        public virtual object Clone()
        {
            return Factory.Current.DeepCopy(this, t => new Item(t.TypeId), false);
        }

        #region serialization

        string IRalrovoSerializable.DefaultName { get { return TypeId ?? "item"; } }

        Guid IRalrovoSerializable.TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            IsDeserializing = true;
            try
            {
                ReadFrom(reader);
            }
            finally
            {
                IsDeserializing = false;
            }
        }

        void IRalrovoSerializable.WriteTo(IWriter writer) { WriteTo(writer); }

        protected virtual void ReadFrom(IReader reader)
        {
            TypeId = StringHelper.InternSafe(reader.ReadValueAsAttribute(Namespace, "type", TypeId ?? string.Empty));
            PropertySerializer.ReadProperties(reader, this);
            foreach (var child in reader.ReadListOfObjects<Item>(Namespace, "items"))
                Children.Add(child);
        }

        protected virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, "type", TypeId);
            PropertySerializer.WriteProperties(writer, this);
            writer.WriteListOfObjects(Namespace, "items", Children.OfType<Item>());
        }

        #endregion

        public override string ToString()
        {
            return TypeId;
        }
    }
}
