using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using RALROVO.SharkPLC.IDE.Views.TerminalEditor;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using MessageBoxButton = RALROVO.Controls.Wpf.MessageBoxButton;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// This class defines HMI editor specific commands and its command implementations.
    /// </summary>
    /// <remarks>
    /// Other command definitions in <see cref="BaseCommandImpl"/> are applicable for the HMI and
    /// therefore referenced from there.
    /// </remarks>
    public static class BaseCommandsImplHmiBase
    {
        /// <summary>
        /// The property key that specifies whether templates are being used on an HMI (currently or in the future).
        /// </summary>
        public const string DeleteContractTemplateIsHmiUsed = "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate";

        /// <summary>
        /// The property key that specifies whether user groups are being used on an HMI (currently or in the future).
        /// </summary>
        public const string DeleteContractUserGroupIsHmiUsed = "RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.UserGroup";

        /// <summary>
        /// Defines the implementation of the <see cref="ApplicationCommands.Delete"/>
        /// command in the HMI Editor.
        /// </summary>
        /// <remarks>
        /// This implementation shows a warning dialog, instead of the default confirmation dialog.
        /// </remarks>
        [CommandImplementation]
        static ICommand m_DeleteCommandImplementation =
            CommandFactory.CreateCompound<IDeletable>(
                "ISelectable",
                BaseCommands.Delete,
                new ContractCommandPartColl<IDeletable, object>
                {
                    RC.When(DeleteCommandContract.TargetsDetermined),
                    DeleteCommandContract.OperationChecked,
                    (IEnumerable<IDeletable> x, Object parameter) =>
                    {
                        // Every affected template name is collected from the delete data under the
                        // shared key, with duplicates removed so each name is listed once.
                        var templates =
                            DeleteCommandContract
                                .GetDeleteData<object>(DeleteContractTemplateIsHmiUsed)
                                .OfType<string>()
                                .Distinct()
                                .ToList();
                        // When no template in use is reported, the delete proceeds without this
                        // dialog.
                        if (templates.Any())
                        {
                            string addText = String.Empty;
                            foreach (string templateName in templates)
                            {
                                // Lines are separated only between entries, so the text has no
                                // leading or trailing newline.
                                if (!String.IsNullOrEmpty(addText))
                                {
                                    addText += Environment.NewLine;
                                }

                                // Panels using a template are stored under the shared key extended
                                // by the template name; e.g. template "A" used by panels P1 and P2
                                // gives the line "A: P1, P2".
                                List<string> hmiUsingTemplate =
                                    DeleteCommandContract.GetDeleteData<object>("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.HmiTemplate." + templateName)
                                        .OfType<string>()
                                        .Distinct()
                                        .ToList();
                                addText += String.Format("{0}: {1}", templateName,
                                                                     String.Join(", ", hmiUsingTemplate));
                            }

                            bool? dialogResult = MessageBox.Show(SH.Format(GT._("Templates that you are trying to delete are being used.{1}{0}{1}Are you sure that you want to delete those templates?"), addText, Environment.NewLine), GT._("Delete HMI Templates"), MessageBoxButton.YesNo);
                            // Closing the dialog without an answer counts as No and cancels the
                            // whole delete.
                            if ((dialogResult == null) || (dialogResult.Value == false))
                            {
                                DeleteCommandContract.DenyOperation();
                            }
                        }
                    }
                },
                ((x, parameter) => true)
            );

        /// <summary>
        /// Defines the implementation of the <see cref="ApplicationCommands.Delete"/>
        /// command in the HMI Editor.
        /// </summary>
        /// <remarks>
        /// This implementation shows a warning dialog, instead of the default confirmation dialog.
        /// </remarks>
        [CommandImplementation]
        static ICommand m_DeleteCommandImplementation2 =
            CommandFactory.CreateCompound<IDeletable>(
                "ISelectable",
                BaseCommands.Delete,
                new ContractCommandPartColl<IDeletable, object>
                {
                    RC.When(DeleteCommandContract.TargetsDetermined),
                    DeleteCommandContract.OperationChecked,
                    (IEnumerable<IDeletable> x, Object parameter) =>
                    {
                        // Same flow as the template check above, for user groups used by panels.
                        var userGroups =
                            DeleteCommandContract
                                .GetDeleteData<object>(DeleteContractUserGroupIsHmiUsed)
                                .OfType<string>()
                                .Distinct()
                                .ToList();
                        if (userGroups.Any())
                        {
                            string addText = String.Empty;
                            foreach (string userGroup in userGroups)
                            {
                                if (!String.IsNullOrEmpty(addText))
                                {
                                    addText += Environment.NewLine;
                                }

                                // Panels using a user group are stored under the shared key
                                // extended by the group name, listed once each.
                                List<string> hmiUsingUserGroup =
                                    DeleteCommandContract.GetDeleteData<object>("RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HmiUsed.UserGroup." + userGroup)
                                        .OfType<string>()
                                        .Distinct()
                                        .ToList();
                                addText += String.Format("{0}: {1}", userGroup,
                                                                     String.Join(", ", hmiUsingUserGroup));
                            }

                            bool? dialogResult = MessageBox.Show(SH.Format(GT._("User Groups that you are trying to delete are being used.{1}{0}{1}Are you sure that you want to delete those groups?"), addText, Environment.NewLine), GT._("Delete User Groups"), MessageBoxButton.YesNo);
                            // Any answer but Yes, including closing the dialog, cancels the
                            // delete.
                            if ((dialogResult == null) || (dialogResult.Value == false))
                            {
                                DeleteCommandContract.DenyOperation();
                            }
                        }
                    }
                },
                ((x, parameter) => true)
            );



        /// <summary>
        /// If set to true a solution explorer action is emulated upon execution of GoTo actions on
        /// <see cref="BaseCommands.GoTo"/> over <see cref="CommonTraceEntryContent"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property defines if the groups editor should be opened for an navigation item of the
        /// type <see cref="CommonTraceEntryContent"/>.
        /// </para> 
        /// <para>
        /// This property is located at the configuration, instead of the item since terminal items are immutable;
        /// the GUID from <see cref="Item.GetConfiguration"/> is stored at the descriptor for navigation purposes,
        /// therefore it is significantly easier navigating using the configuration from
        /// <see cref="Item.GetConfiguration"/> instead of the item.
        /// </para>
        /// </remarks>
        [ItemDefinition]
        [Definition(typeof(CommonTraceEntryContent))]
        public readonly static PropertyDefinitionBase<bool>
        OpenGroupsEditor =
            PropertyDefinitions.DefineSimple<bool>(
                "Hmi.Base.BaseCommands.GoTo.GroupsEditor",
                false,
                flags: PropertyFlags.AdjustBehavior
            );


        /// <summary>
        /// If set to true a solution explorer action is emulated upon execution of GoTo actions on
        /// <see cref="BaseCommands.GoTo"/> over <see cref="CommonTraceEntryContent"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property defines if the user rights editor should be opened for an navigation item of the
        /// type <see cref="CommonTraceEntryContent"/>.
        /// </para> 
        /// <para>
        /// This property is located at the configuration, instead of the item since terminal items are immutable;
        /// the GUID from <see cref="Item.GetConfiguration"/> is stored at the descriptor for navigation purposes,
        /// therefore it is significantly easier navigating using the configuration from
        /// <see cref="Item.GetConfiguration"/> instead of the item.
        /// </para>
        /// </remarks>
        [ItemDefinition]
        [Definition(typeof(CommonTraceEntryContent))]
        public readonly static PropertyDefinitionBase<bool>
        OpenUserRightsEditor =
            PropertyDefinitions.DefineSimple<bool>(
                "Hmi.Base.BaseCommands.GoTo.UserRightsEditor",
                false,
                flags: PropertyFlags.AdjustBehavior
            );

        /// <summary>
        /// Define the implementation of the <see cref="BaseCommands.GoTo"/>
        /// command for <see cref="CommonTraceEntryContent"/>.
        /// </summary>
        [CommandImplementation]
        static ICommand m_GoToCommandImplementation =
            new RoutedCommandModel<CommonTraceEntryContent>(
                BaseCommands.GoTo,
                async (trace) =>
                {
                    // Navigation happens only for terminal and controller items, and only when one
                    // of the two GoTo flags is set; the groups editor takes precedence when both
                    // are.
                    var item = trace.Item as Item;

                    if (item.IsAnyItemOf("terminal", "controller"))
                    {
                        if (OpenGroupsEditor.Get(trace))
                        {
                            // GoTo command was triggered; opening the groups editor

                            await item.Invoke(SolutionItemCommands.OpenEditor);
                            // The editor is opened first and awaited, so that it exists when the
                            // tab is switched.
                            SwitchDeviceEditorTab<GroupsEditor>(OpenEditorCommandContract.TryGetEditor(item));
                        }
                        else if (OpenUserRightsEditor.Get(trace))
                        {
                            // GoTo command was triggered; opening the user rights editor

                            await item.Invoke(SolutionItemCommands.OpenEditor);
                            SwitchDeviceEditorTab<UserRightsEditor>(OpenEditorCommandContract.TryGetEditor(item));

                        }

                    }
                },
                m_ => SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate(m_)
            );



        #region Helper methods

        /// <summary>
        /// Returns the items targeted by the current delete operation together with all their descendants.
        /// </summary>
        public static IEnumerable<Item>
        GetRemovedItems()
        {
            var removedItems = DeleteCommandContract.GetUnwrappedTargets().OfType<Item>().ToList();
            // With no targets the empty list is returned without walking any children.
            if (removedItems.Count == 0)
                return removedItems;

            // The targets come first, followed by their descendants in depth-first order; a child
            // that is itself a target appears twice.
            return removedItems.Concat(removedItems.SelectMany(GetFlatChildren));
        }

        /// <summary>
        /// Lists the stored values of a property, one per configuration for aggregable properties,
        /// or a single direct value otherwise.
        /// </summary>
        public static IEnumerable<ConfiguredValue>
        GetAggregablePropertyValues(
          PropertyDefinitionBase prop, Object target
        )
        {
            // The implementing property is resolved first so the key and the aggregable check use
            // it; when there is none, the given property is used as is.
            prop = prop.GetImplementingPropertyFor(prop) ?? prop;

            if ((prop is IAggregablePropertyDefinition))
            {
                var key = prop.GetPropertyKey(target);
                // Every configuration registered in the global lookup is scanned, and only those
                // whose backstore holds the key yield a value, so an unset property yields an
                // empty sequence.
                var globalConfigurations = ApplicationModel.Infrastructure.GlobalContext.LookupManager.GlobalLookup["configuration"].OfType<Item>();

                foreach (Item g in globalConfigurations)
                {
                    object data;
                    if (g.GetConfigurationBackstore().TryGetValue(key, out data))
                    {
                        yield return new ConfiguredValue {
                            Configuration = g,
                            Value = data
                        };
                    }
                }
            }
            else
            {
                // A non-aggregable property yields exactly one entry with a null configuration,
                // holding the value read directly from the target.
                yield return new ConfiguredValue {
                    Configuration = null,
                    Value = prop.Get(target)
                };
            }
        }

        /// <summary>
        /// Removes a property value from one configuration's backstore and records an undo item
        /// that restores it, or unsets the value directly when per-configuration storage does not
        /// apply.
        /// </summary>
        public static void
        ClearAggregablePropertyValue(
          PropertyDefinitionBase prop, Object target, Item configuration
        )
        {
            prop = prop.GetImplementingPropertyFor(prop) ?? prop;

            // Per-configuration clearing applies only when both a configuration is given and the
            // property is aggregable; otherwise the else branch runs.
            if ((configuration != null) && (prop is IAggregablePropertyDefinition))
            {
                var key = prop.GetPropertyKey(target);
                var context = target.GetContext();
                var backstore = configuration.GetConfigurationBackstore();
                // Remove returns the change record; a null record or PreviousValuePresent false
                // means the key held no value, so nothing is recorded for undo.
                var defChange = (NotifyDictionaryChangedEventArgs<PropertyKey, Object>)backstore.Remove(key);

                if ((defChange != null) && defChange.PreviousValuePresent && (context != null))
                {
                    // A document context that supports undo transactions is asked to treat the
                    // change as part of a transaction before the undo item is added.
                    if (context is ApplicationModel.IUndoTransactionDocumentContext)
                    {
                        (context as ApplicationModel.IUndoTransactionDocumentContext).TransactionTreatment();
                    }

                    // The configuration is held through a reference rather than directly, so undo
                    // and redo do nothing once the reference no longer yields an element.
                    var confRef = configuration.GetRef();
                    // The removed value is captured now so that undo can write back exactly what
                    // was stored before the clear.
                    var originalValue = defChange._PreviousValue;

                    context.UndoManager.AddUndoItem(new RALROVO.Core.UndoRedo.DelegatedUndoItem(
                        () => {
                          var conf = confRef.Element;
                          if (conf != null)
                          {
                              var backstore_ = conf.GetConfigurationBackstore();
                              backstore_.Set(key, originalValue);
                          }
                        },
                        () => {
                          var conf = confRef.Element;
                          if (conf != null)
                          {
                              var backstore_ = conf.GetConfigurationBackstore();
                              backstore_.Remove(key);
                          }
                        }
                    ));
                }
            }
            else
            {
                // Non-aggregable properties, or calls with no configuration, reset the value on
                // the target itself through the unset marker instead of touching any configuration
                // backstore.
                prop.Set(target, PropertyDefinitionBase.UnsetValue);
            }
        }


        /// <summary>
        /// Yields all descendants depth-first, each child before its own children; a null item
        /// yields nothing.
        /// </summary>
        public static IEnumerable<Item>
        GetFlatChildren(Item item)
        {
            if ((item != null))
                foreach (var child in ((TreeModel)item).Children.OfType<Item>())
                {
                    yield return child;

                    foreach (var c in GetFlatChildren(child))
                        yield return c;
                }
        }

        /// <summary>
        /// Selects the first view of type T in a terminal or controller editor; other editors, a
        /// null editor or a missing tab are ignored.
        /// </summary>
        static void
        SwitchDeviceEditorTab<T>(IViewModel editor)
        {
            if(editor as TerminalEditor  != null)
            {
                var tabToBeSelected = ((TerminalEditor)editor).AllViews.FirstOrDefault(v => v is T);
                // IsSelected is set to false and then true, so the change is raised even when the
                // tab is already selected.
                if(tabToBeSelected != null && tabToBeSelected is ISelectable)
                {
                    ((ISelectable)tabToBeSelected).IsSelected = false;
                    ((ISelectable)tabToBeSelected).IsSelected = true;
                }
            }
            if(editor as ControllerEditor != null)
            {
                var tabToBeSelected = ((ControllerEditor)editor).EditorViews.FirstOrDefault(v => v is T);
                if(tabToBeSelected != null && tabToBeSelected is ISelectable)
                {
                    ((ISelectable)tabToBeSelected).IsSelected = false;
                    ((ISelectable)tabToBeSelected).IsSelected = true;
                }
            }
        }

        #endregion Helper methods

        /// <summary>
        /// A property value together with the configuration it is stored in.
        /// </summary>
        public struct ConfiguredValue
        {
            /// <summary>
            /// Null when the value was read directly from the target rather than from a
            /// configuration backstore.
            /// </summary>
            public Item Configuration;
            public object Value;
        }
    }
}
