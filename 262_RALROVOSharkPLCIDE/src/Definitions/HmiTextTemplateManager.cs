/*
 * Finds HMI text templates among the solution's items and works out LCD length and row limits for
 * the device that a template or menu entry belongs to. Every template query starts from the global
 * lookup's "solution_items", narrows them to "hmi_text_template" items, and then filters by the
 * template's type and by its associated function block, program, controller or terminal reference.
 * The results are lazy LINQ sequences, so they reflect the solution at the moment they are
 * enumerated. Length limits start from the deploy item's HMI parameters, or their defaults, and
 * are then overridden by hardware capability keys of the controller or terminal that
 * TryGetSourceItem reaches by walking up from entries and templates. One lazily created instance
 * is reached through Current, and static subscriptions react to the solution closing and to
 * template items pasted into it.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.Compiler.Utilities;
    using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
    using RALROVO.SharkPLC.IDE.Definitions.Events;
    using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
    using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
    using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.ImageParser;
    using Microsoft.Practices.Composite.Presentation.Events;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// A singleton: the constructor is private, and the only instance comes from m_Current through
    /// Current. The static members work without that instance.
    /// </summary>
    public class HmiTextTemplateManager
    {
        /// <summary>
        /// The subscription is made when the static fields initialise and runs on a background
        /// thread. It checks IsValueCreated first, so closing a solution never creates the instance
        /// just to invalidate it.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable HmiTemplateManager_SolutionClosed = SolutionEvents.SolutionClosedEvent.Subscribe(item => { if (m_Current.IsValueCreated) Current.Invalidate(); }, ThreadOption.BackgroundThread);

        /// <summary>
        /// Runs on the UI thread, and only for added items of type hmi_text_template. When the add
        /// happens while the current command is Paste, the new item's lazy-load flag is set to
        /// false; adds from any other command leave it untouched.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable HmiTemplateManager_SolutionItemAdded = SolutionEvents.ItemAddedEvent.Subscribe(item =>
            {
                if (CommandContext.Current != null && CommandContext.Current.Command == BaseCommands.Paste)
                {
                    HmiTextTemplateItemProperties.UseLazyLoadProperty.Set(item, false);
                }
            }, ThreadOption.UIThread, filter: item => item.IsItem("hmi_text_template"));

        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses thread-safe publication, so background and
        /// UI callers share a single instance.
        /// </summary>
        static readonly Lazy<HmiTextTemplateManager> m_Current = new Lazy<HmiTextTemplateManager>(() => new HmiTextTemplateManager());

        /// <summary>
        /// The row count GetLcdRowCount returns when no preview row count can be read from hardware
        /// capabilities.
        /// </summary>
        const int m_DefaultRowCount = 4;

        public static HmiTextTemplateManager Current { get { return m_Current.Value; } }

        /// <summary>
        /// Reads every template document in the solution and yields each template gadget whose link
        /// targets the reference of searchedTemplate's parent item. This is an iterator, so nothing
        /// runs, and a null argument does not throw, until enumeration starts. Items whose document
        /// is null or not an HmiTextTemplate are skipped.
        /// </summary>
        public IEnumerable<HmiTemplateGadget> GetHmiTemplateGadgetsFromTemplate(HmiTextTemplate searchedTemplate)
        {
            var templateRef = searchedTemplate.ParentItem.GetRef();
            var templateItems = this.GetTemplates();
            foreach(var item in templateItems)
            {
                if (item?.GetDocument() is HmiTextTemplate template)
                {
                    foreach (var element in template.FlatChildren)
                    {
                        // TemplateLink may be null; the null-conditional turns that case into a
                        // non-match instead of an exception.
                        if (element.Gadget is HmiTemplateGadget templateGadget && templateRef.Equals(templateGadget.TemplateLink?.TemplateReference))
                        {
                            yield return templateGadget;
                        }
                    }
                }
            }
        }

        void Invalidate()
        {
            //no cache
        }

        HmiTextTemplateManager()
        {
        }

        /// <summary>
        /// Returns null both for a null gadget and for a gadget that has no HmiTextMenuEntry
        /// parent, so callers cannot tell these cases apart.
        /// </summary>
        public HmiTextMenuEntry GetEntryFromGadget(IHmiTextGadget gadget)
        {
            if(gadget != null && gadget.TryGetParent(out HmiTextMenuEntry entry))
            {
                return entry;
            }
            else
            {
                return null;
            }
        }

        public void OnHmiTemplateDocumentLoadStarted(HmiTextTemplate template)
        {
        }

        /// <summary>
        /// Recursively reduces an entry, template, reference or item to the controller or terminal
        /// item behind it. Example: an entry in a Terminal template goes to the template, then to
        /// AssociatedTerminal, then to the resolved element, which is returned if its TypeId is
        /// "terminal". Function block or program templates, unresolved references, items of other
        /// types and any other object give null.
        /// </summary>
        public static Item TryGetSourceItem(object source)
        {
            switch (source)
            {
                case Item i:
                    {
                        return i.TypeId == "controller" || i.TypeId == "terminal" ? i : null;
                    }
                case ItemReference r:
                    {
                        return r.IsResolved ? TryGetSourceItem(r.Element) : null;
                    }
                case HmiTextTemplate t:
                    {
                        return t.TemplateType == HmiTemplateType.PLC ? TryGetSourceItem(t.AssociatedPlc) : t.TemplateType == HmiTemplateType.Terminal ? TryGetSourceItem(t.AssociatedTerminal) : null;
                    }
                case HmiTextMenuEntry e:
                    {
                        return TryGetSourceItem(e.ParentTemplate);
                    }
            }
            return null;
        }

        /// <summary>
        /// The order of steps matters: the deploy values form the baseline, the hardware capability
        /// values replace each one only when present, and finally the maximum is raised to at least
        /// the warning length. Example: deploy gives error 40 and warning 20, and hwcaps give chars
        /// 24 with no maxchars; the result is max 40 and warning 24. With chars 32 and maxchars 30,
        /// the warning becomes 32 and the max is lifted from 30 to 32.
        /// </summary>
        public static void GetLcdLengths(object target, out int maxLengthLcd, out int warningLcdLength)
        {
            GetLcdLenghtsFromDeploy(out maxLengthLcd, out warningLcdLength);
            var targetItem = TryGetSourceItem(target);
            // When the target resolves to no controller or terminal, the deploy values are
            // returned as they are, without the warning-versus-max alignment below.
            if (targetItem != null)
            {
                var lcdLength = GetLcdLengthFromHwCaps(targetItem, out var maxLength);
                if (maxLength.HasValue)
                {
                    maxLengthLcd = maxLength.Value; //maximala mozna delka je vyplnkem z hwcaps
                }
                if (lcdLength.HasValue)
                {
                    warningLcdLength = lcdLength.Value;
                }
                if (warningLcdLength > maxLengthLcd)
                {
                    maxLengthLcd = warningLcdLength; //deploy je hlavni zdroj informaci, pokud existuje nejaka chyba a WarningLenghtLcd je vetsi nez MaxLength, chyba neni mozna a proto se zarovna MaxLength na WarningLenght
                }
            }
        }

        /// <summary>
        /// Gives exactly the GetLcdLengths result; it forwards the call with no extra handling.
        /// </summary>
        public static void GetMaxAllowedLenghts(object target, out int maxLengthLcd, out int warningLcdLength)
        {
            GetLcdLengths(target, out maxLengthLcd, out warningLcdLength);
        }

        /// <summary>
        /// The return value is the preferred character count from the "chars" key, and maxLength is
        /// set from the "maxchars" key. Each stays null when its key is missing, when target is
        /// null, or when the item has no hardware capabilities. Because -1 is the missing-key
        /// marker, a stored value of -1 also counts as absent.
        /// </summary>
        public static int? GetLcdLengthFromHwCaps(Item target, out int? maxLength)
        {
            maxLength = null;
            if (target == null)
            {
                return null;
            }

            var hwCaps = TerminalProperties.HwCapabilities.Get(target);
            if (hwCaps != null)
            {
                // A missing maxchars key falls back to -1, so the deploy value stays in place
                // unless the file supplies a max length.
                var maxLengthFromFile = hwCaps.TryGetValue("capabilities.hmi.chardisplay.maxchars", -1);
                if (maxLengthFromFile != -1)
                {
                    maxLength = maxLengthFromFile;
                }
                var value = hwCaps.TryGetValue("capabilities.hmi.chardisplay.chars", -1);
                if (value != -1)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: a target that resolves to nothing, or a terminal whose capabilities lack
        /// "previewrows", yields 4.
        /// </summary>
        public static int GetLcdRowCount(object target)
        {
            var count = GetLcdRowCountFromHwCaps(TryGetSourceItem(target));
            return count ?? m_DefaultRowCount;
        }

        /// <summary>
        /// Follows the same pattern as GetLcdLengthFromHwCaps for the "previewrows" key, with -1
        /// again standing for a missing value.
        /// </summary>
        public static int? GetLcdRowCountFromHwCaps(Item target)
        {
            if (target == null)
            {
                return null;
            }

            var hwcaps = TerminalProperties.HwCapabilities.Get(target);
            if (hwcaps != null)
            {
                int value = hwcaps.TryGetValue("capabilities.hmi.chardisplay.previewrows", -1);
                if (value != -1)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Evaluated again on every access. If several deploy items exist, the first one in lookup
        /// order is used; if there are none, the result is null.
        /// </summary>
        static Item CurrentDeploy => GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("deploy").FirstOrDefault();

        /// <summary>
        /// Both values come from one source: either the deploy item's HMI parameters, when the
        /// deploy item and its parameters both exist, or the properties' default values. They are
        /// never mixed from the two. Here error is the hard limit and warning is the soft one.
        /// </summary>
        public static void GetLcdLenghtsFromDeploy(out int error, out int warning)
        {
            var deploy = CurrentDeploy;
            if (deploy != null)
            {
                var deployParams = DeployPropertiesHmiEditor.HmiParams.Get(deploy);
                if (deployParams != null)
                {
                    warning = HmiDeployParameters.LcdWarningLength.Get(deployParams);
                    error = HmiDeployParameters.LcdErrorLength.Get(deployParams);
                    return;
                }
            }
            warning = HmiDeployParameters.LcdWarningLength.DefaultValue;
            error = HmiDeployParameters.LcdErrorLength.DefaultValue;
        }

        /// <summary>
        /// The base query for every lookup below. It is not cached and is re-read each time it is
        /// enumerated.
        /// </summary>
        public IEnumerable<Item> GetTemplates()
        {
            return GlobalContext.LookupManager.GlobalLookup["solution_items"].OfType<Item>().WhereIsItem("hmi_text_template");
        }

        public IEnumerable<Item> GetTemplates(HmiTemplateType type)
        {
            return this.GetTemplates().Where(template => HmiTextTemplateItemProperties.TypeProperty.Get(template) == type);
        }

        /// <summary>
        /// A null or empty array throws at call time, before any enumeration. A call written as
        /// GetTemplates() with no arguments binds to the parameterless overload, not to this one.
        /// </summary>
        public IEnumerable<Item> GetTemplates(params HmiTemplateType[] types)
        {
            if (types == null || types.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(types));
            }

            return this.GetTemplates().Where(template => types.Contains(HmiTextTemplateItemProperties.TypeProperty.Get(template)));
        }

        /// <summary>
        /// Because this is not an iterator, a null argument throws immediately. Matching compares
        /// the FullNameIdentifier of the template's associated function block with the type's own,
        /// and templates with no associated function block are skipped.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForFunctionBlock(FunctionBlockType fbType)
        {
            if (fbType == null)
            {
                throw new ArgumentNullException();
            }

            return this.GetTemplates(HmiTemplateType.FunctionBlock).Where(template =>
                {
                    var value = HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Get(template);
                    return value != null && value.FullNameIdentifier.Equals(fbType.FullNameIdentifier);
                });
        }

        /// <summary>
        /// Matches the same way as GetTemplatesForFunctionBlock, but the identifier comes from the
        /// section and is computed once, before the query is built.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForTypeSection(FBSection fBSection)
        {
            if (fBSection == null)
            {
                throw new ArgumentNullException();
            }

            var fbNameIdentifier = fBSection.GetFullNameIdentifier();
            return this.GetTemplates(HmiTemplateType.FunctionBlock).Where(template =>
                {
                    var value = HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Get(template);
                    return value != null && value.FullNameIdentifier.Equals(fbNameIdentifier);
                });
        }

        /// <summary>
        /// The program counterpart of GetTemplatesForFunctionBlock. It compares against the
        /// associated program reference and considers only templates of type Program.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForProgram(RALROVO.SharkPLC.Compiler.STLib.Program programType)
        {
            if (programType == null)
            {
                throw new ArgumentNullException();
            }

            return this.GetTemplates(HmiTemplateType.Program).Where(template =>
                {
                    var value = HmiTextTemplateItemProperties.AssociatedProgramProperty.Get(template);
                    return value != null && value.FullNameIdentifier.Equals(programType.FullNameIdentifier);
                });
        }

        /// <summary>
        /// Lists the templates a template gadget may link to. A candidate must pass the link's
        /// inner type filter and the dependency rule for the source template's type, and the
        /// gadget's own template is never listed. Templates whose association equals the link's
        /// expected reference come first, then the rest, each group in lookup order. A null gadget,
        /// or a source template of unknown type, yields an empty result.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForGadget(HmiTemplateGadget templateGadget)
        {
            if (templateGadget == null)
            {
                return Array.Empty<Item>();
            }

            var link = HmiTextGadgetProperties.Link.Get(templateGadget);
            var associateTypeRef = HmiTemplateManager.GetExpectedAssociatedReference(link);
            var filter = HmiTemplateManager.CreateInnerTemplateTypeFilter(link);

            var sourceTemplateItem = templateGadget.GetParentTemplate()?.ParentItem;
            // The source type is Unknown both when the gadget has no parent template or parent
            // item and when the stored type is itself Unknown.
            var sourceType = sourceTemplateItem != null ? HmiTemplateItemProperties.TypeProperty.Get(sourceTemplateItem) : HmiTemplateType.Unknown;
            if (sourceType == HmiTemplateType.Unknown)
            {
                return Array.Empty<Item>();
            }

            var withSameRef = new List<Item>();
            var otherRefs = new List<Item>();
            var templates = this.GetTemplates();
            foreach (var template in templates)
            {
                var templateType = HmiTextTemplateItemProperties.TypeProperty.Get(template);
                if (!filter(templateType))
                {
                    //neplatny typ sablony
                    continue;
                }

                var isAllowedInDependecy = false;
                // Example: for a gadget inside a PLC template, PLC and Terminal candidates are
                // rejected here and FunctionBlock and Program candidates go on. Any source type
                // not listed leaves the flag false, which drops every candidate.
                switch (sourceType)
                {
                    case HmiTemplateType.Terminal:
                        {
                            isAllowedInDependecy = templateType == HmiTemplateType.PLC || templateType == HmiTemplateType.FunctionBlock || templateType == HmiTemplateType.Program;
                            break;
                        }
                    case HmiTemplateType.PLC:
                        {
                            isAllowedInDependecy = templateType == HmiTemplateType.FunctionBlock || templateType == HmiTemplateType.Program;
                            break;
                        }
                    case HmiTemplateType.Program:
                    case HmiTemplateType.FunctionBlock:
                        {
                            isAllowedInDependecy = (templateType == HmiTemplateType.FunctionBlock);
                            break;
                        }
                }
                if (!isAllowedInDependecy)
                {
                    //zavislost mezi sablonami
                    continue;
                }

                var currentAssociatedRef = this.GetAssociatedReference(template, templateType);
                // ReferenceEquals checks object identity, so only the exact source item instance
                // is excluded, not an equal copy of it.
                if (ReferenceEquals(sourceTemplateItem, template))
                {
                    continue;
                }
                else if (associateTypeRef != null && associateTypeRef.Equals(currentAssociatedRef))
                {
                    withSameRef.Add(template);
                }
                else
                {
                    otherRefs.Add(template);
                }
            }
            // A new list is built on every call, with the matching group kept ahead of the others.
            withSameRef.AddRange(otherRefs);
            return withSameRef;
        }

        /// <summary>
        /// Chooses the association property that fits the template type; Unknown or any other type
        /// gives null.
        /// </summary>
        IDeferredReference GetAssociatedReference(Item templateItem, HmiTemplateType templateType)
        {
            return templateType == HmiTemplateType.FunctionBlock ? HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Get(templateItem) : templateType == HmiTemplateType.Program ? HmiTextTemplateItemProperties.AssociatedProgramProperty.Get(templateItem) : templateType == HmiTemplateType.PLC ? HmiTextTemplateItemProperties.AssociatedPlcProperty.Get(templateItem) : templateType == HmiTemplateType.Terminal ? HmiTextTemplateItemProperties.AssociatedTerminalProperty.Get(templateItem) : (IDeferredReference)null;
        }

        /// <summary>
        /// Dispatches on the runtime type, and the first matching case wins, so an object that is
        /// an IDeferredReference is always handled by reference. For a menu entry, nothing is
        /// filtered by association: the result depends only on the parent template's type and lists
        /// the template types allowed inside it, following the same dependency rules as
        /// GetTemplatesForGadget. An entry without a parent, or any unmatched object, gives an
        /// empty sequence.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForObject(object obj)
        {
            switch (obj)
            {
                case IDeferredReference r:
                    return this.GetTemplatesForReference(r);
                case FunctionBlockType f:
                    return this.GetTemplatesForFunctionBlock(f);
                case RALROVO.SharkPLC.Compiler.STLib.Program p:
                    return this.GetTemplatesForProgram(p);
                case Item i:
                    return this.GetTemplatesForItem(i);
                case HmiTextMenuEntry t:
                {
                    var parent = t.ParentTemplate;
                    if (parent != null)
                    {
                        switch (parent.TemplateType)
                        {
                            case HmiTemplateType.FunctionBlock:
                            case HmiTemplateType.Program:
                                return this.GetTemplates(HmiTemplateType.FunctionBlock);
                            case HmiTemplateType.PLC:
                                return this.GetTemplates().Where(template =>
                                    {
                                        var type = HmiTextTemplateItemProperties.TypeProperty.Get(template);
                                        return type == HmiTemplateType.FunctionBlock || type == HmiTemplateType.Program;
                                    });
                            case HmiTemplateType.Terminal:
                                return this.GetTemplates().Where(template =>
                                    {
                                        var type = HmiTextTemplateItemProperties.TypeProperty.Get(template);
                                        return type == HmiTemplateType.FunctionBlock || type == HmiTemplateType.Program || type == HmiTemplateType.PLC;
                                    });
                        }
                    }
                    break;
                }
            }
            return Enumerable.Empty<Item>();
        }

        public IEnumerable<Item> GetTemplatesForReference(IDeferredReference reference)
        {
            return this.GetTemplates().Where(template =>
                {
                    // Templates of unknown type have a null association, so a null reference
                    // argument matches exactly those templates, together with any whose
                    // association property is null.
                    var associatedRef = this.GetAssociatedReference(template, HmiTextTemplateItemProperties.TypeProperty.Get(template));
                    // Matches by equality, so an equal but separate reference instance is found.
                    return Equals(associatedRef, reference);
                });
        }

        /// <summary>
        /// Controller and terminal items match when the association's ItemId equals the ItemId of
        /// the item's own reference. Code units go through their declaration to the function block
        /// or program lookup. A null item throws; other item types, and code units whose
        /// declaration is neither a function block nor a program, give an empty sequence.
        /// </summary>
        public IEnumerable<Item> GetTemplatesForItem(Item item)
        {
            if (item == null)
            {
                throw new ArgumentException();
            }

            if (item.TypeId == "controller")
            {
                return this.GetTemplates(HmiTemplateType.PLC).Where(template =>
                {
                    var itemRef = HmiTextTemplateItemProperties.AssociatedPlcProperty.Get(template);
                    return itemRef != null && itemRef.ItemId == item.GetRef().ItemId;
                });
            }
            else if (item.TypeId == "terminal")
            {
                return this.GetTemplates(HmiTemplateType.Terminal).Where(template =>
                {
                    var itemRef = HmiTextTemplateItemProperties.AssociatedTerminalProperty.Get(template);
                    return itemRef != null && itemRef.ItemId == item.GetRef().ItemId;
                });
            }
            else if (item.TypeId == "codeunit")
            {
                var declaration = CodeUnitProperties.DeclarationReference.Get(item).GetElementSafe<LibraryElement>(null);
                if (declaration is FunctionBlockType fb)
                {
                    return this.GetTemplatesForFunctionBlock(fb);
                }
                else if (declaration is RALROVO.SharkPLC.Compiler.STLib.Program p)
                {
                    return this.GetTemplatesForProgram(p);
                }
            }
            return Enumerable.Empty<Item>();
        }

        /// <summary>
        /// Builds the root of the variable picker tree from the template's associated element. PLC
        /// and terminal templates get categorical trees, while program and function block templates
        /// get plain variable trees, and each builder receives variableFilter. A null item or an
        /// unmatched template type returns null, so callers must handle a null root.
        /// </summary>
        public IDialogItemWrapperWithChildren CreateHmiVariableDialogRoot(Item templateItem, Func<IDialogItemWrapper, bool> variableFilter)
        {
            IDialogItemWrapperWithChildren rootNode = null;
            if (templateItem != null)
            {
                switch (HmiTextTemplateItemProperties.TypeProperty.Get(templateItem))
                {
                    case HmiTemplateType.PLC:
                        rootNode = VariableDialogManager.Current.BuildCategoricalVariableTreeForController(HmiTextTemplateItemProperties.AssociatedPlcProperty.Get(templateItem), variableFilter);
                        break;
                    case HmiTemplateType.Terminal:
                        rootNode = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(HmiTextTemplateItemProperties.AssociatedTerminalProperty.Get(templateItem), variableFilter);
                        break;
                    case HmiTemplateType.Program:
                        rootNode = VariableDialogManager.Current.BuildVariableTreeForProgram(HmiTextTemplateItemProperties.AssociatedProgramProperty.Get(templateItem), null, variableFilter);
                        break;
                    case HmiTemplateType.FunctionBlock:
                        rootNode = VariableDialogManager.Current.BuildVariableTreeForFunctionBlock(HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Get(templateItem), variableFilter);
                        break;
                }
            }
            return rootNode;
        }
    }
}
