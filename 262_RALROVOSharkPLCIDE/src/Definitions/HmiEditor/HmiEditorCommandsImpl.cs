/*
 * Registers the HMI text template editor's commands as static command fields marked with
 * CommandImplementation, each pairing an execute action with a can-execute predicate. The import
 * commands read the template's associated function block, program, PLC or terminal and build a
 * variable tree from it. They then walk that tree and create one menu entry with a text gadget for
 * each importable variable. A shared list of links keeps the same link from being imported twice.
 * Re-import reuses that path and can keep user edits. Other commands reassign the associated
 * object and rewrite links, add entries through selection dialogs, move entries, unlock mirrored
 * template branches into editable copies, and export a text preview.
 */
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiEditor;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Views.HmiEditor.Dialog;
using RALROVO.SharkPLC.IDE.Views.SolutionModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
  public static class HmiEditorCommandsImpl
  {
    /// <summary>
    /// Format string shared by all four import paths; {0} receives the translated kind of
    /// associated object (Function Block, Program, PLC or Terminal).
    /// </summary>
    private static readonly string ImportHmiVariables_NoTarget = GT._("HMI Import failed, unable to retrieve Associated {0}");

    #region Import HMI Variables

    /// <summary>
    /// The four import commands share one can-execute check: the parameter must be a document item
    /// of type hmi_text_template, and the global solution predicate must allow commands. Each
    /// execute action runs a full import with clearOld set to true, so the template's existing
    /// entries are discarded first.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_ImportHmiVariablesFromFbCommandImplementation = new RoutedCommandModel<object>(HmiEditorCommands.ImportHmiVariablesFromFb,
      new Action<object>(ImportHmiVariablesFromFb),
      template => (template as Document.Item)?.TypeId == "hmi_text_template" && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(null));

    /// <summary>
    /// Program import command; its can-execute rule is the same as for the function block import.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_ImportHmiVariablesFromProgramCommandImplementation = new RoutedCommandModel<object>(HmiEditorCommands.ImportHmiVariablesFromProgram,
      new Action<object>(ImportHmiVariablesFromProgram),
      template => (template as Document.Item)?.TypeId == "hmi_text_template" && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(null));

    /// <summary>
    /// Device (PLC) import command; its can-execute rule is the same as for the function block
    /// import.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_ImportHmiVariablesFromDeviceCommandImplementation = new RoutedCommandModel<object>(HmiEditorCommands.ImportHmiVariablesFromDevice,
      new Action<object>(ImportHmiVariablesFromDevice),
      template => (template as Document.Item)?.TypeId == "hmi_text_template" && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(null));

    /// <summary>
    /// Terminal import command; its can-execute rule is the same as for the function block import.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_ImportHmiVariablesFromTerminalCommandImplementation = new RoutedCommandModel<object>(HmiEditorCommands.ImportHmiVariablesFromTerminal,
      new Action<object>(ImportHmiVariablesFromTerminal),
      template => (template as Document.Item)?.TypeId == "hmi_text_template" && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(null));

    /// <summary>
    /// Visits wrappers in name order. A child whose variable or library element has the
    /// HmiImportDeferred flag set is imported as an entry, and that import may recurse further. A
    /// child without the flag is not imported itself, but its children are visited instead. All
    /// entries go under the same parentEntry, so nesting in the tree is flattened into siblings.
    /// Example: wrappers B (flagged) and A (a container, not flagged, with flagged members x and y)
    /// give entries x, y, B.
    /// </summary>
    private static void ImportChildVariablesToHmi(IEnumerable<IDialogItemWrapper> variables, HmiTextMenuEntry parentEntry, List<HmiLinkBase> ignored)
    {
      // Sorting by name makes the order of the entries independent of the order in which the tree
      // builder returned the children.
      foreach (var child in variables.OrderBy(variable => variable.Name))
      {
        // Folder-like wrappers that are neither variable-model nor library-element wrappers yield
        // null here, so they are never imported directly, but their children are still visited.
        var variableObject = GetVariableFromWrapper(child);
        var importDeferred = false;
        if (variableObject != null)
          importDeferred = HmiTemporaryProperties.GetHmiImportDeferred(variableObject);

        if (importDeferred)
          ImportVariableToHmi(child, parentEntry, ignored);
        else if (child is IDialogItemWrapperWithChildren withChildren)
          ImportChildVariablesToHmi(withChildren.Children, parentEntry, ignored);
      }
    }

    /// <summary>
    /// The variable model takes precedence when a wrapper implements both interfaces; null means
    /// the wrapper carries no importable object.
    /// </summary>
    private static object GetVariableFromWrapper(IDialogItemWrapper wrapper)
    {
      if (wrapper is IDialogItemWrapperWithVariableModel withModel)
        return withModel.Model;
      if (wrapper is IDialogItemWrapperWithLibraryElement withElement)
        return withElement.Element;
      return null;
    }

    /// <summary>
    /// Finds the target object, the link and the default gadget type for one wrapper. It returns
    /// null silently when there is no target or when the link is already in ignored. It returns
    /// null with an HMI error when no link can be built, no DefaultTextGadget is defined, or the
    /// gadget cannot be instantiated. The out parameters may be set even when null is returned, so
    /// callers should test the gadget and not the link.
    /// </summary>
    private static IHmiTextGadget CreateGadget(IDialogItemWrapper variable, List<HmiLinkBase> ignored, out HmiLinkBase link, out object target)
    {
      target = null;
      link = null;
      if (variable is IDialogItemWrapperWithVariableModel withModel)
        target = withModel.Model;
      if (target == null && variable is IDialogItemWrapperWithLibraryElement withElement)
        target = withElement.Element;
      // An item wrapper overrides any target found above, whereas the library element only fills
      // in when there is no model.
      if (variable is IDialogItemWrapperWithItem withItem)
        target = withItem.Item;
      if (target == null)
        return null;

      // The same dialog helper that turns a user's selection into a link is used here, so imported
      // and manually added entries get links built the same way.
      link = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(variable);
      if (link == null)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(GT._("Unable to Import Variable {0} to HMI, unable to create link"), string.Join(".", variable.GetPath(true))));
        return null;
      }
      // ignored holds the links already imported in this run or kept from a re-import.
      // List.Contains uses the link type's Equals, so duplicates are decided by link equality, not
      // by reference.
      if (ignored.Contains(link))
        return null;

      // The gadget type comes from the DefaultTextGadget temporary property on the target, so
      // which gadget a variable receives is decided by that property and not by this method.
      var definition = HmiTextTemporaryProperties.DefaultTextGadget.Get(target);
      if (definition == null)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(GT._("Unable to Import Variable {0} to HMI, invalid DefaultTextGadget set"), string.Join(".", variable.GetPath(true))));
        return null;
      }

      IHmiTextGadget gadget = null;
      // Any exception from the constructor is turned into null. The shared error message below
      // then reports it, and the rest of the import carries on.
      try
      {
        gadget = Activator.CreateInstance(definition.Type) as IHmiTextGadget;
      }
      catch
      {
        gadget = null;
      }
      if (gadget == null)
        CommonTaskHelpers.EmitError("HMI", SH.Format(GT._("Unable to Import Variable {0} to HMI, invalid DefaultTextGadget set"), string.Join(".", variable.GetPath(true))));
      return gadget;
    }

    /// <summary>
    /// Creates a linked gadget, initializes it and attaches it as a new entry under parentEntry.
    /// The link is then recorded in ignored, so later visits of the same link are skipped. Children
    /// are visited unless the gadget is a template gadget. This also holds when no gadget was
    /// created, so the children of a skipped or failed container are still imported.
    /// </summary>
    private static void ImportVariableToHmi(IDialogItemWrapper variable, HmiTextMenuEntry parentEntry, List<HmiLinkBase> ignored)
    {
      var gadget = CreateGadget(variable, ignored, out var link, out var target);
      if (gadget != null)
      {
        HmiTextGadgetProperties.Link.Set(gadget, link);
        HmiTextGadgetManager.Current.InitHmiTextGadget(gadget, null);
        // The constructed entry is not stored: building it with parentEntry is what places it in
        // the menu.
        new HmiTextMenuEntry(parentEntry, gadget);
        ignored.Add(link);
      }
      // A template gadget stands for a whole nested template, so its members are not imported
      // separately. Otherwise the children become further sibling entries under the same
      // parentEntry, not children of the new entry.
      if (!(gadget is HmiTemplateGadget) && variable is IDialogItemWrapperWithChildren withChildren)
        ImportChildVariablesToHmi(withChildren.Children, parentEntry, ignored);
    }

    /// <summary>
    /// Full import that discards the template's existing entries before importing.
    /// </summary>
    private static void ImportHmiVariablesFromFb(object template)
    { _ImportHmiVariablesFromFb(template, true); }

    /// <summary>
    /// Accepts either the template's document item or the HmiTextTemplate itself. Reads the
    /// associated function block from the template's parent item and builds its variable tree. If
    /// the tree or the reference is missing, or the reference is unresolved, it stops with an error
    /// before changing anything. With clearOld the template is emptied and nothing is skipped.
    /// Otherwise UpdateLinkedGadgets refreshes the existing gadgets and returns their links as the
    /// ignore list, so only new variables are added.
    /// </summary>
    private static void _ImportHmiVariablesFromFb(object template, bool clearOld)
    {
      // Command parameters arrive as document items, while re-import passes the HmiTextTemplate
      // directly; both are normalized to the document here.
      if (template is Document.Item)
        template = ((Document.Item) template).GetDocument();

      var tpl = template as HmiTextTemplate;
      var fbRef = HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Get(tpl.ParentItem);

      var root = VariableDialogManager.Current.BuildVariableTreeForFunctionBlock(fbRef);

      if (root == null || fbRef == null || !fbRef.IsResolved)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(ImportHmiVariables_NoTarget, GT._("Function Block")));
        return;
      }

      List<HmiLinkBase> modified;
      if (clearOld)
      {
        tpl.Clear();
        modified = new List<HmiLinkBase>();
      } 
      else
      {
        // Every entry of the template is handed to UpdateLinkedGadgets; its returned links seed
        // the ignore list used by the import below.
        var gadgets = tpl.FlatChildren;
        modified = UpdateLinkedGadgets(gadgets);
      }
      // Top-level variables of the block are visited under the template's root entry.
      ImportChildVariablesToHmi(root.Children, tpl.RootMenuEntry, modified);
    }

    /// <summary>
    /// Refreshes the gadgets that have inheritance entries and returns their links. For each such
    /// gadget, every property named by an inheritance entry is reset to its default. StatesMapping
    /// is merged with its default when it is not itself an inheritance entry. Gadgets without
    /// inheritance entries are left untouched and their links are not returned, so a re-import may
    /// add another entry for the same link.
    /// </summary>
    private static List<HmiLinkBase> UpdateLinkedGadgets(IEnumerable<HmiTextMenuEntry> entries)
    { 
      var rval = new List<HmiLinkBase>();

      // Caches property definitions by key, so each key is searched in the global definition list
      // only once per call across all gadgets.
      var inheritDefaultProperties = new Dictionary<string, Document.PropertyDefinitionBase>();

      foreach (var entry in entries)
      {
        var gadget = entry.Gadget;
        if (gadget == null)
          continue;
        var inheritanceInfo = gadget.InheritanceInfo;

        // A gadget without InheritanceInfo gets null here and is treated like one with no
        // inheritance entries.
        var inheritanceEntries = inheritanceInfo?.InheritanceEntries.ToList();
        if (inheritanceEntries != null && inheritanceEntries.Count > 0)
        {
          // Restore default inheritance properties
          foreach (var info in inheritanceEntries)
          {
            // A property key that matches no definition, or a property with no default for this
            // gadget, is left with its current value.
            var property = inheritDefaultProperties.GetCreate(info.PropertyKey, () => Document.DefinitionManager.Current.Properties.FirstOrDefault(property => property.Name == (info.PropertyKey)));
            if (property != null && HmiGadgetManager.Current.TryGetDefaultValueForProperty(property, gadget, out var defaultValue, true))
              property.Set(gadget, defaultValue);
          }

          // Only gadgets whose definition includes StatesMapping take part in the merge.
          if (HmiTextGadgetProperties.StatesMapping.IsDefinedFor(gadget))
          {
            // When StatesMapping is listed as an inheritance entry, the loop above has already
            // reset it to the default, so the merge is skipped.
            var entryHasExplicitStateMap = inheritanceInfo.InheritanceEntries.Any(info => info.PropertyKey == HmiTextGadgetProperties.StatesMapping.Name);
            if (!entryHasExplicitStateMap)
            {
              var instanceMapping = HmiTextGadgetProperties.StatesMapping.Get(gadget);
              var defaultMapping = HmiGadgetManager.Current.GetDefaultValueForProperty(HmiTextGadgetProperties.StatesMapping, gadget);
              // The merge runs only when a default exists and differs from the instance mapping by
              // the mapping type's Equals.
              if (defaultMapping != null && !defaultMapping.Equals(instanceMapping))
              {
                // Update merge instanceMapping & defaultMapping
                // 1. Replace same values with instance
                // 2. Insert new records from instance
                // 3. Append remaining gadget records
                // 4. Sort by value in ascending order

                // Extract duplicates...
                var instanceValues = new Dictionary<decimal, StateMapping>();
                // The first instance record for each value is keyed by that value; later records
                // with the same value go to instanceDuplicates so that none of them is lost.
                var instanceDuplicates = new List<StateMapping>();
                foreach (var item in instanceMapping)
                {
                  if (!instanceValues.ContainsKey(item.Value))
                    instanceValues.Add(item.Value, item);
                  else
                    instanceDuplicates.Add(item);
                }
                // Defaults are walked in order. A default whose value also appears in the instance
                // is replaced by the instance record, which is then consumed. Otherwise the
                // default itself is kept. Example: defaults {0:Off, 1:On} and instance {1:Run,
                // 2:Fault, 2:Err} give instanceValues {1:Run, 2:Fault} and duplicates [2:Err]. The
                // loop yields [0:Off, 1:Run]; appending gives [.., 2:Err, 2:Fault].
                var unorderedItems = new List<StateMapping>();
                foreach (var item in defaultMapping)
                {
                  if (instanceValues.TryGetValue(item.Value, out var existing))
                  {
                    unorderedItems.Add(existing);
                    instanceValues.Remove(existing.Value);
                  }
                  else
                  {
                    unorderedItems.Add(item);
                  }
                }
                // Duplicates are appended before the instance records that have no default
                // counterpart.
                unorderedItems.AddRange(instanceDuplicates);
                unorderedItems.AddRange(instanceValues.Values);
                // Ascending by Value. List.Sort is not stable, so records that share a value, such
                // as 2:Err and 2:Fault above, may come out in either order.
                unorderedItems.Sort((x, y) => x.Value.CompareTo(y.Value));
                // The merged mapping is stored with StateMappingType.Value, whatever type the
                // instance mapping had.
                gadget.Set(HmiTextGadgetProperties.StatesMapping, new StateMappings(StateMappingType.Value, unorderedItems));
              }
            }
          }

          // Links are collected only for gadgets that went through the inheritance branch above.
          if (HmiTextGadgetProperties.Link.IsDefinedFor(gadget))
          {
            var link = HmiTextGadgetProperties.Link.Get(gadget);
            if (link != null)
              rval.Add(link);
          }
        }
      }
      return rval;
    }
    /// <summary>
    /// Full import from the associated program that discards existing entries.
    /// </summary>
    private static void ImportHmiVariablesFromProgram(object template)
    { _ImportHmiVariablesFromProgram(template, true); }

    /// <summary>
    /// Same flow as the function block variant, but it uses the template's associated program and
    /// BuildVariableTreeForProgram, and reports "Program" when the reference is missing or
    /// unresolved.
    /// </summary>
    private static void _ImportHmiVariablesFromProgram(object template, bool clearOld)
    {
      if (template is Document.Item)
        template = ((Document.Item)template).GetDocument();

      var tpl = template as HmiTextTemplate;
      var pgRef = HmiTextTemplateItemProperties.AssociatedProgramProperty.Get(tpl.ParentItem);

      var root = VariableDialogManager.Current.BuildVariableTreeForProgram(pgRef);

      if (root == null || pgRef == null || !pgRef.IsResolved)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(ImportHmiVariables_NoTarget, GT._("Program")));
        return;
      }

      List<HmiLinkBase> modified;
      if (clearOld)
      {
        tpl.Clear();
        modified = new List<HmiLinkBase>();
      }
      else
      {
        var gadgets = tpl.FlatChildren;
        modified = UpdateLinkedGadgets(gadgets);
      }
      ImportChildVariablesToHmi(root.Children, tpl.RootMenuEntry, modified);
    }
    /// <summary>
    /// Full import from the associated PLC that discards existing entries.
    /// </summary>
    private static void ImportHmiVariablesFromDevice(object template)
    { _ImportHmiVariablesFromDevice(template, true); }

    /// <summary>
    /// Builds the PLC's categorical tree and prepares the ignore list as the other variants do. It
    /// then handles the Programs folder first: a program with a DefaultHmiTextTemplate becomes a
    /// single entry, and any other program contributes its own variables. Global and hardware
    /// variables follow. Folders are found by case-insensitive name, and a missing folder
    /// contributes nothing.
    /// </summary>
    private static void _ImportHmiVariablesFromDevice(object template, bool clearOld)
    {
      if (template is Document.Item)
        template = ((Document.Item)template).GetDocument();

      var tpl = template as HmiTextTemplate;
      var plcRef = HmiTextTemplateItemProperties.AssociatedPlcProperty.Get(tpl.ParentItem);

      var rootGlobal = VariableDialogManager.Current.BuildCategoricalVariableTreeForController(plcRef);

      if (rootGlobal == null || plcRef == null || !plcRef.IsResolved)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(ImportHmiVariables_NoTarget, GT._("PLC")));
        return;
      }

      List<HmiLinkBase> modified;
      if (clearOld)
      {
        tpl.Clear();
        modified = new List<HmiLinkBase>();
      }
      else
      {
        var gadgets = tpl.FlatChildren;
        modified = UpdateLinkedGadgets(gadgets);
      }

      // FirstOrDefault returns null for an absent category; the null check below and Flatten both
      // accept that.
      var devProgramsFolder = rootGlobal.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.ProgramsFolderName, StringComparison.InvariantCultureIgnoreCase));
      var devGlobalVariablesFolder = rootGlobal.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.GlobalVariablesFolderName, StringComparison.InvariantCultureIgnoreCase));
      var devHwVariablesFolder = rootGlobal.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.HwVariablesFolderName, StringComparison.InvariantCultureIgnoreCase));

      // Programs without a default template are collected and expanded only after every
      // template-backed program, so the template entries come first in the menu.
      var remaining = new List<ProgramWrapper>();
      if (devProgramsFolder != null)
      {
        foreach (var program in devProgramsFolder.Children.OfType<ProgramWrapper>())
        {
          if (HmiTextTemporaryProperties.DefaultHmiTextTemplate.Get(program.Program) == null)
            remaining.Add(program);
          else
            ImportVariableToHmi(program, tpl.RootMenuEntry, modified);
        }
      }

      foreach (var item in remaining)
        ImportChildVariablesToHmi(item.Children, tpl.RootMenuEntry, modified);

      // Flatten yields every descendant and keeps only library-element wrappers. Because
      // ImportChildVariablesToHmi also descends into wrappers that are not flagged, a nested
      // element can be visited twice. The ignore list then keeps it from getting a second entry.
      // The name sort is applied across this mixed-level list.
      ImportChildVariablesToHmi(
          Flatten(devGlobalVariablesFolder).Concat(Flatten(devHwVariablesFolder))
          .OfType<IDialogItemWrapperWithLibraryElement>().ToList(),
          tpl.RootMenuEntry, modified);
    }

    /// <summary>
    /// Depth-first, pre-order enumeration of all descendants, excluding root itself; it yields
    /// nothing for a null root or a wrapper without children. Evaluation is lazy, so the tree is
    /// walked only when the result is enumerated. Example: root{A{A1}, B} yields A, A1, B.
    /// </summary>
    private static IEnumerable<IDialogItemWrapper> Flatten(IDialogItemWrapper? root)
    {
      if (root is IDialogItemWrapperWithChildren childroot)
        foreach (var child in childroot.Children)
        {
          yield return child;
          foreach (var subChild in Flatten(child))
            yield return subChild;
        }
    }

    /// <summary>
    /// Full import from the associated terminal that discards existing entries.
    /// </summary>
    private static void ImportHmiVariablesFromTerminal(object template)
    { _ImportHmiVariablesFromTerminal(template, true); }

    /// <summary>
    /// Unlike the other variants, a null terminal reference is not an error; only a reference that
    /// is set but unresolved stops the import. The tree is built after the clear or refresh step.
    /// When the builder returns null, nothing further is imported. Devices with a device template
    /// become single entries, and the others are expanded through their programs. Global and
    /// hardware variables are then imported for each device.
    /// </summary>
    private static void _ImportHmiVariablesFromTerminal(object template, bool clearOld)
    {
      if (template is Document.Item)
        template = ((Document.Item)template).GetDocument();

      var tpl = template as HmiTextTemplate;

      var terRef = HmiTextTemplateItemProperties.AssociatedTerminalProperty.Get(tpl.ParentItem);
      if (terRef != null && !terRef.IsResolved)
      {
        CommonTaskHelpers.EmitError("HMI", SH.Format(ImportHmiVariables_NoTarget, GT._("Terminal")));
        return;
      }

      List<HmiLinkBase> modified;
      if (clearOld)
      {
        tpl.Clear();
        modified = new List<HmiLinkBase>();
      }
      else
      {
        var gadgets = tpl.FlatChildren;
        modified = UpdateLinkedGadgets(gadgets);
      }

      var rootGlobal = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(terRef, null);
      if (rootGlobal != null)
      {
        // Each device gets its own copy of the ignore list. A link imported for one device
        // therefore does not block the same link under another device; duplicates are suppressed
        // only within one device.
        var devModified = new Dictionary<DeviceWrapper, List<HmiLinkBase>>();

        var remainingDevices = new List<DeviceWrapper>();

        foreach (var dev in rootGlobal.Children.OfType<DeviceWrapper>())
        {
          // ToList copies the list, so additions made for this device do not reach the shared
          // modified list or other devices.
          devModified[dev] = modified.ToList();

          // A device whose item has a DeviceTemplate with a target template is imported as a
          // single entry; any other device is expanded below.
          var templateInfo = TextMenuProperties.DeviceTemplate.Get(dev.Item);
          if (templateInfo == null || templateInfo.TargetTemplate == null)
            remainingDevices.Add(dev);
          else
            ImportVariableToHmi(dev, tpl.RootMenuEntry, devModified[dev]);
        }


        // Mirrors the device import: programs with a default template become single entries, and
        // the others contribute their variables after all of them.
        foreach (var device in remainingDevices)
        {
          var devProgramsFolder = device.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.ProgramsFolderName, StringComparison.InvariantCultureIgnoreCase));
          var remainingPrograms = new List<ProgramWrapper>();
          if (devProgramsFolder != null)
          {
            foreach (var program in devProgramsFolder.Children.OfType<ProgramWrapper>())
            {
              if (HmiTextTemporaryProperties.DefaultHmiTextTemplate.Get(program.Program) == null)
                remainingPrograms.Add(program);
              else
                ImportVariableToHmi(program, tpl.RootMenuEntry, devModified[device]);
            }
            foreach (var program in remainingPrograms)
              ImportChildVariablesToHmi(program.Children, tpl.RootMenuEntry, devModified[device]);
          }
        }

        // Global and hardware variables are imported for every device, including devices imported
        // through a device template, each against that device's own ignore list.
        foreach (var kvp in devModified)
        {
          var dev = kvp.Key;
          var gadgets = kvp.Value;
          var devGlobalVariablesFolder = dev.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.GlobalVariablesFolderName, StringComparison.InvariantCultureIgnoreCase));
          var devHwVariablesFolder = dev.Children.OfType<DummyWrapper>().FirstOrDefault(ch => string.Equals(ch.Name, VariableDialogManager.HwVariablesFolderName, StringComparison.InvariantCultureIgnoreCase));

          ImportChildVariablesToHmi(
              Flatten(devGlobalVariablesFolder).Concat(Flatten(devHwVariablesFolder))
              .OfType<IDialogItemWrapperWithLibraryElement>().ToList(),
              tpl.RootMenuEntry, gadgets);

        }
      }
    }

    #endregion

    #region Re-Import HMI Variables
    /// <summary>
    /// Asks whether user changes should be kept, then re-imports each selected template according
    /// to its type. Cancel returns null and aborts. Yes keeps and refreshes the existing entries
    /// through UpdateLinkedGadgets. No clears the template and imports from scratch.
    /// </summary>
    [CommandImplementation]
    public static ICommand m_ReimportCommandImplementation = CommandFactory.Create<Document.Item, object>("IContext", HmiEditorCommands.ReImportHmiVariables,
      (items, par) =>
      {
        var overwrite = RALROVO.SharkPLC.IDE.Controls.MessageBox.Show(GT._("Do you wish to keep user changes?"), GT._("HMI - Re-Import HMI variables"), RALROVO.Controls.Wpf.MessageBoxButton.YesNoCancel);
        if (overwrite == null)
          return;

        // overwrite is true when the user answers Yes (keep changes), which maps to clearOld
        // false.
        var clearOld = !overwrite.Value;

        // ToList takes a snapshot of the selected templates before any of them is modified.
        foreach (var tpl in items.WhereIsItem("hmi_text_template").Select(item => item.GetDocument()).OfType<HmiTextTemplate>().ToList())
        {
          switch (tpl.TemplateType)
          {
            case HmiTemplateType.Function:
              _ImportHmiVariablesFromFb(tpl, clearOld);
              break;
            case HmiTemplateType.Program:
              _ImportHmiVariablesFromProgram(tpl, clearOld);
              break;
            case HmiTemplateType.Device:
              _ImportHmiVariablesFromDevice(tpl, clearOld);
              break;
            case HmiTemplateType.Terminal:
              _ImportHmiVariablesFromTerminal(tpl, clearOld);
              break;
            default:
              // The can-execute predicate below admits only these four template types.
              throw new ApplicationException();
          }
        }
      },
      (items, par) =>
      {
        // Enabled only when every selected item is an HMI text template, at least one of them
        // loads as an HmiTextTemplate, and commands are allowed globally. In addition, every
        // template must have a resolved associated object and one of the four importable types.
        if (items == null || !items.Any() || !items.All(item => item.TypeId == "hmi_text_template"))
          return false;
        var templates = items.Select(i => i.GetDocument()).OfType<HmiTextTemplate>().ToList();
        if (!(templates.Any()))
          return false;
        if (!Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default))
            return false;
        return templates.All(template => template.HasResolvedAssociatedObject() &&
          (template.TemplateType == HmiTemplateType.Function ||
           template.TemplateType == HmiTemplateType.Program ||
           template.TemplateType == HmiTemplateType.Device ||
           template.TemplateType == HmiTemplateType.Terminal ));
      });
    #endregion

    #region ReAssign HMI Templates
    /// <summary>
    /// For each selected template, shows a dialog preset with the template type and current
    /// reference, then stores the chosen object as the new association. Function block and program
    /// templates also rewrite their gadgets' links to point into the new target. Device and
    /// terminal templates only change the association. Dialogs are awaited one after another.
    /// </summary>
    [CommandImplementation]
    [Definition("hmi_text_template")]
    static readonly ICommand m_ReAssignHmiTemplateCommandImplementation = CommandFactory.Create<Document.Item, object>("IContext", SolutionItemCommandsHmiText.ReAssignHmiTemplate,
      async (items, par) =>
      {
        foreach (var item in items.WhereIsItem("hmi_text_template").ToList())
        {
          // Items whose document is not an HmiTextTemplate are skipped.
          if (!(item.GetDocument() is HmiTextTemplate tpl))
            continue;

          var dlg = new ReAssignHmiTemplateDialog(tpl.TemplateType, tpl.AssociatedReference);
          var res = await dlg.ShowAsync(SH.Format(GT._("ReAssign HMI Template: {0}"), item.GetName()));
          // A dialog closed without a result skips only this template; the loop goes on with the
          // next one.
          if (!res.HasValue)
            continue;
          switch (tpl.TemplateType)
          {
            case HmiTemplateType.Function:
            {
              if (!(res.Value is LibraryElementView view))
                continue;
              var fbRef = view.WrappedItem;
              var prevFbRef = tpl.AssociatedFunctionBlock;

              // Nothing changes when the choice equals the current block or nothing was chosen; a
              // missing previous association counts as a change.
              if ((prevFbRef != null && prevFbRef.Equals(fbRef)) || fbRef == null)
                continue;

              // Mirrored entries are excluded, so links that come from a nested template are not
              // rewritten here.
              var gadgets = tpl.FlatChildren.Where(ch => !(ch is HmiMirroredTextMenuEntry)).Select(entry => entry.Gadget).OfType<IHmiTextGadget>();
              // Each extracted item is a (gadget, link, property) triple, so the rewritten link
              // can be stored back into the same property it came from.
              var links = HmiTextGadgetManager.Current.ExtractLinksFromTextGadgets(gadgets, true, true);

              // Materialized here so the links are read before the association is changed below.
              links = links.ToList();

              // The new association and all rewritten links are made inside one named change
              // context.
              using (new ChangeContext("HmiEditor-ReAssignHmiTemplate"))
              {
                // View library element need to proper re-assign link
                HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty.Set(tpl.ParentItem, fbRef);

                // Only LibraryElementPathLink links with at least one part are rewritten; other
                // link kinds are left untouched.
                foreach (var linkInfo in links)
                {
                  var gadget = linkInfo.Item1;
                  var link = linkInfo.Item2;
                  var prop = linkInfo.Item3;

                  if (!(link is LibraryElementPathLink linkPath))
                    continue;

                  var linkParts = linkPath.Children.ToList();
                  if (linkParts.Count == 0)
                    continue;

                  // Translate pathparts to new target types. No searches, just direct member resolve. Nested functionblocks supported
                  var newLinkParts = new List<LibraryElementPathPart>(linkParts.Count);
                  // newTarget starts at the new function block. Each Translate call resolves one
                  // path part against it and returns, through its out parameter, the element to
                  // use for the next part. A path such as fb1.arr[2].x is therefore walked step by
                  // step from the new block.
                  var newTarget = fbRef.Element;
                  for (var i = 0; i < linkParts.Count; i++)
                  {
                    var part = linkParts[i];
                    if (part is LibraryElementPathLinkParts.LibraryElementPart lp)
                    {
                      // if normal or funcblock
                      // find libelement/funcblock in parent element (checking for access at these point)
                      newLinkParts.Add(lp.IsSuperBlock ? 
                        LibraryElementPathLinkPartHelpers.TranslateSuperBlockWrapper(newTarget, lp.NameIdentifier, lp.Target, out newTarget) :
                        LibraryElementPathLinkPartHelpers.TranslateLibraryElementWrapper(newTarget, lp.NameIdentifier, lp.Type, out newTarget));
                    }
                    else if (part is LibraryElementPathLinkParts.ArrayIndexPart aip)
                    {
                      // if array
                      // find array in parent element, must be ArrayType (also check access)
                      // apply indexes: [1..10][13][..12][3..]
                      //                      [10][1..9][..11][7..]
                      newLinkParts.Add(LibraryElementPathLinkPartHelpers.TranslateArrayIndexWrapper(newTarget, aip.ArrayName, aip.Indexes, aip.Type, out newTarget));
                    }
                    else if (part is LibraryElementPathLinkParts.UnresolvedLibraryElementPart ulp)
                    {
                      // if normal or funcblock 
                      // find libelement/funcblock in parent element (checking for access at these point)
                      newLinkParts.Add(ulp.IsSuperBlock ?
                        LibraryElementPathLinkPartHelpers.TranslateSuperBlockWrapper(newTarget, ulp.NameIdentifier, ulp.Type, out newTarget) :
                        LibraryElementPathLinkPartHelpers.TranslateLibraryElementWrapper(newTarget, ulp.NameIdentifier, ulp.Type, out newTarget));
                    }
                    else if (part is LibraryElementPathLinkParts.UnresolvedArrayIndexPart uap)
                    {
                      // if array 
                      // find array in parent element, must be ArrayType (also check access)
                      // apply indexes: [1..10][13][..12][3..]
                      //                      [10][1..9][..11][7..]
                      newLinkParts.Add(LibraryElementPathLinkPartHelpers.TranslateArrayIndexWrapper(newTarget, uap.ArrayName, uap.Indexes, uap.Type, out newTarget));
                    }
                    else
                    {
                      // An unknown part type throws, which ends the whole command.
                      throw new NotImplementedException($"Unknown LibraryElementPathLink child type {part.GetType().FullName}");
                    }
                  }

                  // A link with any unresolved part is still stored below. A warning is logged
                  // that points at the entry's line: its index in the template minus one, or -1
                  // when the gadget has no entry.
                  if (newLinkParts.Any(ch => ch is UnresolvedLibraryElementPart || ch is UnresolvedArrayIndexPart))
                  {
                    var mirrorEntry = HmiTextTemplateManager.Current.GetEntryFromGadget(gadget);
                    CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent
                    {
                      Item = item,
                      SubItems = new Document.Item[]{ item },
                      Line = (int)((mirrorEntry != null) ? mirrorEntry.GetIndexInTemplate() - 1 : -1),
                      Column = (int)0,
                      Message = SH.Format(GT._("Link '{0}' wasn't fully resolved during reassign."), linkPath.FullPathPreview),
                      Category = "ReAssignHmiTemplate"
                    });
                  }

                  // The previous link is replaced even when resolution was only partial.
                  prop.Set(gadget, new LibraryElementPathLink(newLinkParts));
                }
              }
                
              break;
            }
            case HmiTemplateType.Program:
            {
              if (!(res.Value is LibraryElementView view))
                continue;
              var pgRef = view.WrappedItem;
              var prevPgRef = tpl.AssociatedProgram;

              if ((prevPgRef != null && prevPgRef.Equals(pgRef)) || pgRef == null)
                continue;

              // Links are rewritten by swapping the program prefix of each variable's scope: as
              // many leading segments as the previous program name has are dropped, and the new
              // program name is put in front. Example: previous P1, new Main, scope P1.fb1 becomes
              // Main.fb1. pgName is that new prefix and ppgName the prefix to strip.
              RALROVO.SharkPLC.Compiler.Utilities.ICompoundIdentifier pgName = pgRef.GetNameIdentifier().AsCompound();
              // prevPgRef may be null. The previous program prefix is then taken from the first
              // link in the loop below.
              RALROVO.SharkPLC.Compiler.Utilities.ICompoundIdentifier ppgName = prevPgRef?.GetNameIdentifier().AsCompound();

              var gadgets = tpl.FlatChildren.Where(ch => !(ch is HmiMirroredTextMenuEntry)).Select(entry => entry.Gadget).OfType<IHmiTextGadget>();
              // Mirrored entries are excluded here too, so only the template's own gadgets are
              // rewritten.
              var links = HmiTextGadgetManager.Current.ExtractLinksFromTextGadgets(gadgets, true, true);

              links = links.ToList();

              using (new ChangeContext("HmiEditor-ReAssignHmiTemplate"))
              {
                // View library element need to proper re-assign link
                HmiTextTemplateItemProperties.AssociatedProgramProperty.Set(tpl.ParentItem, pgRef);

                foreach (var linkInfo in links)
                {
                  var gadget = linkInfo.Item1;
                  var link = linkInfo.Item2;
                  var prop = linkInfo.Item3;

                  // Only VariableModelLink links that carry both a program reference and a
                  // variable reference are rewritten.
                  if (!(link is VariableModelLink varLink))
                    continue;

                  var linkPgRef = varLink.ProgramReference;
                  if (linkPgRef == null)
                    continue;
                  var varRef = varLink.Reference;
                  if (varRef == null)
                    continue;

                  var linkPgName = linkPgRef.FullNameIdentifier;
                  // Without a previous association, the program named by the first link defines
                  // the prefix to strip.
                  if (ppgName == null)
                    ppgName = linkPgName;
                  // A link that names a different program logs a warning. That program then
                  // becomes the expected prefix for later links, so a warning appears once each
                  // time the program changes.
                  if (!ppgName.Equals(linkPgName))
                  {
                    var mirrorEntry = HmiTextTemplateManager.Current.GetEntryFromGadget(gadget);
                    CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent
                    {
                      Item = item,
                      SubItems = new Document.Item[] { item },
                      Line = (int)((mirrorEntry != null) ? mirrorEntry.GetIndexInTemplate() - 1 : -1),
                      Column = (int)0,
                      Message = SH.Format(GT._("Link '{0}' contains unexpected program name '{1}' instead of '{2}'."), varLink.FullPathPreview, linkPgName.EscapedValue, ppgName.EscapedValue),
                      Category = "ReAssignHmiTemplate"
                    });
                    ppgName = linkPgName;
                  }
                  // Build new varModel Reference
                  var varFullNameIdentifier = varRef.GetFullPathIdent().AsCompound();
                  var varScopeIdentifier = varRef.EnclosingGlobalOrSelfIdentifier;
                  // Skip(ppgName.Count) drops the old prefix by segment count, not by comparing
                  // the segments. Example: previous A.B (2 segments) and scope A.B.fb1 give
                  // new.fb1.
                  var varModelIdentifier = RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers.Parse(string.Join(".", pgName.Value.Concat(varScopeIdentifier.Value.Skip(ppgName.Count)))).AsCompound();

                  // varName is the text of the full path that remains after the scope's escaped
                  // text, e.g. the part of P1.fb1.x that follows P1.fb1.
                  var varName = varFullNameIdentifier.EscapedValue.Substring(varScopeIdentifier.EscapedValue.Length);
                  // The new reference uses the new program's module name.
                  prop.Set(gadget, new VariableModelLink(RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModelReference.Create(varModelIdentifier, varName, pgRef.ModuleName), null));
                }
              }

              break;
            }
            case HmiTemplateType.Device:
            {
              // Device reassignment changes only the association; gadget links are not rewritten.
              if (!(res.Value is ItemView view))
                continue;
              var plcRef = view.WrappedItem;

              var prevPlcRef = tpl.AssociatedPlc;
              if ((prevPlcRef != null && prevPlcRef.Equals(plcRef)) || plcRef == null)
                continue;

              using (new ChangeContext("HmiEditor-ReAssignHmiTemplate"))
              {
                // View library element need to proper re-assign link
                HmiTextTemplateItemProperties.AssociatedPlcProperty.Set(tpl.ParentItem, plcRef);
              }
              break;
            }
            case HmiTemplateType.Terminal:
            {
              if (!(res.Value is ItemView view))
                continue;
              var terRef = view.WrappedItem;

              var prevTerRef = tpl.AssociatedTerminal;
              // Unlike the other types, a terminal template without a previous association is not
              // reassigned.
              if ((prevTerRef == null) || (terRef == null) || prevTerRef.Equals(terRef))
                continue;

              using (new ChangeContext("HmiEditor-ReAssignHmiTemplate"))
              {
                // View library element need to proper re-assign link
                HmiTextTemplateItemProperties.AssociatedTerminalProperty.Set(tpl.ParentItem, terRef);
              }
              break;
            }
          }
        }
      },
      (items, par) => items.WhereIsItem("hmi_text_template").Any() && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));
    #endregion

      #region Add HMI Templates

    /// <summary>
    /// Adds variable entries next to or inside the selected entry. The Index &lt; 1 test inside All
    /// means the command is enabled only when at most one entry view is selected. That entry must
    /// also not be locked. canInsertIn tells the dialog whether inserting inside the entries is
    /// possible.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_AddVariableEntryCommandImplementation1 = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.AddVariableEntry, async (entryviews, o) =>
    {
      if (entryviews == null || !entryviews.Any())
        return;

      var canInsertIn = entryviews.All(view => view.WrappedItem.CanAddChildren);

      // The first entry's template supplies the variable tree; the entry views are passed along so
      // they can be expanded afterwards.
      await AddVariableEntryCommandImplementation(entryviews.First().WrappedItem.ParentTemplate, entryviews.Select(entryview => entryview.WrappedItem), entryviews, canInsertIn);
    }, (entryviews, o) => entryviews.Select((entryview, index) => new { Entry = entryview.WrappedItem, Index = index })
      .All(item => item.Index < 1 && !item.Entry.IsLocked) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));

    /// <summary>
    /// Adds entries under the root of an editor's template; the predicate limits it to a single
    /// editor whose root accepts children. Select is lazy, so each dialog call starts only when the
    /// loop reaches it, and the dialogs therefore run one after another.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_AddVariableEntryCommandImplementation2 = CommandFactory.Create<HmiTemplateEditorView, object>("IContext", HmiEditorCommands.AddVariableEntry, async (editors, o) =>
    {
      var tasks = editors.Select(editor => editor.Template).Select(template => AddVariableEntryCommandImplementation(template, new HmiTextMenuEntry[] { template.RootMenuEntry }));
      foreach (var t in tasks)
        await t;
    }, (editors, o) => editors.Select((editor, index) => new { Entry = editor.Template.RootMenuEntry, Index = index })
      .All(item => item.Index < 1 && item.Entry.CanAddChildren) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));

    /// <summary>
    /// Builds a filtered variable tree for the template's associated object and shows the selection
    /// dialog. For each chosen item and each parent entry, it creates a linked gadget in a new
    /// entry. It returns the created entries, an empty list when none could be created, or null.
    /// Null means there were no parents, the dialog was cancelled, or an exception was thrown;
    /// exceptions are swallowed.
    /// </summary>
    public static async System.Threading.Tasks.Task<IEnumerable<HmiTextMenuEntry>?> AddVariableEntryCommandImplementation(HmiTextTemplate template, IEnumerable<HmiTextMenuEntry> parentEntries, IEnumerable<HmiTextMenuEntryView>? views = null, bool canInsertIn = false)
    {
      try
      {
        if (!(parentEntries.Any()))
          return null;

        if (views == null)
          views = Enumerable.Empty<HmiTextMenuEntryView>();

        // The same filter restricts the tree and is also passed twice to the dialog.
        var filter = HmiTextGadgetManager.Current.CreateAddVariableDialogFilter(HmiTextGadgetProperties.Link);
        IDialogItemWrapperWithChildren root = null;
        switch (template.TemplateType)
        {
          case HmiTemplateType.Function:
            root = VariableDialogManager.Current.BuildVariableTreeForFunctionBlock(template.AssociatedFunctionBlock, filter);
            break;
          case HmiTemplateType.Program:
            root = VariableDialogManager.Current.BuildVariableTreeForProgram(template.AssociatedProgram, null, filter);
            break;
          case HmiTemplateType.Device:
            root = VariableDialogManager.Current.BuildCategoricalVariableTreeForController(template.AssociatedPlc, filter);
            break;
          case HmiTemplateType.Terminal:
            root = VariableDialogManager.Current.BuildCategoricalVariableTreeForTerminal(template.AssociatedTerminal, filter);
            break;
          default:
            throw new NotImplementedException();
        }

        SelectHmiVariableDialog dlg;
        // Without a tree, an empty single-selection dialog is still shown.
        if (root == null)
          dlg = SelectHmiVariableDialog.Create(Enumerable.Empty<IDialogItemWrapper>(), null, DataGridSelectionMode.Single, default, default, default, default);
        else
          dlg = SelectHmiVariableDialog.Create(root.Children, null, DataGridSelectionMode.Extended, filter, filter, template.ParentItem.GetRefSafe(), canInsertIn);

        var res = await dlg.ShowAsync(GT._("Add Variable"));

        if (res.HasValue)
          using (new ChangeContext("HmiTemplateEditor-AddVariableCommand"))
          {
            var choice = res.Value;

            var result = new List<HmiTextMenuEntry>();
            int i = 0;
            foreach (var item in choice)
            {
              // i counts the choices from 1, so the k-th choice is placed k positions after its
              // sibling entry, keeping the chosen order. Example: a parent at index 3 with three
              // choices gives new siblings at indexes 4, 5 and 6. A choice for which no gadget is
              // created still advances i.
              ++i;
              foreach (var entry in parentEntries)
              {
                var link = SelectHmiVariableDialog.GetHmiLinkFromDialogItem(item);
                var gadget = HmiTextGadgetManager.Current.CreateTextLinkedGadget(link, true);
                if (gadget != null)
                {
                  HmiTextMenuEntry newEntry = null;
                  // Placement: with InsertIn and a non-root entry, the new entry is created as a
                  // child of that entry. A non-root entry without InsertIn gets a sibling after
                  // it. A root or null entry adds to the template's root.
                  if (choice.InsertIn && entry != null && !(entry is HmiTextRootMenuEntry))
                    newEntry = new HmiTextMenuEntry(entry ?? template.RootMenuEntry);
                  else if (entry != null && entry.ParentEntry != null)
                    newEntry = new HmiTextMenuEntry(entry.ParentEntry, null, entry.GetIndex() + i);
                  else
                    newEntry = new HmiTextMenuEntry(template.RootMenuEntry, null);
                  if (newEntry != null)
                  {
                    // The link is set on the gadget first, then the gadget is attached to the new
                    // entry through the TextGadget property.
                    HmiTextGadgetProperties.Link.Set(gadget, link);
                    HmiTextProperties.TextGadget.Set(newEntry, gadget);
                    result.Add(newEntry);
                  }
                }
              }
            }

            // The views are expanded only when entries were inserted inside them, so the new
            // children become visible.
            if (result.Count > 0 && choice.InsertIn)
              foreach (var view in views)
              {
                if (!view.IsExpanded)
                  view.ForceExpand();
              }

            return result;
          }
      }
      catch
      {
      }
      return null;
    }

    #endregion

    #region Add HMI Template Entry
    /// <summary>
    /// Works like AddVariableEntry, but the predicate requires that the single selected entry can
    /// add children instead of checking that it is unlocked.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_AddHmiTemplateEntryCommandImplementation1 = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.AddHmiTemplateEntry, async (entryviews, parentEntry) =>
    {
      if (entryviews == null || !entryviews.Any())
        return;

      var canInsertIn = entryviews.All(view => view.WrappedItem.CanAddChildren);

      await AddHmiTemplateEntryCommandImplementation(entryviews.First().WrappedItem.ParentTemplate, entryviews.Select(entryview => entryview.WrappedItem), entryviews, canInsertIn);
    }, (entryviews, o) => entryviews.Select((entryview, index) => new { Entry = entryview.WrappedItem, Index = index })
      .All(item => item.Index < 1 && item.Entry.CanAddChildren) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));

    /// <summary>
    /// Editor variant: each editor's template root is the parent, and the tasks start one at a time
    /// as the loop awaits them.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_AddHmiTemplateEntryCommandImplementation2 = CommandFactory.Create<HmiTemplateEditorView, object>("IContext", HmiEditorCommands.AddHmiTemplateEntry, async (editors, o) =>
    {
      var tasks = editors.Select(editor => editor.Template).Select(template => AddHmiTemplateEntryCommandImplementation(template, new HmiTextMenuEntry[] { template.RootMenuEntry }));
      foreach (var t in tasks)
        await t;
    }, (editors, o) => editors.Select((editor, index) => new { Entry = editor.Template.RootMenuEntry, Index = index })
      .All(item => item.Index < 1 && item.Entry.CanAddChildren) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));

    /// <summary>
    /// Lists every hmi_text_template item in the global lookup and, for each chosen one, creates
    /// entries holding an HmiTemplateGadget linked to it through TemplateLink. Placement and the
    /// i-based indexing match the variable version. A choice whose document is not a template is
    /// skipped but still advances i. The return value is null on no parents, cancellation, an empty
    /// choice or an exception.
    /// </summary>
    public static async System.Threading.Tasks.Task<IEnumerable<HmiTextMenuEntry>?> AddHmiTemplateEntryCommandImplementation(HmiTextTemplate template, IEnumerable<HmiTextMenuEntry> parentEntries, IEnumerable<HmiTextMenuEntryView>? views = null, bool canInsertIn = false)
    {
      try
      {
        if (!(parentEntries.Any()))
          return null;

        if (views == null)
          views = Enumerable.Empty<HmiTextMenuEntryView>();

        var res = await SelectHmiTemplateDialog.Create(GlobalContext.LookupManager.GlobalLookup["hmi_text_template"].OfType<Document.Item>(), DataGridSelectionMode.Extended, canInsertIn)
          .ShowAsync(GT._("Add Template"));

        // An empty selection is treated like a cancellation and returns null.
        if (res.HasValue && res.Value.Count != 0)
          using (new ChangeContext("HmiTemplateEditor-AddHmiTemplateCommand"))
          {
            var templates = res.Value.Select(v => v.Element?.GetDocument() as HmiTextTemplate).ToList();

            var result = new List<HmiTextMenuEntry>();
            int i = 0;
            foreach (var item in templates)
            {
              ++i;
              if (item == null)
                continue;
              foreach (var entry in parentEntries)
              {
                HmiTextMenuEntry newEntry = null;
                if (res.Value.InsertIn && entry != null && !(entry is HmiTextRootMenuEntry))
                  newEntry = new HmiTextMenuEntry(entry ?? template.RootMenuEntry);
                else if (entry != null && entry.ParentEntry != null)
                  newEntry = new HmiTextMenuEntry(entry.ParentEntry, null, entry.GetIndex() + i);
                else
                  newEntry = new HmiTextMenuEntry(template.RootMenuEntry, null);
                if (newEntry != null)
                {
                  // a template gadget mirrors the chosen template's entries
                  var gadget = new HmiTemplateGadget();
                  HmiTextGadgetProperties.Template.Set(gadget, new TemplateLink(item));
                  HmiTextProperties.TextGadget.Set(newEntry, gadget);
                  result.Add(newEntry);
                }
              }
            }

            if (result.Count > 0 && res.Value.InsertIn)
              foreach (var view in views)
              {
                if (!view.IsExpanded)
                  view.ForceExpand();
              }

            return result;
          }
      }
      catch
      {
      }
      return null;
    }

    #endregion

    #region Re-Order and Levels
    /// <summary>
    /// The first unlocked view is used only to find its editor. The entries that are moved come
    /// from the drag helper's current selection, not from the views passed in.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_HmiEntryMoveDown = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.MoveDown, (views, _) =>
    {
      var view = views.FirstOrDefault(entryView => entryView != null && !entryView.IsLocked);
      (view?.ParentEditor)?.MoveDown(RALROVO.Controls.Wpf.HmiDragAndDrop.HmiDragHelper.GetSelectedDraggableItems().OfType<HmiTextMenuEntryView>());
    },
      (views, _) => Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default) && views.Select(entryview => entryview.WrappedItem).Any(item => item != null && !item.IsLocked));

    /// <summary>
    /// Same pattern as MoveDown; the selection is queried relative to the found view.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_HmiEntryMoveUp = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.MoveUp, (views, _) =>
    {
      var view = views.FirstOrDefault(entryView => entryView != null && !entryView.IsLocked);
      (view?.ParentEditor)?.MoveUp(RALROVO.Controls.Wpf.HmiDragAndDrop.HmiDragHelper.GetSelectedDraggableItems(view).OfType<HmiTextMenuEntryView>());
    },
      (views, _) => Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default) && views.Select(entryview => entryview.WrappedItem).Any(item => item != null && !item.IsLocked));

    #endregion

    #region Move In / Out

    /// <summary>
    /// Indents the selected entries under the editor of the first unlocked view.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_HmiEntryMoveIn = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.EntryMoveIn, (entryviews, o) =>
    {
      var view = entryviews.FirstOrDefault(entryView => entryView != null && !entryView.IsLocked);
      (view?.ParentEditor)?.MoveIn(RALROVO.Controls.Wpf.HmiDragAndDrop.HmiDragHelper.GetSelectedDraggableItems(view).OfType<HmiTextMenuEntryView>());
    },
      (entryviews, o) => Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default) && entryviews.Select(entryview => entryview.WrappedItem).Any(item => item != null && !item.IsLocked));

    /// <summary>
    /// Outdents the selected entries under the editor of the first unlocked view.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_HmiEntryMoveOut = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.EntryMoveOut, (entryviews, o) =>
    {
      var view = entryviews.FirstOrDefault(entryView => entryView != null && !entryView.IsLocked);
      (view?.ParentEditor)?.MoveOut(RALROVO.Controls.Wpf.HmiDragAndDrop.HmiDragHelper.GetSelectedDraggableItems(view).OfType<HmiTextMenuEntryView>());
    },
      (entryviews, o) => Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default) && entryviews.Select(entryview => entryview.WrappedItem).Any(item => item != null && !item.IsLocked));

    #endregion

    #region Unlock Templates

    #region Unlock Entry for Editing and Unlock branch for editing helpers
    /// <summary>
    /// Maps each selected view to the root of its locked branch: the nearest non-mirrored entry,
    /// itself or an ancestor, that holds a template gadget. It then replaces each distinct root
    /// with an editable copy at the same index. The copy gets the root's expansion state, nested
    /// template entries inside it are optionally unlocked as well, and the original view is deleted
    /// last.
    /// </summary>
    private static void UnlockEntriesForEditing(IEnumerable<HmiTextMenuEntryView> entryViews, bool unlockRecursively)
    {
      if (entryViews == null || !entryViews.Any())
        return;
      // DistinctBy on the wrapped entry ensures that a branch is unlocked only once, even when
      // several of its entries are selected.
      var rootLockedEntryViews = entryViews.Select(GetLockedBranchRootEntryView).DistinctBy(view => view.WrappedItem).ToList();

      foreach (var topLockedEntryView in rootLockedEntryViews)
      {
        var topEntry = topLockedEntryView.WrappedItem;

        var duplicatedSubEntry = DuplicateEntryAsUnlocked(topEntry);
        var duplicatedSubEntryView = HmiTextMenuEntryView.GetView(duplicatedSubEntry, null);
        if (duplicatedSubEntryView is null)
          throw new ApplicationException();

        CopyIsExpandedPropertyRecursively(topLockedEntryView, duplicatedSubEntryView);

        // Recursive mode unlocks every template-gadget entry inside the copy. The copied entries
        // are not mirrored, so each of them is its own branch root.
        if (unlockRecursively)
          UnlockEntriesForEditing(duplicatedSubEntryView.SnapshotChildren().FlattenTree(view => view.SnapshotChildren()).Where(view => view.WrappedItem.Gadget is HmiTemplateGadget).ToList(), true);
        
        // The original is removed only after its expansion state has been copied to the duplicate.
        topLockedEntryView.Delete();
      }
    }
    /// <summary>
    /// Copies the expansion state from source to destination recursively. The destination is
    /// expanded before its children are read and set to the source's own state afterwards. Children
    /// are matched by index only when both sides have the same number; otherwise they are left
    /// alone. A matching index that is missing throws.
    /// </summary>
    private static void CopyIsExpandedPropertyRecursively(HmiTextMenuEntryView sourceEntry, HmiTextMenuEntryView? destEntry)
    {
      if (sourceEntry == null || destEntry == null)
        return;

      destEntry.IsExpanded = true;

      var sourceChildViews = sourceEntry.SnapshotChildren();
      var destChildViews = destEntry.SnapshotChildren();

      if (sourceChildViews.Length == destChildViews.Length)
      {
        foreach (var sourceChildEntry in sourceChildViews)
        {
          var index = sourceChildEntry.WrappedItem.GetIndex();
          var destChildView = destChildViews.FirstOrDefault(v => v.WrappedItem.GetIndex() == index);
          if (destChildView == null)
            throw new ApplicationException();
          CopyIsExpandedPropertyRecursively(sourceChildEntry, destChildView);
        }
      }
      destEntry.IsExpanded = sourceEntry.IsExpanded;
    }
    /// <summary>
    /// Replaces a template entry with a static text gadget initialized from it and inserted at the
    /// same index under the same parent, then copies its mirrored children. When the source link is
    /// a DeviceLink to a dataSource item, that source's executable image is loaded. Each
    /// external-variable link under the copy that refers to the same device item is then updated
    /// from the image, and a warning is logged for each link that fails.
    /// </summary>
    private static HmiTextMenuEntry DuplicateEntryAsUnlocked(HmiTextMenuEntry entry)
    {
      var gadget = System.Activator.CreateInstance(HmiTextGadgetDefinitions.StaticTextGadget.Type) as IHmiTextGadget;
      HmiTextGadgetManager.Current.InitHmiTextGadgetFromOtherGadget(gadget, entry.Gadget, true);

      // Recursively duplicate children
      var newEntry = new HmiTextMenuEntry(entry.ParentEntry, gadget, entry.GetIndex());
      
      DuplicateMirroredChildrenEntries(entry, newEntry);

      var link = HmiTextGadgetProperties.Link.Get(entry.Gadget);
      if (link is DeviceLink)
      {
        var parentItem = entry.ParentTemplate.ParentItem;

        var srcDeviceParent = (((DeviceLink)link).TargetObject as Document.Item);
        if (srcDeviceParent.IsItem("dataSource"))
        {
          var itemRef = (link as DeviceLink).ItemReference;
          if (srcDeviceParent != null)
          {
            SharkPLC.ExecutableImage.SharkExecutableImage? image;
            var path = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataSourceProperties.ExecutableImagePath.Get(srcDeviceParent);
            // A failure to load the image is treated as no image, so the link update is skipped
            // without a message.
            try
            {
              image = RALROVO.SharkPLC.IDE.Infrastructure.Service.ExternalImageCache.GetLoadImage(path, false);
            }
            catch
            {
              image = null;
            }
            if (image != null)
            {
              var imParsed=image.VmImageSection.ParsedImage;
              var gadgets = newEntry.FlatChildren.Select(ch => ch.Gadget).OfType<IHmiTextGadget>();
              foreach (var linkInfo in HmiTextGadgetManager.Current.ExtractLinksFromTextGadgets(gadgets, true, true).ToList())
              {
                var textGadget = linkInfo.Item1;
                var lnk = linkInfo.Item2;
                if (lnk is DeviceVariableLink<ExternalVariableLink> deviceVarLink)
                {
                  if (deviceVarLink is DeviceVariableLink<ExternalVariableLink> hls &&
                      (hls.InnerLink is ExternalVariableLink innerLink))
                  {
                    // Only links to the same device item as the unlocked entry are updated from
                    // this image.
                    if (itemRef.Equals((deviceVarLink as DeviceVariableLink<ExternalVariableLink>).ItemReference))
                    {
                      if (!innerLink.UpdateFromImage(imParsed))
                      {
                        // The warning points at the entry's line, its index in the template minus
                        // one, or -1 when no entry is found.
                        var mirrorEntry = HmiTextTemplateManager.Current.GetEntryFromGadget(textGadget);
                        var linkLinePosition = mirrorEntry != null ? mirrorEntry.GetIndexInTemplate() - 1 : -1;
                        CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent
                        {
                          Item = parentItem,
                          SubItems = new Document.Item[] { parentItem },
                          Line = (int)linkLinePosition,
                          Column = 0,
                          Message = SH.Format(GT._("Unable to validate link '{0}'."), innerLink.PathPreview),
                          Category = "UnlockHmiTemplate"
                        });
                        continue;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      return newEntry;
    }
    /// <summary>
    /// Copies only the mirrored children, giving each a new gadget of the same type initialized
    /// from the source and a copy of its inheritance info. The copies keep their source's index
    /// under targetEntry. An entry without a gadget is copied with a null gadget. The walk does not
    /// descend below template gadgets.
    /// </summary>
    private static void DuplicateMirroredChildrenEntries(HmiTextMenuEntry sourceEntry, HmiTextMenuEntry targetEntry)
    {
      foreach (var childEntry in sourceEntry.Children.OfType<HmiMirroredTextMenuEntry>())
      {
        var sourceGadget = childEntry.Gadget;
        IHmiTextGadget? destGadget = null;
        if (sourceGadget != null)
        {
          destGadget = System.Activator.CreateInstance(sourceGadget.GetType()) as IHmiTextGadget;
          HmiTextGadgetManager.Current.InitHmiTextGadgetFromOtherGadget(destGadget, sourceGadget, false);
          HmiTextGadgetProperties.PropertyInheritanceInfo.Set(destGadget, new HmiPropertyInheritanceInfo(sourceGadget.InheritanceInfo));
        }

        var newEntry = new HmiTextMenuEntry(targetEntry, destGadget, childEntry.GetIndex());

        if (!(sourceGadget is HmiTemplateGadget))
          DuplicateMirroredChildrenEntries(childEntry, newEntry);
      }
    }
    /// <summary>
    /// Walks up through parent entry views until it reaches a non-mirrored entry with a template
    /// gadget. It throws if an entry on the way cannot be unlocked or if the top is reached without
    /// finding one.
    /// </summary>
    private static HmiTextMenuEntryView GetLockedBranchRootEntryView(HmiTextMenuEntryView view)
    {
      while (view.WrappedItem != null)
      {
        if (!view.WrappedItem.CanUnlock)
          throw new ApplicationException();
        if (!(view.WrappedItem is HmiMirroredTextMenuEntry) && view.WrappedItem.Gadget is HmiTemplateGadget) // found: not mirrored entry with template
          return view;
        view = view.ParentEntryView;
      }
      throw new ApplicationException();
    }
    #endregion

    /// <summary>
    /// Unlocks only the selected branches; enabled when every selected entry can be unlocked. The
    /// work runs inside one change context.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_UnlockEntryForEditingCommandImplementation = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.UnlockEntryForEditing,
      (entryviews, param) =>
      {
        if (entryviews == null || !entryviews.Any())
          return;

        using (new ChangeContext("HmiTemplateEditor-UnlockTemplateEntry"))
        {
          UnlockEntriesForEditing(entryviews, false);
        }
      }, (entryviews, o) => entryviews.Select(entryview => entryview.WrappedItem).All(entry => entry.CanUnlock) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));

    /// <summary>
    /// Same as above, but template entries nested inside the unlocked copy are unlocked as well.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_UnlockEntryRecursivelyForEditingCommandImplementation = CommandFactory.Create<HmiTextMenuEntryView, object>("IContext", HmiEditorCommands.UnlockEntryRecursivelyForEditing,
      (entryviews, param) =>
      {
        if (entryviews == null || !entryviews.Any())
          return;

        using (new ChangeContext("HmiTemplateEditor-UnlockTemplateEntry"))
        {
          UnlockEntriesForEditing(entryviews, true);
        }
      }, (entryviews, o) => entryviews.Select(entryview => entryview.WrappedItem).All(entry => entry.CanUnlock) && Behavior.Rules.SolutionRules.GlobalSolutionCommandCanExecutePredicate(default));


    /// <summary>
    /// Exports each selected template as a text preview. A template that is not loaded and has no
    /// root entry is skipped. One that is not loaded but has a root entry first triggers a
    /// references update. Unlike the other commands, the predicate uses the global command
    /// predicate and not the solution one.
    /// </summary>
    [CommandImplementation]
    private static ICommand m_ExportMenuToTextFile = CommandFactory.Create<Document.Item, object>("IContext", SolutionItemCommandsHmiText.ExportTemplatePreview, async (items, par) =>
    {
      foreach (var tpl in items.WhereIsItem("hmi_text_template").Select(item => item.GetDocument()).OfType<HmiTextTemplate>())
      {
        if (!tpl.IsLoaded)
        {
          if (tpl.RootMenuEntry == null)
            continue;
          Document.ReferencesManager.Update();
        }

        var res = await new ExportTemplatePreviewDialog(tpl.TemplateName)
          .ShowAsync(SH.Format(GT._("Export {0} to text file"), tpl.TemplateName + tpl.Postfix)).OnResult();

        // ChangeExtension replaces whatever extension was typed: menu.csv becomes menu.txt, and
        // menu becomes menu.txt.
        var outputPath = Path.ChangeExtension(Path.Combine(res.Path, res.FileName), ".txt");

        var exporter = new HmiTextTemplatePreviewGenerator(tpl);
        exporter.ExportPreview(outputPath);
      }
    }, (items, par) =>
    {
      return items.WhereIsItem("hmi_text_template").Any() && Behavior.Rules.SolutionRules.GlobalCommandCanExecutePredicate(default);
    });
    #endregion
  }
}
