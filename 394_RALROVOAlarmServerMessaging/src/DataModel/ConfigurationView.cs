/*
 * Provides the view-model layer for an alarm server messaging configuration: a per-document
 * metadata cache whose stamped entries go stale when the document's change stamp moves, and a
 * configuration view that splits the configuration's successors into channel, binding and reaction
 * lists and exposes six editing commands. Each command reads the view's selection, and every
 * command that changes the model brackets its work between PushTransaction and PopTransaction on
 * the configuration's context. Copy and Paste exchange objects through the system clipboard as XML
 * produced by CopyHelper under a private format name, and Cut runs Copy and then Delete. AddItem
 * chooses what to create from the command parameter string and the runtime type of each selected
 * object.
 */
using System;
using System.Data;
using RALROVO.AlarmServer.Messaging.Definition;
using System.Windows;
using RALROVO.Core.Persistence.Serialization;
using System.Collections;
using System.Collections.Generic;
using RALROVO.DataModel;
using System.Linq;
using Bindable.Linq;
using System.Windows.Input;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// Named "metadata" view wrapping a ConfigurationDocument that holds arbitrary per-document
    /// values by string key; the stamped accessors assume WrappedItem is a ConfigurationDocument
    /// and throw InvalidCastException otherwise.
    /// </summary>
    public class ConfigurationMetadataView : RALROVO.DataModel.WrapperViews.WrapperViewBase
    {
        /// <summary>
        /// Backing store shared by all four accessors; a key holds one object of any type, so
        /// reading it with a different T yields default(T) rather than an exception.
        /// </summary>
        Dictionary<string, object> m_ConfigurationMetadata = new Dictionary<string, object>();
        public Dictionary<string, object> ConfigurationMetadata
        {
            get { return this.m_ConfigurationMetadata; }
        }

        /// <summary>
        /// Returns the entry only while its DocumentStamp still equals the document's LastChange; a
        /// stale entry yields null but stays in the dictionary until GetAddStampedMetadata
        /// overwrites it.
        /// </summary>
        public ConfigurationMetadata<T> GetStampedMetadata<T>(string key)
        {
            var t = GetMetadata<ConfigurationMetadata<T>>(key);
            // Example: an entry stamped with value A while LastChange is now B is treated as
            // missing, so callers recompute after every document change.
            if (t != null && t.DocumentStamp != ((ConfigurationDocument)WrappedItem).LastChange)
                t = null;

            return t;
        }

        /// <summary>
        /// Same staleness test as GetStampedMetadata, but a missing, wrongly typed or stale entry
        /// is replaced by a fresh one stamped with the current LastChange and holding new T().
        /// </summary>
        public ConfigurationMetadata<T> GetAddStampedMetadata<T>(string key) where T : new()
        {
            var t = GetMetadata<ConfigurationMetadata<T>>(key);
            if (t != null && t.DocumentStamp != ((ConfigurationDocument)WrappedItem).LastChange)
                t = null;

            if (t == null)
            {
                // The new entry's stamp is read at creation time, so it stays valid only until the
                // document's LastChange next differs.
                t = new ConfigurationMetadata<T>() { DocumentStamp = ((ConfigurationDocument)WrappedItem).LastChange, Value = new T() };
                this.ConfigurationMetadata[key] = t;
            }

            return t;
        }

        /// <summary>
        /// Returns default(T) when the key is absent or the stored object is not a T; a null key
        /// makes the Dictionary lookup throw ArgumentNullException.
        /// </summary>
        public T GetMetadata<T>(string key)
        {
            T t = default(T);
            if (this.m_ConfigurationMetadata.ContainsKey(key) && this.m_ConfigurationMetadata[key] is T)
                t = (T)this.m_ConfigurationMetadata[key];
            return t;
        }

        /// <summary>
        /// Lookup that creates and stores new T() when nothing usable is found under the key.
        /// </summary>
        public T GetAddMetadata<T>(string key) where T : new()
        {
            T t = default(T);
            if (this.m_ConfigurationMetadata.ContainsKey(key) && this.m_ConfigurationMetadata[key] is T)
                t = (T)this.m_ConfigurationMetadata[key];
            // The test is equality with default(T), not absence, so a stored value equal to
            // default (for example 0 for int) or an object of another type is overwritten with new
            // T().
            if (Object.Equals(t, default(T)))
            {
                this.m_ConfigurationMetadata[key] = new T();
                t = (T)this.m_ConfigurationMetadata[key];
            }
            return t;
        }

        /// <summary>
        /// Obtains the view registered under the name "metadata" for the document from the current
        /// ViewsManager; the cast throws if that name maps to a different view type.
        /// </summary>
        public static ConfigurationMetadataView GetMetadataFor(ConfigurationDocument doc)
        {
            return (ConfigurationMetadataView)RALROVO.DataModel.WrapperViews.ViewsManager.CurrentManager.GetNamedViewFor("metadata", doc);
        }

        public ConfigurationMetadataView(ConfigurationDocument model) : base(model) { }

        /// <summary>
        /// Property changes of the document are ignored here; staleness is detected lazily by
        /// comparing stamps on each stamped read.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
        }
    }

    /// <summary>
    /// View model for one ConfigurationModel: Items holds the three grouped child views, and the
    /// command properties are also collected in Commands for the base class.
    /// </summary>
    public class ConfigurationView : RALROVO.DataModel.ViewModelBase
    {

        private ConfigurationModel m_Configuration;
        public ConfigurationModel Configuration
        {
            get { return m_Configuration; }
            protected set { m_Configuration = value; RaisePropertyChanged("Configuration"); }
        }

        /// <summary>
        /// Clipboard format name shared by CopyCommand, which writes the XML under it, and
        /// PasteCommand, which reads it back.
        /// </summary>
        public const string MESSAGING_CLIENT_COPY_DATA = "MESSAGING_CLIENT_COPY_DATA";

        private IList m_Items;
        public IList Items
        {
            get { return m_Items; }
            protected set { m_Items = value; RaisePropertyChanged("Items"); }
        }
        
        /// <summary>
        /// Builds the commands first and then the child views, so Commands is ready before any list
        /// is shown.
        /// </summary>
        public ConfigurationView(ConfigurationModel model)
        {
            Configuration = model;
            Copy = new CopyCommand(this);
            Paste = new PasteCommand(this);
            Delete = new DeleteCommand(this);
            Cut = new CutCommand(this);
            AddItem = new AddItemCommand(this);
            CleanChildren = new CleanChildrenCommand(this);
            
            // Order in this array is Copy, Paste, Delete, Cut, AddItem, CleanChildren, matching
            // the assignments above.
            Commands = new CommandModel[] { Copy,Paste,Delete,Cut,AddItem,CleanChildren};
            
            // Each list is a Bindable LINQ query over Configuration.Successors, filtered to one
            // model type and sorted by Id, so the views follow the successor collection rather
            // than a fixed snapshot.
            var bindings = new BindingsNamedView( Configuration,this.m_Configuration.Successors.AsBindable().Where(x => x is BindingModel).OfType<BindingModel>().OrderBy(x => x.Id));
            var channels = new ChannelsNamedView(Configuration, this.m_Configuration.Successors.AsBindable().Where(x => x is ChannelBaseModel).OfType<ChannelBaseModel>().OrderBy(x=>x.Id));
            var reactions = new ReactionsNamedView(Configuration, this.m_Configuration.Successors.AsBindable().Where(x => x is ReactionModel).OfType<ReactionModel>().OrderBy(x => x.Id));
            // Items are added in the order channels, bindings, reactions, which differs from the
            // order the views were built above.
            Items = new List<IViewModel>();
            Items.Add(channels);
            Items.Add(bindings);
            Items.Add(reactions);
        }
        /// <summary>
        /// Leaves Configuration and Items unset; a derived class using this constructor must assign
        /// them through the protected setters.
        /// </summary>
        protected ConfigurationView()
        {
            Copy = new CopyCommand(this);
            Paste = new PasteCommand(this);
            Delete = new DeleteCommand(this);
            Cut = new CutCommand(this);
            AddItem = new AddItemCommand(this);
            CleanChildren = new CleanChildrenCommand(this);
             
            Commands = new CommandModel[] { Copy, Paste, Delete, Cut, AddItem, CleanChildren};
        }

        public CommandModel Copy
        {
            get;
            set;
        }
        public CommandModel Paste
        {
            get;
            set;
        }

        public CommandModel Delete
        {
            get;
            set;
        }

        public CommandModel Cut
        {
            get;
            set;
        }

        public CommandModel AddItem
        {
            get;
            set;
        }

        public CommandModel CleanChildren
        {
            get;
            set;
        }



        /// <summary>
        /// Adds new model objects for each selected item, choosing the object type from the command
        /// parameter string.
        /// </summary>
        private class AddItemCommand : CommandModel
        {
            public AddItemCommand(IViewModel mdl)
                : base(mdl){ }



            public override RoutedCommand Command
            {
                get { return DataModel.Commands.AddItem; }
            }

            /// <summary>
            /// Enabled whenever a single selected item exists, regardless of its type; the
            /// parameter is not checked here.
            /// </summary>
            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                ConfigurationView mdl = target as ConfigurationView;
                e.CanExecute = false;
                if (mdl.SelectedItem != null)
                {
                    e.CanExecute = true;
                }
            }
            /// <summary>
            /// With a "ref" parameter a reaction selector dialog runs once before any change, so
            /// every selected binding receives a reference to the same chosen reaction.
            /// </summary>
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                ConfigurationView mdl = target as ConfigurationView;
                ReactionModel reaction = null;
                if ((string)e.Parameter == "ref")
                {
                    RALROVO.AlarmServer.Messaging.UserControls.Dialogs.ReactionSelectorDialog dlg = new AlarmServer.Messaging.UserControls.Dialogs.ReactionSelectorDialog((ConfigurationDocument)((DataModelBase)mdl.Configuration).Context);
                    if (dlg.ShowDialog() == true)
                    {
                        reaction = (ReactionModel)dlg.Reaction;
                    }
                }
                    ((DataModelBase)mdl.Configuration).Context.PushTransaction();
                    // Selected items that match none of the type tests below are skipped without
                    // change.
                    foreach (var v in mdl.SelectedItems)
                    {
                        // Example: with "mail", a selected SequentialReactionModel gets a Mail
                        // send reaction, while a selected BindingModel in the same run falls to
                        // its default branch and gets a new SequentialReactionModel.
                        string kind = (string)e.Parameter;
                        // Under a sequential reaction "mail", "skype", "twitter" and "abfws" pick
                        // the send kind; any other string, including null, gives an SMS send
                        // reaction.
                        if (v is SequentialReactionModel)
                        {
                            var seq = (SequentialReactionModel)v;
                            switch (kind)
                            {
                                case "mail":
                                    seq.AddReaction(new SendReactionModel() { SendKind = SendKind.Mail });
                                    break;
                                case "skype":
                                    seq.AddReaction(new SendReactionModel() { SendKind = SendKind.Skype });
                                    break;
                                case "twitter":
                                    seq.AddReaction(new SendReactionModel() { SendKind = SendKind.Twitter });
                                    break;
                                case "abfws":
                                    seq.AddReaction(new SendReactionModel() { SendKind = SendKind.TelrirelWs });
                                    break;
                                default:
                                    seq.AddReaction(new SendReactionModel() { SendKind = SendKind.Sms });
                                    break;
                            }
                        }
                        else if (v is BindingModel)
                        {
                            // Under a binding "ref" adds a reference to the dialog's reaction,
                            // "send" adds a Skype send reaction, and anything else adds an empty
                            // sequential reaction.
                            var binding = (BindingModel)v;
                            switch (kind)
                            {
                                case "ref":
                                    binding.AddRef(new ReactionReferenceModel() { Reference = reaction });
                                    break;
                                case "send":
                                    binding.AddReaction(new SendReactionModel() { SendKind = SendKind.Skype });
                                    break;
                                default:
                                    binding.AddReaction(new SequentialReactionModel());
                                    break;
                            }
                        }
                        else if (v is BindingsNamedView)
                        {
                            // Selecting the bindings list adds one new binding to the
                            // configuration whatever the parameter is.
                            mdl.Configuration.AddSuccessor(new BindingModel());
                        }
                        else
                        {
                            // The reaction branches use continue, which moves to the next selected
                            // item and skips the channels test below.
                            if (v is ReactionsNamedView)
                            {
                                switch (kind)
                                {
                                    case "send":
                                        mdl.Configuration.AddSuccessor(new SendReactionModel() { SendKind = SendKind.Skype });
                                        continue;
                                    case "seq":
                                        mdl.Configuration.AddSuccessor(new SequentialReactionModel());
                                        continue;
                                    default:
                                        mdl.Configuration.AddSuccessor(new SequentialReactionModel());
                                        continue;
                                }
                            }
                            // Channel kinds map one to one to channel models; an unknown parameter
                            // throws ArgumentException carrying the parameter text, and
                            // PopTransaction below is then not reached.
                            if (v is ChannelsNamedView)
                            {
                                switch (kind)
                                {
                                    case "smtp":
                                        mdl.Configuration.AddSuccessor(new SmtpServerModel());
                                        break;
                                    case "pop":
                                        mdl.Configuration.AddSuccessor(new Pop3ServerModel());
                                        break;
                                    case "gsm":
                                        mdl.Configuration.AddSuccessor(new GsmChannelModel());
                                        break;
                                    case "skype":
                                        mdl.Configuration.AddSuccessor(new SkypeChannelModel());
                                        break;
                                    case "twitter":
                                        mdl.Configuration.AddSuccessor(new TwitterChannelModel());
                                        break;
                                    case "abfws":
                                        mdl.Configuration.AddSuccessor(new TelrirelWebServiceChannelModel());
                                        break;
                                    default:
                                        throw new ArgumentException((string)e.Parameter);
                                }
                            }
                        }
                    }
                    ((DataModelBase)mdl.Configuration).Context.PopTransaction();
            }
        }

        /// <summary>
        /// Removes all child reactions of each selected sequential reaction or binding, inside one
        /// transaction.
        /// </summary>
        private class CleanChildrenCommand : CommandModel
        {
            public CleanChildrenCommand(IViewModel mdl)
                : base(mdl) { }
            public override RoutedCommand Command
            {
                get { return DataModel.Commands.CleanChildren; }
            }

            /// <summary>
            /// Enabled when at least one selected object is a SequentialReactionModel or a
            /// BindingModel.
            /// </summary>
            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, ICommandable target)
            {
                ConfigurationView mdl = target as ConfigurationView;
                e.CanExecute = false;
                if (((IEnumerable)mdl.SelectedItems).Cast<object>().Where(x => (x is SequentialReactionModel || x is BindingModel)).Count()>0)
                {
                    e.CanExecute = true;
                }
                
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, ICommandable target)
            {
                ConfigurationView mdl = target as ConfigurationView;
                ((DataModelBase)mdl.Configuration).Context.PushTransaction();
                foreach (var sel in mdl.SelectedItems)
                {
                    if (sel is SequentialReactionModel)
                    {
                        var seqr = ((SequentialReactionModel)sel);
                        // Always removes the first successor until the count reaches zero, which
                        // relies on RemoveReaction shrinking SuccessorsCount.
                        while (seqr.SuccessorsCount > 0)
                        {
                            // Children of a sequential reaction are cast to SendReactionModel, so
                            // a child of another type makes this throw InvalidCastException.
                            seqr.RemoveReaction((SendReactionModel)seqr.Successors[0]);
                        }
                    }
                    if (sel is BindingModel)
                    {
                        var br = ((BindingModel)sel);
                        while (br.SuccessorsCount > 0)
                        {
                            // Binding children are removed as ReactionModel, the base type shared
                            // by the reactions AddItem attaches.
                            br.RemoveReaction((ReactionModel)br.Successors[0]);
                        }
                    }

                }
                ((DataModelBase)mdl.Configuration).Context.PopTransaction();
            }
        }

        /// <summary>
        /// Serializes every copyable selected object to XML and places it on the clipboard under
        /// MESSAGING_CLIENT_COPY_DATA.
        /// </summary>
        private class CopyCommand : CommandModel
        {

            public CopyCommand(IViewModel mdl) : base(mdl) {}
            public override RoutedCommand Command
            {
                get { return ApplicationCommands.Copy; }
            }

            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                if (mdl.SelectedItems == null) { e.CanExecute = false; return; }
                // Enabled if any selected object implements ICopyPaste and reports CanCopy;
                // objects without the interface are ignored.
                e.CanExecute = ((IEnumerable)mdl.SelectedItems).OfType<ICopyPaste>().Any(obj => obj.CanCopy());
            }
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                // The clipboard is cleared before the selection check, so even with no selection
                // the previous clipboard content is gone.
                Clipboard.Clear();
                var mdl = target as ConfigurationView;
                if (mdl.SelectedItems == null) { return; }
                // Each object's Copy result, not the object itself, is what gets serialized, and
                // objects that refuse copying are left out.
                var v = ((IEnumerable)mdl.SelectedItems).OfType<ICopyPaste>().Where(o => o.CanCopy()).Select(o => o.Copy());
                Clipboard.SetData(MESSAGING_CLIENT_COPY_DATA, CopyHelper.ToXml(v));
            }
        }
        /// <summary>
        /// Pastes the clipboard content into every selected target that accepts it.
        /// </summary>
        private class PasteCommand : CommandModel
        {

            public PasteCommand(IViewModel mdl)
                : base(mdl) {}

            public override RoutedCommand Command
            {
                get { return ApplicationCommands.Paste; }
            }

            /// <summary>
            /// The clipboard XML is deserialized on every CanExecute query, and the command is
            /// enabled when at least one target and copied object pair passes CanPaste.
            /// </summary>
            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                e.CanExecute = false;
                if (Clipboard.GetData(MESSAGING_CLIENT_COPY_DATA) != null)
                {

                    var copy = CopyHelper.FromXml((string)Clipboard.GetData(MESSAGING_CLIENT_COPY_DATA));
                    object selected = mdl.SelectedItem;
                    // Builds the cross product of selection and clipboard objects; with 2 selected
                    // targets and 3 copied objects, 6 pairs are tested. Cast throws if a selected
                    // item lacks ICopyPaste.
                    var result = ((IEnumerable)mdl.SelectedItems).Cast<ICopyPaste>().SelectMany(i => copy.Cast<IRalrovoSerializable>(), (i, cp) => new { i, cp })
                        .Where(o => o.i.CanPaste(o.cp)).Select(s => s.i);
                    e.CanExecute = (result.Count() > 0);
                }
            }
            /// <summary>
            /// The transaction is opened before the clipboard check, so an empty clipboard still
            /// produces an empty Push and Pop pair.
            /// </summary>
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                ((DataModelBase)mdl.Configuration).Context.PushTransaction();
                if (Clipboard.GetData(MESSAGING_CLIENT_COPY_DATA) != null)
                {
                    var copy = CopyHelper.FromXml((string)Clipboard.GetData(MESSAGING_CLIENT_COPY_DATA));
                    object selected = mdl.SelectedItem;

                    // Pairs accepted by CanPaste are grouped by target, giving each target the
                    // list of copied objects it accepts.
                    foreach (var group in ((IEnumerable)mdl.SelectedItems).Cast<ICopyPaste>().SelectMany(i => copy.Cast<IRalrovoSerializable>(), (i, cp) => new { i, cp })
                        .Where(o => o.i.CanPaste(o.cp)).GroupBy(o => o.i, o => o.cp))
                    {
                        // Each group goes through another XML round trip, so every target receives
                        // its own freshly deserialized instances; pasting one copied object into
                        // two targets creates two separate objects.
                        foreach (var content in CopyHelper.FromXml(CopyHelper.ToXml(group)))
                            group.Key.Paste(content);

                   }
                }
                ((DataModelBase)mdl.Configuration).Context.PopTransaction();

            }

        }
        /// <summary>
        /// Deletes every selected object that implements IDeletable and allows deletion.
        /// </summary>
        private class DeleteCommand : CommandModel
        {
            public DeleteCommand(IViewModel mdl)
                : base(mdl){}

            public override RoutedCommand Command
            {
                get { return ApplicationCommands.Delete; }
            }

            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                if (mdl.SelectedItems == null) { e.CanExecute = false; return; }
                // Enabled if any selected object reports CanDelete; a null selection disables the
                // command.
                e.CanExecute = ((IEnumerable)mdl.SelectedItems).OfType<IDeletable>().Any(obj => obj.CanDelete());
            }

            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                ((DataModelBase)mdl.Configuration).Context.PushTransaction();
                if (mdl.SelectedItems == null) { return; }
                // ToArray takes the full list before the first Delete, so changes that deleting
                // makes to SelectedItems cannot disturb the enumeration.
                foreach (var o in ((IEnumerable)mdl.SelectedItems).OfType<IDeletable>().Where(o => o.CanDelete()).ToArray())
                {
                    o.Delete();
                }
                ((DataModelBase)mdl.Configuration).Context.PopTransaction();




            }
        }
        /// <summary>
        /// Combines Copy and Delete so that what is removed is first placed on the clipboard.
        /// </summary>
        private class CutCommand : CommandModel
        {

            public CutCommand(IViewModel mdl)
                : base(mdl){}

            public override RoutedCommand Command
            {
                get { return ApplicationCommands.Cut; }
            }

            /// <summary>
            /// Both checks write into the same event args, so each result is captured before the
            /// next call overwrites it.
            /// </summary>
            public override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = (ConfigurationView)target;
                bool canexec = true;
                // Example: if Copy's check yields true and Delete's yields false, canexec ends
                // false and Cut stays disabled.
                mdl.Copy.OnCanExecute(sender, e, target);
                canexec = canexec && e.CanExecute;
                mdl.Delete.OnCanExecute(sender, e, target);
                canexec = canexec && e.CanExecute;
                e.CanExecute = canexec;

            }

            /// <summary>
            /// Copy runs before Delete so the objects are serialized while they still exist;
            /// Delete's own Push and Pop pair nests inside this one.
            /// </summary>
            public override void OnExecute(object sender, ExecutedRoutedEventArgs e, RALROVO.DataModel.ICommandable target)
            {
                var mdl = target as ConfigurationView;
                ((DataModelBase)mdl.Configuration).Context.PushTransaction();
                mdl.Copy.OnExecute(sender, e, target);
                mdl.Delete.OnExecute(sender, e, target);
                ((DataModelBase)mdl.Configuration).Context.PopTransaction();
            }
        }
    }
}
