/*
 * Implements the callbacks behind solution-item commands: opening an editor for an item, and
 * adding controllers, terminals, data sources, channels, saved-variable collections, devices,
 * deploy profiles and data points. Most add commands are split in two steps. A synchronous
 * callback creates the item, gives it a name that does not collide with the target's children, and
 * stores it through AddCommandContract on the target. A matching Async callback reads that stored
 * result back and attaches it to the target's Children, and most of those async steps return early
 * when the current command has been cancelled. Items created under a configuration are built
 * inside a property backing-store transaction, with a temporarily switched active configuration
 * that is restored before the result is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.Compiler;
using STLib = RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static partial class SolutionItemCommandImpl
    {
        /// <summary>
        /// Works on the item's document, or on the item itself when GetDocument returns null. An
        /// already open editor is reused only if its Document is that document and its ViewKey is
        /// "editor". Otherwise a new view is opened in the "Documents" area, and either way the
        /// view is recorded on the item through OpenEditorCommandContract.SetEditor.
        /// </summary>
        private static void OpenEditorCallback(Document.Item x, object par)
        {
            var document = x.GetDocument() ?? x;
            var editor = GlobalContext.LookupManager.GlobalLookup["editor"].ToArray().OfType<Editor>().Where(edt => edt.Document == document && edt.ViewKey == "editor").FirstOrDefault();
            if (editor == null)
            {
                // An item carrying a load exception gets a DocumentLoadExceptionView instead of
                // the regular editor view, so a document that failed to load can still be opened.
                var view = document.Get(ItemProperties.LoadExceptionProperty) == null ? ViewsManager.GetView("editor", document) : new DocumentLoadExceptionView(document);
                OpenEditorCommandContract.SetEditor(x, view);
                Editor.Open(view, document, "Documents", "editor");

                // Activation is posted to the UI context, so it runs after Editor.Open has
                // returned. Setting IsActive to false and then true guarantees a change to true
                // even when the view already reports itself active.
                GlobalContext.UIContext.Post(_ =>
                {
                    if (view is IActivable)
                    {
                        var actor = view as IActivable;
                        actor.IsActive = false;
                        actor.IsActive = true;
                    }
                }, null);
            }
            else
            {
                // The existing editor path records the editor's ViewModel rather than the editor
                // itself, and re-activates it right away instead of posting.
                OpenEditorCommandContract.SetEditor(x, editor.ViewModel);
                if (editor.ViewModel is IActivable)
                {
                    var actor = editor.ViewModel as IActivable;
                    actor.IsActive = false;
                    actor.IsActive = true;
                }
            }
        }

        /// <summary>
        /// The open command is only offered for items whose SupportsEditProperty is true.
        /// </summary>
        private static bool OpenEditorPredicate(Document.Item x, object par)
        {
            return ItemProperties.SupportsEditProperty.Get(x);
        }

        /// <summary>
        /// Only creates and names the controller, with "PLC" as the base name, and stores it as the
        /// command result. It is not attached to x here; AddControllerCallbackAsync does that.
        /// </summary>
        private static void AddControllerCallback(Document.Item x, object par)
        {
            var controller = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("controller", ItemProperties.NameProperty, "PLC");
            var name = SolutionRules.DetermineNonCollidingNewName(controller, x, "PLC");
            controller.SetName(name);
            AddCommandContract.SetResult(x, controller);
        }

        private static void AddControllerCallbackAsync(Document.Item x, object par)
        {
            // On cancellation the controller stored by AddControllerCallback is never attached to
            // the solution.
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            {
                return;
            }
            var controller = AddCommandContract.TryGetResult<Document.Item>(x);

            x.Children.Add(controller);

            // Each newly attached controller also gets a saved-variables group with a localized
            // name. It is added only when instantiating the prototype yields an object, and only
            // after the controller itself is already in x's children.
            var firmware = Document.FactoryPrototype.Create("savedvarsgroup", ItemProperties.NameProperty, GT._("Saved Variables")).Instantiate<Document.Item>(null, null);
            if (firmware != null)
            {
                controller.Children.Add(firmware);
            }
        }

        private static void AddTerminalCallback(Document.Item x, object par)
        {
            // The terminal is created and named with the root configuration active, and the
            // previous configuration is restored before the result is stored. All of this happens
            // inside one backing-store transaction.
            using (Document.PropertyBackingStore.Current.CreateTransaction())
            {
                var origConfig = ConfigurationHelpers.SetRootConfigurationAsActive();

                var controller = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("terminal", ItemProperties.NameProperty, "Terminal");
                var name = SolutionRules.DetermineNonCollidingNewName(controller, x, "Terminal");
                controller.SetName(name);

                ConfigurationHelpers.RestoreBackedUpConfiguration(origConfig);

                AddCommandContract.SetResult(x, controller);
            }
        }

        private static void AddTerminalCallbackAsync(Document.Item x, object par)
        {
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            {
                return;
            }
            var terminal = AddCommandContract.TryGetResult<Document.Item>(x);

            x.Children.Add(terminal);
            // Once attached, a new terminal receives its first channel through the
            // AddTerminalChannel command, but only if that command can be invoked on it.
            if (terminal.CanInvoke(SolutionItemCommands.AddTerminalChannel))
            {
                terminal.Invoke(SolutionItemCommands.AddTerminalChannel);
            }
        }

        /// <summary>
        /// Follows the same create-and-name-only pattern as AddControllerCallback, with "Data
        /// Source" as the base name; attaching is left to AddDataSourceCallbackAsync.
        /// </summary>
        private static void AddDataSourceCallback(Document.Item x, object par)
        {
            var controller = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("dataSource", ItemProperties.NameProperty, "Data Source");
            var name = SolutionRules.DetermineNonCollidingNewName(controller, x, "Data Source");
            controller.SetName(name);
            AddCommandContract.SetResult(x, controller);
        }

        private static void AddDataSourceCallbackAsync(Document.Item x, object par)
        {
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            {
                return;
            }
            var dataSource = AddCommandContract.TryGetResult<Document.Item>(x);

                x.Children.Add(dataSource);
        }

        /// <summary>
        /// Unlike the controller and terminal callbacks, this one attaches the new channel to x
        /// right away and also stores it as the command result.
        /// </summary>
        private static void AddChannelCallback(Document.Item x, object par)
        {
            using (Document.PropertyBackingStore.Current.CreateTransaction())
            {
                var origConfig = ConfigurationHelpers.SetRootConfigurationAsActive();

                var newItem = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("channel", ItemProperties.NameProperty, "channel");
                var name = SolutionRules.DetermineNonCollidingNewName(newItem, x, "channel");
                newItem.SetName(name);

                ConfigurationHelpers.RestoreBackedUpConfiguration(origConfig);

                x.Children.Add(newItem);

                AddCommandContract.SetResult(x, newItem);
            }
        }

        /// <summary>
        /// Public, unlike the other callbacks here. It creates a "terminalChannel" under x with the
        /// root configuration active, attaches it and stores it as the result.
        /// </summary>
        public static void AddTerminalChannelCallback(Document.Item x, object par)
        {
            using (Document.PropertyBackingStore.Current.CreateTransaction())
            {
                var origConfig = ConfigurationHelpers.SetRootConfigurationAsActive();

                var newItem = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("terminalChannel", ItemProperties.NameProperty, "terminalChannel");
                var name = SolutionRules.DetermineNonCollidingNewName(newItem, x, "terminalChannel");
                newItem.SetName(name);

                ConfigurationHelpers.RestoreBackedUpConfiguration(origConfig);

                x.Children.Add(newItem);

                AddCommandContract.SetResult(x, newItem);
            }
        }

        private static void AddChannelCallbackAsync(Document.Item x, object par)
        {
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            {
                return;
            }
            var chanel = AddCommandContract.TryGetResult<Document.Item>(x);

            x.Children.Add(chanel);
        }

        /// <summary>
        /// When no result was stored, TryGetResult falls back to an empty array, so AddRange adds
        /// nothing instead of receiving null.
        /// </summary>
        private static void AddItemsCallbackAsync(Document.Item x, object par)
        {
            if (CommandContext.Current.CancelationSource.IsCancellationRequested)
            {
                return;
            }
            var items = AddCommandContract.TryGetResult<Document.Item[]>(x, new Document.Item[0]);
            x.Children.AddRange(items);
        }

        /// <summary>
        /// The base name comes from par when par is a string, and is "vars" otherwise. For example,
        /// par = "retain" makes "retain" the name passed to DetermineNonCollidingNewName. The new
        /// collection is attached immediately and also stored as the result.
        /// </summary>
        private static void AddSavedVarsCollectionCallback(Document.Item x, object par)
        {
            using (Document.PropertyBackingStore.Current.CreateTransaction())
            {
                var origConfig = ConfigurationHelpers.SetRootConfigurationAsActive();

                var defaultName = par != null && par is string ? (string) par : "vars";
                var newItem = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("savedvarscollection", ItemProperties.NameProperty, defaultName);
                var name = SolutionRules.DetermineNonCollidingNewName(newItem, x, defaultName);
                newItem.SetName(name);

                ConfigurationHelpers.RestoreBackedUpConfiguration(origConfig);

                x.Children.Add(newItem);

                AddCommandContract.SetResult(x, newItem);
            }
        }

        /// <summary>
        /// When par is a "device" item it acts as a definition: its name, or its ModelId when the
        /// name is empty, becomes the base name. A prototype is deep-copied and the copy's
        /// PrototypeRef is set to the prototype's id; any other device item is used as is. Without
        /// a definition, a plain "device" item is created. In both cases the configuration for the
        /// channel's LinkProtocol is active only while the item is built.
        /// </summary>
        private static void AddDeviceCallback(Document.Item channel, object par)
        {
            string defName;
            Document.Item newItem;
            using (Document.PropertyBackingStore.Current.CreateTransaction())
            {
                //on extract the name from def folder
                if (par is Document.Item && ((Document.Item) par).TypeId == "device")
                {
                    var orgConfig2 = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, channel);
                    defName = ((Document.Item) par).GetName();
                    if (string.IsNullOrEmpty(defName))
                    {
                        defName = DevicePrototypeProperties.ModelIdProperty.Get(par);
                    }

                    if (DeviceProperties.IsPrototype.Get(par))
                    {
                        newItem = SolutionItemCommandImpl.m_Factory.DeepCopyItem((Document.Item) par);
                        DeviceProperties.PrototypeRef.Set(newItem, DevicePrototypeProperties.PrototypeIdProperty.Get(par));
                    }
                    else //this should never happen
                    {
                        newItem = (Document.Item) par;
                    }

                    ConfigurationHelpers.RestoreBackedUpConfiguration(orgConfig2);
                }
                //no def selected
                else
                {
                    defName = "device";
                    var originalConfiguration = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, channel);
                    newItem = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("device", ItemProperties.NameProperty, "Device");
                    ConfigurationHelpers.RestoreBackedUpConfiguration(originalConfiguration);
                }
            }

            // Naming runs after the transaction has been disposed and against the channel's
            // current children. SetOrOverwriteResult replaces any result stored earlier on the
            // channel.
            var name = SolutionRules.DetermineNonCollidingNewName(newItem, channel, defName);
            newItem.SetName(name);
            AddCommandContract.SetOrOverwriteResult(channel, newItem);
        }

        /// <summary>
        /// Attaches the single device stored by AddDeviceCallback to the channel.
        /// </summary>
        private static void AddDeviceCallbackAsync(Document.Item channel, object par)
        {
            var device = AddCommandContract.TryGetResult<Document.Item>(channel);
            channel.Children.Add(device);
        }

        /// <summary>
        /// Device selection is unavailable on channels whose CommunicationProtocol is the
        /// DummyProtocol key, even when the general item-command rule allows it.
        /// </summary>
        private static bool OpenDeviceSelectionCanExecutePredicate(Document.Item channel, object par) => SolutionRules.ItemCommandCanExecutePredicate(channel, par) && ChannelProperties.CommunicationProtocol.Get(channel) != DummyProtocol.Key;

        /// <summary>
        /// Always allows the command, whatever the channel or parameter.
        /// </summary>
        private static bool OpenDateSelectionExecutePredicate(Document.Item channel, object par)
        {
            return true;
        }

        /// <summary>
        /// The multi-device version of AddDeviceCallback. Each entry of par is turned into a new
        /// item in the same way, and a null or non-device entry yields a fresh default "device".
        /// When par is not an enumerable of items, an empty array is stored as the result.
        /// </summary>
        private static void OpenDieviceDefinitionSelectionCallback(Document.Item channel, object par)
        {
            var newItems = new List<Document.Item>();
            var defNames = new List<string>();
            //on extract the name from def folder
            if (par != null && par is IEnumerable<Document.Item>)
            {
                using (Document.PropertyBackingStore.Current.CreateTransaction())
                {
                    foreach (var dev in par as IEnumerable<Document.Item>)
                    {
                        string defName;
                        Document.Item newItem;
                        if (dev != null && dev.TypeId == "device")
                        {
                            var orgConfig2 = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, channel);
                            defName = dev.GetName();
                            if (string.IsNullOrEmpty(defName))
                            {
                                defName = DevicePrototypeProperties.ModelIdProperty.Get(dev);
                            }

                            if (DeviceProperties.IsPrototype.Get(dev))
                            {
                                newItem = SolutionItemCommandImpl.m_Factory.DeepCopyItem(dev);
                                DeviceProperties.PrototypeRef.Set(newItem, DevicePrototypeProperties.PrototypeIdProperty.Get(dev));
                            }
                            else //this should never happen
                            {
                                newItem = dev;
                            }

                            ConfigurationHelpers.RestoreBackedUpConfiguration(orgConfig2);
                        }
                        //no def selected
                        else
                        {
                            var originalConfiguration = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, channel);
                            newItem = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("device", ItemProperties.NameProperty, "Device");
                            ConfigurationHelpers.RestoreBackedUpConfiguration(originalConfiguration);

                            defName = "device";
                        }

                        // Names are resolved together after the loop, so two selections with the
                        // same name get distinct result names.
                        defNames.Add(defName);
                        newItems.Add(newItem);
                    }

                    // All names are resolved in one call, so names[i] belongs to newItems[i], and
                    // entries sharing a base name still end up with distinct names.
                    var names = SolutionRules.DetermineNonCollidingNewNames(newItems.ToArray(), channel, defNames.ToArray());
                    for (var i = 0; i < newItems.Count; i++)
                    {
                        newItems[i].SetName(names[i]);
                    }
                }
            }

            // Overwrites any result stored earlier on the channel, including with an empty array
            // when nothing was selected.
            AddCommandContract.SetOrOverwriteResult(channel, newItems.ToArray());
        }

        /// <summary>
        /// A missing result is skipped rather than passed on to AddRange.
        /// </summary>
        private static void AddDevicesCallbackAsync(Document.Item channel, object par)
        {
            var items = AddCommandContract.TryGetResult<Document.Item[]>(channel);
            if (items != null)
            {
                channel.Children.AddRange(items);
            }
        }

        /// <summary>
        /// Invoked on a "deploy" item, the profile is added to that item's first "configuration"
        /// child instead; First throws when there is no such child. The profile gets the localized
        /// base name "Profile", is attached immediately and is stored as the result.
        /// </summary>
        private static void AddDeployCallback(Document.Item x, object par)
        {
            if (x.TypeId == "deploy")
            {
                x = x.Children.OfType<Document.Item>().WhereIsItem("configuration").First();
            }

            var name = GT._("Profile");
            var conf = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("configuration", ItemProperties.NameProperty, name);
            name = SolutionRules.DetermineNonCollidingNewName(conf, x, name);
            conf.SetName(name);

            x.Children.Add(conf);

            AddCommandContract.SetResult(x, conf);
        }

        /// <summary>
        /// Same as AddDeployCallback without the redirect from a "deploy" item, so the profile
        /// always goes directly under x.
        /// </summary>
        private static void AddDeployDeviceCallback(Document.Item x, object par)
        {
            var name = GT._("Profile");
            var conf = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("configuration", ItemProperties.NameProperty, name);
            name = SolutionRules.DetermineNonCollidingNewName(conf, x, name);
            conf.SetName(name);

            x.Children.Add(conf);

            AddCommandContract.SetResult(x, conf);
        }

        /// <summary>
        /// Clears the active and active-root flags on every configuration in the global lookup,
        /// outside any transaction. It then takes the reversed ParentsAndSelf sequence, skips items
        /// until the first "configuration", and maps each remaining item to its configuration
        /// backing store. That list replaces the backing-store chain, after which x is marked as
        /// the active root and x plus all its ancestors are marked active.
        /// </summary>
        private static void SetDeployDeviceCallback(Document.Item x, object par)
        {
            foreach (Document.Item config in GlobalContext.LookupManager.GlobalLookup["configuration"])
            {
                config.SetIsActiveConfiguration(false);
                config.SetIsActiveConfigurationRoot(false);
            }
            var backStore = Document.PropertyBackingStore.Current;

            var defaultConfigurationsToActivate = x.ParentsAndSelf().Reverse().OfType<Document.Item>().SkipWhile(y => y.TypeId != "configuration")
                .Select(y => y.GetConfigurationBackstore()).ToArray();
            // Replacing the chain and setting the new flags share one transaction, so the new
            // chain and the active markings are applied together.
            using (backStore.CreateTransaction())
            {
                backStore.ReplaceChain(defaultConfigurationsToActivate);
                x.SetIsActiveConfigurationRoot(true);
                foreach (var xparent in x.ParentsAndSelf().OfType<Document.Item>())
                {
                    xparent.SetIsActiveConfiguration(true);
                }
            }
        }

        /// <summary>
        /// Used when par is not an enumerable of strings, giving a single data point with this base
        /// name.
        /// </summary>
        private static string[] m_DefaultAddDataPointParameter = new string[] { "addr0000_0" };

        /// <summary>
        /// Creates one data point per requested name, each typed as the elementary Bool type with
        /// the Bit communication value type. For example, par = { "a", "b" } creates two items.
        /// Names are made non-colliding together, and the array is stored without being attached;
        /// AddDataPointCallbackAsync attaches it.
        /// </summary>
        private static void AddDataPointCallback(Document.Item x, object par)
        {
            var names = m_DefaultAddDataPointParameter;
            if (par is IEnumerable<string>)
            {
                // An empty string sequence yields a zero-length array, so no data points are
                // created.
                names = (par as IEnumerable<string>).ToArray();
            }

            var newItems = new Document.Item[names.Length];
            for (var i = 0; i < newItems.Length; i++)
            {
                newItems[i] = (Document.Item) SolutionItemCommandImpl.m_Factory.Create("datapoint", ItemProperties.NameProperty, names[i],
                    DataPointProperties.TypeProperty, LibraryElementReference.Create(STLib.ElementaryType.Bool),
                    DataPointProperties.CommValueTypeProperty, RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters.VariableType.Bit);
            }

            var names2 = SolutionRules.DetermineNonCollidingNewNames(newItems, x, names);
            for (var i = 0; i < newItems.Length; i++)
            {
                newItems[i].SetName(names2[i]);
            }

            AddCommandContract.SetResult(x, newItems);
        }

        /// <summary>
        /// Attaches the whole array stored by AddDataPointCallback in a single AddRange.
        /// </summary>
        private static void AddDataPointCallbackAsync(Document.Item x, object par)
        {
            var items = AddCommandContract.TryGetResult<Document.Item[]>(x);
            x.Children.AddRange(items);
        }

        /// <summary>
        /// Data points can always be added, whatever the target item or parameter.
        /// </summary>
        private static bool AddDataPointPredicate(Document.Item x, object par) => true;
    }
}
