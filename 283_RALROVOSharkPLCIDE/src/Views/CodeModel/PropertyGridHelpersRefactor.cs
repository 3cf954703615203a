/*
 * Supplies the property-grid entry for a variable's instance initial value and turns edits into
 * refactorings. The setter collects edits in a static map of all selectable variables and acts
 * only once every one of them has received the value. It then expands array ancestors on the UI
 * context, groups the variables by their parent-or-self root, computes one initial-value string
 * per root and invokes a single compound Refactor command. If any root is not fully expanded, a
 * notification is shown instead and nothing is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
    /// <summary>
    /// Helpers for property grid manipulation
    /// </summary>
    public static class PropertyGridHelpersRefactor
    {
        /// <summary>
        /// Key under which the property is registered with the grid.
        /// </summary>
        public const string InstanceInitialValuePropertyKey = @"Temporary.InstanceInitialValue";

        /// <summary>
        /// Shared between setter calls: each selectable variable maps to whether the setter has
        /// been called for it in the current batch.
        /// </summary>
        private static Dictionary<VariableModel, bool> m_VariableToProcess = new Dictionary<VariableModel, bool>();

        /// <summary>
        /// Returns a property for the initial value of the model.
        /// </summary>
        /// <param name="variableModel"></param>
        /// <returns></returns>
        public static PropertyDefinitionBase GetCreateInstanceInitialValueProperty(VariableModel variableModel)
        {
            var variableType = variableModel.Type;

            var baseType = BackendHelpers.GetTypeBaseType(variableType as Type);

            // A type with no resolvable base type gets no property.
            if (baseType == null)
            {
                return null;
            }

            return GetCreateInstanceInitialValueProperty(baseType);
        }

        /// <summary>
        /// Returns a property for the initial value of the model.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static PropertyDefinitionBase GetCreateInstanceInitialValueProperty(Type type)
        {
            return PropertyGridHelpers.GetCreateSTValueProperty(InstanceInitialValuePropertyKey, type, _fd => _fd.GetInstanceInitialValue(),
                (_fd, _value) =>
                {
                    // An edit for a variable missing from the map discards the old batch; the map
                    // is rebuilt just below.
                    if (!m_VariableToProcess.ContainsKey(_fd))
                    {
                        m_VariableToProcess.Clear();
                    }
                    
                    if (m_VariableToProcess.Count == 0)
                    {
                        var globalLookup = GlobalContext.LookupManager.GlobalLookup;
                        // Every VariableModel in the "ISelectable" global lookup starts as not yet
                        // set.
                        m_VariableToProcess.AddRange(globalLookup["ISelectable"].OfType<VariableModel>().Select(x => new KeyValuePair<VariableModel, bool>(x, false)));
                    }

                    if (m_VariableToProcess.ContainsKey(_fd))
                    {
                        // A variable that is not selectable is never marked, so by itself it
                        // cannot complete a batch.
                        m_VariableToProcess[_fd] = true;
                    }

                    // Example: with selectable A, B and C, the calls for A and B return here; the
                    // call for C finds none unset and goes on.
                    if (m_VariableToProcess.Any(x=>x.Value == false) || m_VariableToProcess.Count == 0)
                    {
                        return;    
                    }

                    // Deferred query of all distinct array-typed ancestors (parent upward); it is
                    // enumerated in the posted callback before the map is cleared.
                    var arrayParents = m_VariableToProcess.SelectMany(x => VariableModel.GetParentsAndSelf(x.Key.Parent).ToArray()).OfType<VariableModel>().Where(x => x.Type is ArrayType).Distinct();

                    var initialValueResolver = new InitialValueResolver();

                    var uiContext = GlobalContext.UIContext;

                    // The rest runs later on the UI context; the setter returns immediately.
                    uiContext.Post(_ =>
                    {
                        foreach (var ak in arrayParents)
                        {
                            // Expands array ancestors so their element models exist for the
                            // initial-value building below.
                            ValueHelpers.ExpandAllChildren(ak);
                        }

                        bool isNotFullyExpanded = false;
                        var refactors = new Dictionary<VariableModel, string>();


                        var refactorsFromArrays = GetCommonRoots();

                        foreach (var commonRoot in refactorsFromArrays)
                        {
                            // If any member differs from its own root, the root's whole initial
                            // value is rebuilt as a composite; otherwise the new value is used
                            // directly.
                            if (commonRoot.Value.Any(x => x != x.VariableModelParentOrSelf))
                            {
                                bool rootNotFullyExpanded;
                                refactors.Add(commonRoot.Key,
                                    InitialValueCreator.CreateInitialValue(initialValueResolver, commonRoot.Key,
                                        varModel => commonRoot.Value.Contains(varModel) ? _value : varModel.GetInstanceInitialValue(),
                                        (varModel, typeOfValue, valModel, isArrayPoint) =>
                                        {
                                            bool isValidPath = true;

                                            string valueOrDefault = valModel;
                                            // An empty value makes the path invalid, except for an
                                            // array element, which gets its type's default from
                                            // the resolver.
                                            if (string.IsNullOrEmpty(valModel) && !isArrayPoint)
                                            {
                                                isValidPath = false;
                                            }

                                            if (isArrayPoint && string.IsNullOrEmpty(valModel))
                                            {
                                                valueOrDefault = initialValueResolver.GetInitialValue(typeOfValue).ToString();
                                            }

                                            return (isValidPath, valueOrDefault);
                                        },
                                        (typeOfValue, valModel, initVal) =>
                                        {
                                            // This callback returns false for every input.
                                            return false;
                                        }, var => true,
                                        (varModel, typeOfValue) =>
                                        {
                                            // Descends only into ancestors of selected variables;
                                            // an array ancestor qualifies only when the new value
                                            // is non-empty or one of its children already has an
                                            // initial value.
                                            if (!commonRoot.Value.Contains(varModel))
                                            {
                                                var isChildren = commonRoot.Value.Any(x => VariableModel.GetParentsAndSelf(x.Parent).ToArray().Contains(varModel));
                                                if (isChildren && typeOfValue is ArrayType)
                                                {
                                                    if (!String.IsNullOrEmpty(_value))
                                                    {
                                                        return true;
                                                    }
                                                    return varModel.Children.OfType<VariableModel>().Any(x=> !String.IsNullOrEmpty(x.GetInstanceInitialValue()));
                                                }
                                                return isChildren;
                                            }
                                            return false;
                                        },
                                        true, out rootNotFullyExpanded));
                                // One root not fully expanded is enough to abort the whole batch
                                // below.
                                isNotFullyExpanded |= rootNotFullyExpanded;
                            }
                            else
                            {
                                refactors.Add(commonRoot.Key, _value);
                            }
                        }

                        // Cleared before the abort check, so an aborted batch starts over with the
                        // next edit.
                        m_VariableToProcess.Clear();

                        var compoundRefactorChunk = new CompoundRefactorChunk()
                        {
                            Children = refactors.Select(x => new VariableRefactorChunk()
                            { Original = x.Key.VariableParentOrSelf.GetRef(), InitVal = x.Value } as RefactorChunk).ToList()
                        };

                        if (isNotFullyExpanded)
                        {
                            DialogLogicExtension.Show(new NotificationDialog(GT._("Some of the selected variables are not fully expanded. Please use the 'Show Variable Collection' command before or expand variables manually."),
                                    GT._("The Make initial value command can not continue."), null), GT._("Make initial value"), _ => { }, null);

                            return;
                        }

                        // All roots go through one command invocation, and its result is not
                        // awaited here.
                        RefactorCommands.Refactor.InvokeIfCan(compoundRefactorChunk);
                        
                    }, null);
                }); 
        }

        /// <summary>
        /// Groups the collected variables by VariableModelParentOrSelf: for example, elements A[0]
        /// and A[1] under root A give {A: [A[0], A[1]]}, and a variable that is its own root forms
        /// a one-member group.
        /// </summary>
        private static Dictionary<VariableModel, List<VariableModel>> GetCommonRoots()
        {
            var resDict = new Dictionary<VariableModel, List<VariableModel>>();

            foreach (var variableModel in m_VariableToProcess.Keys)
            {
                var parentOrSelf = variableModel.VariableModelParentOrSelf;

                if (resDict.ContainsKey(parentOrSelf))
                {
                    resDict[parentOrSelf].Add(variableModel);
                }
                else
                {
                    resDict.Add(parentOrSelf, new List<VariableModel>(){variableModel});
                }
            }


            return resDict;
        }
    }
}
