/*
 * Builds the trees of wrapper items that variable selection dialogs show, from two sources. For
 * programs and function blocks, the IDE library elements and variable models are walked, and
 * imported expander plugins add extra children. For controllers, data sources and terminals, the
 * namespaces of a parsed VM image are walked and then regrouped into Programs, HW Variables and
 * Global Variables folders. A Delve method attaches a node to its parent only after
 * ShouldIncludeSelfOrAnyDescendant accepts it, and that method stores its answer on the wrapper. A
 * HashSet of library elements shared through one build records which types the expanders had
 * nothing for.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using static RALROVO.Core.Gettext.GT;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  /// <summary>
  /// Used through the single instance exposed by Current. Its public Build methods return a
  /// finished root wrapper, or null when the input does not resolve to the expected kind of
  /// element.
  /// </summary>
  public class VariableDialogManager
  {
    /// <summary>
    /// The instance is created on first access to Current, and only then does the constructor
    /// compose the expander imports.
    /// </summary>
    private static readonly Lazy<VariableDialogManager> m_Instance = new Lazy<VariableDialogManager>(() => new VariableDialogManager());
    public static VariableDialogManager Current => m_Instance.Value;

    /// <summary>
    /// Folder captions are translated through the Gettext _ call on every read, so they follow the
    /// active language.
    /// </summary>
    public static string ProgramsFolderName => _("Programs");
    public static string HwVariablesFolderName => _("HW Variables");
    public static string GlobalVariablesFolderName => _("Global Variables");

    private VariableDialogManager()
    {
      // Fills m_fbExpanders and m_progExpanders from the global container. The Delve methods read
      // these arrays directly, so composition has to finish before any tree is built.
      AttributedModelServices.ComposeParts(GlobalContext.Container, this);
    }

    /// <summary>
    /// Every function block expander is asked for extra children of a function block. Each one is
    /// created only when its Value is first read.
    /// </summary>
    [ImportMany]
    private Lazy<IFunctionBlockVariableExpander>[] m_fbExpanders;

    /// <summary>
    /// Program expanders add extra children at the root of a program tree, after the program's own
    /// variables.
    /// </summary>
    [ImportMany]
    private Lazy<IProgramVariableExpander>[] m_progExpanders;
		
		
		/// <summary>
		/// Resolves the reference and hands it to the Program overload. It returns null when the
		/// reference is null or does not point at a Program. Passing the same nonExpandable set for
		/// several programs lets them share what is known about types that have no expansions.
		/// </summary>
		public ProgramWrapper BuildVariableTreeForProgram(LibraryElementReference programRefer, HashSet<LibraryElement> nonExpandable = null, Func<IDialogItemWrapper, bool> filter = null)
    {
      if (programRefer != null)
      {
        var program = programRefer.Element as Program;
        if (program != null)
          return BuildVariableTreeForProgram(program, nonExpandable, filter);
      }

      return null;
    }

    /// <summary>
    /// Builds variable tree for given program in IDE - used for variables "intellisense" purposes.
    /// </summary>
    /// <param name="program">Program to build variable tree for</param>
    /// <returns>Variable tree for program</returns>
    public ProgramWrapper BuildVariableTreeForProgram(Program program, HashSet<LibraryElement> nonExpandableCache = null, Func<IDialogItemWrapper, bool> filter = null)
    {
      // Only children that VariableManager knows by full name become variables. A child with no
      // model is skipped without notice.
      var rootWrapper = new ProgramWrapper(program.GetRef());
      // Without a caller-supplied set, the cache lives only for this one program tree.
      nonExpandableCache = nonExpandableCache ?? new HashSet<LibraryElement>();
      foreach (LibraryElement child in program.Children)
      {
        var model = VariableManager.Current.Get(child.FullNameIdentifier);
        if (model != null)
        {
          var variableWrapper = new VariableWrapper(model, model.Variable);
          // The variable is attached only when it, or something below it, passes the filter.
          if (DelveFromVariableModel(model, variableWrapper, nonExpandableCache, filter))
            rootWrapper.AddChild(variableWrapper);
        }
      }
      // The program expanders are tried once per cache. If none of them yields anything, the
      // program is recorded, and later builds that use the same set skip the expanders for it.
      if (!nonExpandableCache.Contains(program))
      {
        // An enumerator tests for emptiness without building a list. Expansion items go into the
        // root without the filter check that the variables get.
        using (var expansions = m_progExpanders.Select(lazy => lazy.Value).SelectMany(expander => expander.Expand(program)).GetEnumerator())
        {
          if (!expansions.MoveNext())
          {
            nonExpandableCache.Add(program);
          }
          else
          {
            do
            {
              rootWrapper.AddChild(expansions.Current);
            } while (expansions.MoveNext());
          }
        }
      }

      // The root is returned even when the filter removed every child. The root itself is never
      // tested against the filter.
      return rootWrapper;
    }

    /// <summary>
    /// Builds variable tree for given function block in IDE - used for variables "intellisense" purposes.
    /// </summary>
    /// <param name="functionBlockRefer">Reference to the function block to build variable tree for</param>
    /// <returns>Variable tree for function block</returns>
    public LibraryElementWrapper BuildVariableTreeForFunctionBlock(LibraryElementReference functionBlockRefer, Func<IDialogItemWrapper, bool> filter = null)
    {
      // A null reference, or one that does not resolve to a FunctionBlockType, gives null.
      if (functionBlockRefer != null)
      {
        var functionBlock = functionBlockRefer.Element as FunctionBlockType;
        if (functionBlock != null)
          return BuildVariableTreeForFunctionBlock(functionBlock, filter);
      }

      return null;
    }

    /// <summary>
    /// Builds variable tree for given function block in IDE - used for variables "intellisense" purposes.
    /// </summary>
    /// <param name="fb">Function block to build variable tree for</param>
    /// <returns>Variable tree for functon block</returns>
    public LibraryElementWrapper BuildVariableTreeForFunctionBlock(FunctionBlockType fb, Func<IDialogItemWrapper, bool> filter = null)
    {
      // The root is created with false, while super-block nodes made in DelveLibraryElement use
      // true.
      var rootWrapper = new LibraryElementFbWrapper(fb, false);
      // Each call starts a fresh cache, so separate function block trees do not share expansion
      // results.
      var nonExpandableCache = new HashSet<LibraryElement>();
      // The include result is ignored here; the caller always gets the root, even when it is
      // empty.
      DelveLibraryElement(fb, rootWrapper, nonExpandableCache, filter);
      return rootWrapper;
    }

    /// <summary>
    /// Fills wrapper with everything reachable from current and reports whether wrapper passes the
    /// filter. For a function block, it adds the expander items, then its super block as a separate
    /// node. For a Variable, it descends into the variable's type, adding the type's content
    /// straight into the same wrapper. It then walks all child library elements except methods,
    /// each under a new wrapper.
    /// </summary>
    public bool DelveLibraryElement(LibraryElement current, IDialogItemWrapperWithChildren wrapper, HashSet<LibraryElement> nonExpandable, Func<IDialogItemWrapper, bool> filter)
    {
      //wykonaj rozwijadla on FB
      if (current is FunctionBlockType fb)
      {
        // The cache blocks only the expander step. The super block and the child elements are
        // still walked for a type that is in the cache.
        if (!nonExpandable.Contains(fb))
        {
          // Items from every expander are gathered first, so the decision to record the type is
          // based on all of them together.
          var allChildern = new List<IDialogItemWrapper>();
          for (int i = 0; i < m_fbExpanders.Length; ++i)
          {
            foreach (var child in m_fbExpanders[i].Value.Expand(fb))
            {
              if (ShouldIncludeSelfOrAnyDescendant(child, filter))
              {
                allChildern.Add(child);
              }
            }
          }

          // The count is taken after filtering. A type whose expansions all fail the filter is
          // therefore recorded too, and later calls with the same set add no expansions for it.
          if (allChildern.Count == 0)
          {
            nonExpandable.Add(current);
          }
          else
          {
            foreach (var child in allChildern)
            {
              wrapper.AddChild(child);
            }
          }
        }
        //expand base
        if (fb.SuperBlock != null)
        {
          // The super block gets a node of its own, attached only if something in it survives the
          // filter. It recurses up the inheritance chain.
          var wr = new LibraryElementFbWrapper(fb.SuperBlock, true);
          if (DelveLibraryElement(fb.SuperBlock, wr, nonExpandable, filter))
            wrapper.AddChild(wr);
        }
      }
      //wykonaj expandowanie na dzieciach zmiennych
      if (current is Variable)
      {
        // Function block and structure types add their members directly under the variable's
        // wrapper, so no separate type node appears.
        var type = (current as Variable).Type;
        //variable that have childs: (fb, structure czy nie ...)
        if (type is FunctionBlockType)
        {
          DelveLibraryElement(type, wrapper, nonExpandable, filter);
        }
        if (type is StructureType)
        {
          DelveLibraryElement(type, wrapper, nonExpandable, filter);
        }

        if (type is ArrayType)
        {
          // Array variables are expanded element by element in DelveFbArray.
          DelveFbArray(type as ArrayType, wrapper, nonExpandable, filter);
        }
      }

      //przejscie po dzeciach
      foreach (LibraryElement child in current.Children.OfType<LibraryElement>())
      {
        // Methods are never shown as selectable children.
        if (child is Method) continue;
        var wr = new LibraryElementWrapper(child);
        if (DelveLibraryElement(child, wr, nonExpandable, filter))
          wrapper.AddChild(wr);
      }
      // This is called after all children are attached, because the stored filter result depends
      // on the children present at that moment.
      return ShouldIncludeSelfOrAnyDescendant(wrapper, filter);
    }

    /// <summary>
    /// With no filter, it always returns true and stores nothing. Otherwise it returns the stored
    /// VisibilityFilterCache if there is one. If not, it evaluates the item and, when the item
    /// fails and is structured, its descendants, stopping at the first match. For example, with a
    /// filter that matches "Speed", a struct node "Motor" fails by itself, its child "Speed"
    /// passes, and both end up stored as true.
    /// </summary>
    public static bool ShouldIncludeSelfOrAnyDescendant(IDialogItemWrapper item, Func<IDialogItemWrapper, bool> filter)
    {
      if (filter == null)
      {
        return true;
      }
      else
      {
        // A stored answer is returned as it is, so a node first evaluated while it had no children
        // keeps its earlier result.
        if (item.VisibilityFilterCache != null)
        {
          return item.VisibilityFilterCache.Value;
        }

        // The filter runs on the item itself first; descendants are consulted only when that
        // fails.
        bool result = filter(item);
        if (result == false && item is IDialogItemWrapperWithChildren)
        {
          var structured = item as IDialogItemWrapperWithChildren;
          // Only wrappers that report IsStructured are searched below; the children of other
          // wrappers do not count.
          if (structured.IsStructured)
          {
            foreach (var se in structured.Children)
            {
              result |= ShouldIncludeSelfOrAnyDescendant(se, filter);
              if (result) break;
            }
          }
        }

        // Storing the result makes later checks from parent levels cost nothing. It also means
        // repeated checks do not walk the subtree again.
        item.VisibilityFilterCache = result;
        return result;
      }
    }

    /// <summary>
    /// Deves the type of the fb array.
    /// </summary>
    /// <remarks>DEEP RECURSIVE !!! </remarks>
    private void DelveFbArray(ArrayType type, IDialogItemWrapperWithChildren wrapper, HashSet<LibraryElement> nonExpandable, Func<IDialogItemWrapper, bool> filter)
    {
      // The wrapper's Element is given to every element item so that each one refers to the array
      // variable.
      var arrVariable = (wrapper as IDialogItemWrapperWithLibraryElement).Element;
      int overallElementCount = type.OverallElementCount;
      var dims = type.Dimensions;

      // currentPos works as an odometer over the dimensions, starting at each LowIndex, with
      // dimension 0 changing fastest.
      int[] currentPos = new int[dims.Length];
      for (int i = 0; i < dims.Length; i++)
      {
        currentPos[i] = dims[i].LowIndex;
      }

      bool firstPassed = true;
      // Exactly OverallElementCount items are produced, and this count alone ends the loop.
      for (int ii = 0; ii < overallElementCount; ++ii)
      {
        int j = 0;
        // This loop carries overflow. A dimension that has passed its HighIndex is reset to
        // LowIndex and the next one is advanced. For dims [1..2, 0..1], the positions come out as
        // (1,0), (2,0), (1,1), (2,1): at (3,0) dimension 0 resets to 1 and dimension 1 moves to 1.
        while (currentPos[j] > dims[j].HighIndex)
        {
          currentPos[j] = dims[j].LowIndex;
          j++;

          // Stops the carry once the last dimension has nowhere left to move, so it is never
          // pushed past its high index.
          if (j + 1 == dims.Length && currentPos[j] + 1 > dims[j].HighIndex)
          {
            break;
          }

          currentPos[j]++;
        }

        var fake = new LibraryElementArrayItemWrapper(currentPos, arrVariable);
        // Every element is delved with the same element type and the same shared cache.
        bool expanded = DelveLibraryElement(type.ElementType, fake, nonExpandable, filter);

        // Only the first element decides. If it has no includable content, the method returns
        // before anything is added and the whole array is left empty. Later elements share
        // ElementType and are added without checking their own result.
        if (firstPassed)
        {
          firstPassed = false;
          if (!expanded) return;
        }
        wrapper.AddChild(fake);

        // The increment is applied after the item is created; an overflow is carried at the start
        // of the next pass.
        currentPos[0]++;
      }
    }

    #region STProgramParts section

    /// <summary>
    /// Deves from namespace - namespace can consist of variables/namespaces itp..
    /// </summary>
    private bool DelveFromNamespace(NamespaceSection scope, IDialogItemWrapperWithChildren parent, string moduleName, HashSet<LibraryElement> nonExpandable, Func<IDialogItemWrapper, bool> filter)
    {
      // Maps the sections of a compiled namespace back to library elements in the module named
      // moduleName, then builds the IDE-side trees for them. It returns whether parent passes the
      // filter once all children are in.
      foreach (var child in scope.ChildSections)
      {
        // Internal sections of any kind are left out of the tree.
        if (child.IsInternal()) continue;
        if (child is ExecSection)
        {
          var wref = LibraryElementReference.Create((child as ExecSection).GetFullNameIdentifier(), moduleName);
          // Only exec sections that resolve to a Program become nodes. Other exec sections, and
          // those that do not resolve, are skipped.
          if (wref.IsResolved && wref.Element is Program)
          {
            var prog = BuildVariableTreeForProgram(wref, nonExpandable, filter);
            // Program trees are attached even when the filter removed all of their content.
            parent.AddChild(prog);
          }
        }
        if (child is VariableSection)
        {
          var variableSection = child as VariableSection;
          var cref = LibraryElementReference.Create(variableSection.GetFullNameIdentifier(), moduleName);
          if (cref.IsResolved)
          {
            // The reference only confirms that the section resolves. The model is then looked up
            // by the section's identifier, and a missing model skips the variable.
            var globalModel = VariableManager.Current.Get(variableSection.GetFullNameIdentifier());
            if (globalModel != null)
            {
              var variableWrapper = new VariableWrapper(globalModel, globalModel.Variable);
              if (DelveFromVariableModel(globalModel, variableWrapper, nonExpandable, filter))
                parent.AddChild(variableWrapper);
            }
          }
        }
        // Nested namespaces recurse with the same module name and cache, and are attached only if
        // their content passes.
        if (child is NamespaceSection)
        {
          var nsSection = child as NamespaceSection;
          var nsRef = LibraryElementReference.Create(nsSection.GetFullNameIdentifier(), moduleName);
          if (nsRef.IsResolved)
          {
            var nswrp = new NamespaceWrapper(nsRef);
            if (DelveFromNamespace(nsSection, nswrp, moduleName, nonExpandable, filter))
              parent.AddChild(nswrp);
          }
        }
      }

      // The result includes parent itself, so a namespace whose own name matches the filter is
      // kept even with no matching children.
      return ShouldIncludeSelfOrAnyDescendant(parent, filter);
    }

    /// <summary>
    /// Deves from variable model - model for given variable
    /// </summary>
    public bool DelveFromVariableModel(VariableModel model, IDialogItemWrapperWithChildren wrapper, HashSet<LibraryElement> nonExpandableCache, Func<IDialogItemWrapper, bool> filter)
    {
      // Turns each VariableModel child into a VariableWrapper and recurses into that child's model
      // children. Function block types get expander items before the recursion. A child is
      // attached only if it passes the filter.
      foreach (var child in model.Children.OfType<VariableModel>())
      {
        if (child.Variable != null)
        {
          var fakeModel = new VariableWrapper(child, child.Variable);
          // Only function block typed variables are offered to the expanders; other types get
          // their content from the model children alone.
          if (child.Type is FunctionBlockType)
          {
            // Expansions are tried once per type within one cache. A type recorded as having none
            // is skipped for every later variable of that type.
            if (!nonExpandableCache.Contains(child.Type))
            {
              //for compatibility reason whe have to expande whole list
              var expansions = m_fbExpanders.Select(lazy => lazy.Value).SelectMany(expander => expander.Expand(child.Type as FunctionBlockType)).ToList();
              if (expansions.Count == 0)
              {
                nonExpandableCache.Add(child.Type);
              }
              else
              {
                foreach (var fbc in expansions)
                {
                  fakeModel.AddChild(fbc);
                }
              }
            }
          }
          // Expander items are already inside fakeModel, so the filter check that follows takes
          // them into account along with the model children.
          if (DelveFromVariableModel(child, fakeModel, nonExpandableCache, filter))
            wrapper.AddChild(fakeModel);
        }
        else //dataPoint has no variable but can by an FB
        {
          // For a model without a Variable, the wrapper is built from the model and its Type
          // instead.
          var fakeModel = new VariableWrapper(child, child.Type);
          // This branch consults the cache and runs the expanders without first checking that the
          // type is a FunctionBlockType. The list it builds is handled the same way as above.
          if (!nonExpandableCache.Contains(child.Type))
          {
            var expansions = m_fbExpanders.Select(lazy => lazy.Value).SelectMany(expander => expander.Expand(child.Type as FunctionBlockType)).ToList();
            if (expansions.Count == 0)
            {
              nonExpandableCache.Add(child.Type);
            }
            else
            {
              foreach (var fbc in expansions)
              {
                fakeModel.AddChild(fbc);
              }
            }
          }
          if (DelveFromVariableModel(child, fakeModel, nonExpandableCache, filter))
            wrapper.AddChild(fakeModel);
        }
      }
      return ShouldIncludeSelfOrAnyDescendant(wrapper, filter);
    }

    #endregion

    #region DataSource section

    /// <summary>
    /// Resolves only to an Item whose TypeId is "controller"; anything else gives null.
    /// </summary>
    public DeviceWrapper BuildCategoricalVariableTreeForController(ItemReference controllerRefer, Func<IDialogItemWrapper, bool> filter = null)
    {
      if (controllerRefer != null && controllerRefer.Element is Item controller && controller.TypeId == "controller")
        return BuildCategoricalVariableTreeForController(controller, filter);
      return null;
    }

    /// <summary>
    /// A controller with no "solution" ancestor gives null. A controller with a parsed image gets
    /// the three-folder tree. Otherwise it gets a device node holding one error item.
    /// </summary>
    public DeviceWrapper BuildCategoricalVariableTreeForController(Item controller, Func<IDialogItemWrapper, bool> filter = null)
    {
      if (controller.ParentsFirstOrDefault("solution") is null)    //controller has no parent
        return null;
      // moduleTree is a lazy sequence. The image is only walked when ControllerTreeBuilder
      // enumerates it in its constructor.
      if (BuildModuleVariableTreeForController(controller, out var moduleTree, filter))
      {
        var treeBuilder = new ControllerTreeBuilder(moduleTree, controller);
        return treeBuilder.Result;
      }
      else
      {
        var deviceWrapper = new DeviceWrapper(controller);
        var dummy = new DummyWrapper(_("Missing image, Recompile Solution"), _("Error"));
        // Pre-setting the stored filter result keeps the error item visible under any filter.
        dummy.VisibilityFilterCache = true;
        deviceWrapper.AddChild(dummy);
        return deviceWrapper;
      }
    }

    /// <summary>
    /// Resolves only to an Item whose TypeId is "dataSource".
    /// </summary>
    public DeviceWrapper BuildCategoricalVariableTreeForDataSource(ItemReference datasourceRefer, Func<IDialogItemWrapper, bool> filter)
    {
      if (datasourceRefer != null && datasourceRefer.Element is Item datasource && datasource.TypeId == "dataSource")
        return BuildCategoricalVariableTreeForDataSource(datasource, filter);
      return null;
    }

    /// <summary>
    /// Same shape as the controller overload, but the image is loaded from the data source's
    /// executable image file. This overload does not check TypeId.
    /// </summary>
    public DeviceWrapper BuildCategoricalVariableTreeForDataSource(Item datasource, Func<IDialogItemWrapper, bool> filter)
    {
      if (datasource.ParentsFirstOrDefault("solution") is null)    //datasource has no parent
        return null;
      // The module sequence is again lazy and is walked inside the DataSourceTreeBuilder
      // constructor.
      if (BuildModuleVariableTreeForDataSource(datasource, out var moduleTree, filter))
      {
        var treeBuilder = new DataSourceTreeBuilder(moduleTree, datasource);
        return treeBuilder.Result;
      }
      else
      {
        var deviceWrapper = new DeviceWrapper(datasource);
        // The error text differs from the controller case because here the file may be missing or
        // unreadable.
        var dummy = new DummyWrapper(_("Missing or Invalid image"), _("Error"));
        dummy.VisibilityFilterCache = true;
        deviceWrapper.AddChild(dummy);
        return deviceWrapper;
      }
    }

    //zakłada że wszędzi jest wykorzystujemy DeviceWrappery - można to zmienić ale dimo wszystko zakładam że mamy device wrappera
    //BEWARE!!! This function is not UI thread safe !
    public DeviceWrapper BuildCategoricalVariableTreeForTerminal(ItemReference terminalRefer, Func<IDialogItemWrapper, bool> filter)
    {
      if (terminalRefer != null && terminalRefer.Element is Item terminal && terminal.TypeId == "terminal")
        return BuildCategoricalVariableTreeForTerminal(terminal, filter);
      return null;
    }

    /// <summary>
    /// Gathers the distinct devices assigned through the terminal's channels, keeps those still
    /// under a solution, and builds each one's tree under a single terminal node.
    /// </summary>
    public DeviceWrapper BuildCategoricalVariableTreeForTerminal(Item terminal, Func<IDialogItemWrapper, bool> filter = null)
    {
      if (terminal.ParentsFirstOrDefault("solution") is null)    //terminal has no parent
        return null;
      //ex: terminal --> channel[] -->  assigned device
      var devices = terminal.Children.WhereIsItem("terminalChannel").OfType<Item>()
        .SelectMany(channel => (IEnumerable<object>)channel.Children).WhereIsItem("terminalAssignedDevice").OfType<Item>()
        .Select(tad => TerminalAssignedDeviceProperties.DeviceReference.Get(tad))
        .OfType<ItemReference>().Select(refer => refer.Element).OfType<Item>()
        .Distinct().Where(device => device.ParentsFirstOrDefault("solution") != null).ToList();
      // The terminal node is returned even when no device is assigned.
      DeviceWrapper deviceWrapper = new DeviceWrapper(terminal);
      foreach (var device in devices)
      {
        IDialogItemWrapper dialogItemWrapper = null;
        // Any device that is not a controller is built through the data-source path, which does
        // not look at TypeId.
        if (device.TypeId == "controller")
          dialogItemWrapper = this.BuildCategoricalVariableTreeForController(device, filter);
        else
          dialogItemWrapper = this.BuildCategoricalVariableTreeForDataSource(device, filter);
        // Null results are dropped; with the solution check already applied, these are rare.
        if (dialogItemWrapper != null)
          deviceWrapper.AddChild(dialogItemWrapper);
      }
      return deviceWrapper;
    }

    /// <summary>
    /// Reports false with an empty sequence when the controller has no parsed VM image. The tree
    /// itself is built lazily by the iterator.
    /// </summary>
    public bool BuildModuleVariableTreeForController(Item controller, out IEnumerable<ModuleWrapper> moduleTree, Func<IDialogItemWrapper, bool> filter)
    {
      // The image comes from the controller's compilation properties, so it reflects the most
      // recent compilation stored there.
      Image img = CompilationProperties.ParsedVmImageProperty.Get(controller);
      if (img != null)
      {
        moduleTree = BuildModuleWrappersFromControllerImage(img, filter);
        return true;
      }
      else
      {
        moduleTree = Enumerable.Empty<ModuleWrapper>();
        return false;
      }
    }

    /// <summary>
    /// Yields one ModuleWrapper per user module whose tree passes the filter. Because this is an
    /// iterator, each enumeration walks the image again.
    /// </summary>
    private IEnumerable<ModuleWrapper> BuildModuleWrappersFromControllerImage(Image img, Func<IDialogItemWrapper, bool> filter)
    {
      // Only module namespaces count, and modules from the base library or marked internal are
      // left out.
      var ns = img.Namespaces.Where(n => n.IsModule() && !n.IsInBaselib() && !n.IsInternal());
      // One cache covers every module in this enumeration, so a type found to have no expansions
      // in one module is skipped in the others.
      var nonExpandable = new HashSet<LibraryElement>();
      foreach (var module in ns)
      {
        var mod = new ModuleWrapper(module.Name);
        // A module appears only if DelveFromNamespace accepts it under the filter.
        if (DelveFromNamespace(module, mod, module.Name, nonExpandable, filter))
        {
          yield return mod;
        }
      }
    }

    /// <summary>
    /// Resolves the image path relative to the nearest definition stream directory and loads it
    /// through ExternalImageCache. Any exception during path resolution or loading ends in false
    /// with an empty sequence.
    /// </summary>
    public bool BuildModuleVariableTreeForDataSource(Item datasource, out IEnumerable<ModuleWrapper> moduleTree, Func<IDialogItemWrapper, bool> filter = null)
    {
      Image img = null;
      try
      {
        // The outer try covers reading the properties and building the path.
        var baseDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(datasource);
        var path = DataSourceProperties.ExecutableImagePath.Get(datasource);
        var realpath = RALROVO.Core.Utility.FilePathHelpers.GetAbsolutePath(baseDir, path);
        try
        {
          // The inner try covers loading the file and reaching the parsed image section.
          var cachedImage = ExternalImageCache.GetLoadImage(realpath, false);
          img = cachedImage.VmImageSection.ParsedImage;
        }
        catch
        {
          img = null;
        }
      }
      catch
      {
        img = null;
      }

      // img may also be null without an exception, if the cache returned an image whose section
      // holds no parsed image.
      if (img != null)
      {
        moduleTree = BuildModuleWrappersFromDataSourceImage(img, filter);
        return true;
      }
      else
      {
        moduleTree = Enumerable.Empty<ModuleWrapper>();
        return false;
      }
    }

    /// <summary>
    /// Unlike the controller variant, no expansion cache is used. The filter is checked after the
    /// void delve finishes.
    /// </summary>
    private IEnumerable<ModuleWrapper> BuildModuleWrappersFromDataSourceImage(Image img, Func<IDialogItemWrapper, bool> filter)
    {
      var ns = img.Namespaces.Where(n => n.IsModule() && !n.IsInBaselib() && !n.IsInternal());
      foreach (var module in ns)
      {
        var mod = new ModuleWrapper(module.Name);
        // Fills mod with programs, variables and nested namespaces straight from the image
        // sections.
        DelveFromDataSourceNamespace(module, mod, module.Name, filter);
        // Modules with nothing left after filtering are not yielded.
        if (ShouldIncludeSelfOrAnyDescendant(mod, filter))
        {
          yield return mod;
        }
      }
    }

    /// <summary>
    /// Deves from data source namespace - programs, global variables and nested namespaces of a compiled image.
    /// </summary>
    private void DelveFromDataSourceNamespace(NamespaceSection scope, IDialogItemWrapperWithChildren parent, string moduleName, Func<IDialogItemWrapper, bool> filter)
    {
      // Builds data-source wrappers straight from image sections, without looking up IDE library
      // elements. Exec sections become programs, variable sections become variables, and namespace
      // sections recurse.
      foreach (var child in scope.ChildSections)
      {
        if (child.IsInternal()) continue;
        if (child is ExecSection)
        {
          var execSection = child as ExecSection;
          // Exec sections with a return type are not shown; only sections without a prototype or
          // without a return type count as programs.
          if (execSection.Prototype == null || execSection.Prototype.ReturnType == null)
          {
            var programWrapper = new DataSourceProgramWrapper(execSection);
            // A program's variables come from its own variable sections. Each one is expanded
            // through DelveFromType before the filter check.
            foreach (var variableSection in execSection.ChildSections.OfType<VariableSection>())
            {
              // Internal variables are recognized here by their Metadata flag, not by IsInternal.
              if (variableSection.Metadata.HasFlag(Metadata.Internal)) continue;
              var variableWrapper = new DataSourceVariableWrapper(variableSection, false);
              DelveFromType(variableSection.Type, variableWrapper, filter);
              if (ShouldIncludeSelfOrAnyDescendant(variableWrapper, filter))
                programWrapper.AddChild(variableWrapper);
            }
            if (ShouldIncludeSelfOrAnyDescendant(programWrapper, filter))
              parent.AddChild(programWrapper);
          }
        }
        else if (child is VariableSection)
        {
          var variableSection = child as VariableSection;
          // Namespace-level variables pass true, while program variables pass false.
          var variableWrapper = new DataSourceVariableWrapper(variableSection, true);
          DelveFromType(variableSection.Type, variableWrapper, filter);
          if (ShouldIncludeSelfOrAnyDescendant(variableWrapper, filter))
            parent.AddChild(variableWrapper);
        }
        else if (child is NamespaceSection)
        {
          var nsSection = child as NamespaceSection;
          var nswrp = new DataSourceNamespaceWrapper(nsSection);
          // Nested namespaces keep the module name and are attached only when something in them
          // passes.
          DelveFromDataSourceNamespace(nsSection, nswrp, moduleName, filter);
          if (ShouldIncludeSelfOrAnyDescendant(nswrp, filter))
            parent.AddChild(nswrp);
        }
      }
    }
    #endregion

    #region Compiled code section
    /// <summary>
    /// Deves the type of the fb.
    /// </summary>
    /// <remarks>DEEP RECURSIVE !!! </remarks>
    private void DelveFromType(DataTypeSection type, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      // Primitive and enum types are leaves. A derived type is unwrapped to the type it refers to,
      // and the other kinds dispatch to their own walkers.
      if (type is PrimitiveTypeSection || type is EnumSection) return;
      // After the derived type is unwrapped, the checks below still run on the original section,
      // which matches at most one of them.
      if (type is DerivedTypeSection)
        DelveFromType((type as DerivedTypeSection).Type, parent, filter);
      if (type is FBSection)
        DelveFromFb(type as FBSection, parent, filter);
      if (type is StructSection)
        DelveFromStruct(type as StructSection, parent, filter);
      if (type is ArraySection)
        DelveFromArray(type as ArraySection, parent, filter);
    }

    /// <summary>
    /// Adds one field node per non-internal struct field, each expanded through its own type and
    /// kept only if it passes.
    /// </summary>
    private void DelveFromStruct(StructSection structSection, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      foreach (var field in structSection.Fields)
      {
        // Fields marked Internal are hidden at every nesting level.
        if (field.Metadata.HasFlag(Metadata.Internal)) continue;
        var childWrapper = new DataSourceFieldWrapper(field);
        DelveFromType(field.Type, childWrapper, filter);
        if (ShouldIncludeSelfOrAnyDescendant(childWrapper, filter))
          parent.AddChild(childWrapper);
      }
    }

    private void DelveFromArray(ArraySection array, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      //nested arrays
      if (array.Type is ArraySection)
      {
        // An array of arrays is treated as one multi-dimensional array. The outer section goes
        // first in the list, and the flat loop below is skipped.
        DelveMultiArray(array.Type as ArraySection, new ArraySection[] { array }, parent, filter);
        return;
      }

      // Names show the real index. With LowIndex 1 and Count 3, the items are "[1]", "[2]" and
      // "[3]".
      for (int i = 0; i < array.Count; ++i)
      {
        var childWrapper = new DataSourceFieldWrapper("[" + (i + array.LowIndex) + "]", array.Type, Metadata.None);
        DelveFromType(array.Type, childWrapper, filter);
        // If the first element fails the filter, the whole array is left empty. Later elements are
        // added without a check, since they share the same element type.
        if (i == 0 && !ShouldIncludeSelfOrAnyDescendant(childWrapper, filter)) return;
        parent.AddChild(childWrapper);
      }
    }

    /// <summary>
    /// Gathers the chain of nested ArraySections down to the innermost element type, then walks
    /// every index combination in the same odometer order as DelveFbArray.
    /// </summary>
    private void DelveMultiArray(ArraySection array, IEnumerable<ArraySection> parentSections, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      //nested arrays
      if (array.Type is ArraySection)
      {
        // Each level appends itself, so the list stays ordered from the outermost to the innermost
        // array.
        DelveMultiArray(array.Type as ArraySection, parentSections.Concat(new ArraySection[] { array }), parent, filter);
        return;
      }

      bool firstPassed = true;
      // myself holds every dimension, outermost first, and the innermost section's Type is the
      // element type.
      List<ArraySection> myself = parentSections.Concat(new ArraySection[] { array }).ToList();

      int[] currentPos = new int[myself.Count];
      // totalcount is the product of the Counts. ARRAY[0..1] OF ARRAY[1..3] gives 2 × 3 = 6 items.
      int totalcount = myself[0].Count;
      for (int i = 0; i < myself.Count; i++)
      {
        currentPos[i] = myself[i].LowIndex;
        if (i > 0) totalcount *= myself[i].Count;
      }

      // With those bounds, position 0 (the outer index) changes fastest: [0,1], [1,1], [0,2],
      // [1,2], [0,3], [1,3].
      for (int ii = 0; ii < totalcount; ++ii)
      {
        int j = 0;
        // The high bound is derived as LowIndex + Count - 1, because sections store a count and
        // not a high index.
        while (currentPos[j] > myself[j].LowIndex + myself[j].Count - 1)
        {
          currentPos[j] = myself[j].LowIndex;
          j++;

          // Stops the carry when the last dimension is already at its high bound.
          if (j + 1 == myself.Count && currentPos[j] + 1 > myself[j].LowIndex + myself[j].Count - 1)
          {
            break;
          }

          currentPos[j]++;
        }

        // The name lists every index, outermost first, separated by commas.
        var childWrapper = new DataSourceFieldWrapper($"[{string.Join(",", currentPos)}]", array.Type, Metadata.None);
        DelveFromType(array.Type, childWrapper, filter);

        // As with one-dimensional arrays, only the first element's filter result can drop the
        // whole array.
        if (firstPassed)
        {
          firstPassed = false;
          if (!ShouldIncludeSelfOrAnyDescendant(childWrapper, filter)) return;
        }
        parent.AddChild(childWrapper);

        // Only dimension 0 is advanced here; the carry loop at the top of the next pass handles
        // overflow.
        currentPos[0]++;
      }
    }

    private void DelveFromFb(FBSection type, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      //base class exist when fb class 
      if (type.ParentFB != null)
      {
        // A function block that inherits gets a "base" node first, holding the parent FB's fields,
        // kept only if it passes.
        var childWrapper = new DataSourceFieldWrapper("base", type.ParentFB, Metadata.None);
        DelveFromType(type.ParentFB, childWrapper, filter);
        if (ShouldIncludeSelfOrAnyDescendant(childWrapper, filter))
          parent.AddChild(childWrapper);
      }
      // The block's own fields follow the base node, with internal fields left out.
      foreach (var field in type.Fields)
      {
        if (field.Metadata.HasFlag(Metadata.Internal)) continue;
        var childWrapper = new DataSourceFieldWrapper(field);
        DelveFromType(field.Type, childWrapper, filter);
        if (ShouldIncludeSelfOrAnyDescendant(childWrapper, filter))
          parent.AddChild(childWrapper);
      }
    }

    /// <summary>
    /// Public entry point for a type definition. Null throws ArgumentNullException, a RuntimeType
    /// throws NotImplementedException, and any other type that is not a DataTypeSection adds
    /// nothing.
    /// </summary>
    public void DelveTypeDefinition(ITypeDefinition typedef, IDialogItemWrapperWithChildren parent, Func<IDialogItemWrapper, bool> filter)
    {
      if (typedef == null)
        throw new ArgumentNullException("typedef");

      if (typedef is RuntimeType)
        throw new NotImplementedException("TODO");

      DataTypeSection section = typedef as DataTypeSection;
      if (section != null)
        DelveFromType(section, parent, filter);
    }

    /// <summary>
    /// Holds a tree root strongly until TreeRoot is first read. After that it holds only a
    /// WeakReference, so the tree can be collected once nothing else refers to it.
    /// </summary>
    private class DialogTreeCache
    {
      /// <summary>
      /// The field holds either the root itself or a WeakReference to it.
      /// </summary>
      private object m_TargetOrWeakTarget;

      public DialogTreeCache(IDialogItemWrapperWithChildren treeRoot)
      {
        m_TargetOrWeakTarget = treeRoot;
      }

      public IDialogItemWrapperWithChildren TreeRoot
      {
        get
        {
          var cached = m_TargetOrWeakTarget;
          // After the switch, reads return the weak target, which is null once the tree has been
          // collected.
          if (cached is WeakReference )
          {
            return (cached as WeakReference).Target as IDialogItemWrapperWithChildren;
          }
          else
          {
            if (cached is IDialogItemWrapperWithChildren )
            {
              // The first read swaps in a weak reference but still returns the strong value it had
              // read.
              m_TargetOrWeakTarget = new WeakReference(cached);
            }
            return cached as IDialogItemWrapperWithChildren;
          }
        }
      }
    }

		/// <summary>
		/// Collects the programs named by every task in the controller's task definition.
		/// </summary>
		public static IEnumerable<LibraryElementReference> GetProgramsFromController(Item controller)
		{
      // Unresolved references are dropped and duplicates across tasks are removed, so a program
      // run by two tasks appears once.
      return ControllerProperties.TaskDefinition.Get(controller).SelectMany(task => task.ProgramsToRun).Where(progref => progref.IsResolved).Distinct().ToArray();
		}

    public static IEnumerable<LibraryElementReference> GetHwMappedVariablesFromController(Item controller)
    {
      // Follows the controller's channel, device and datapoint items, in that order of nesting.
      var dataPoints = controller.Children.WhereIsItem("channel").OfType<Item>()
        .SelectMany(channel => channel.Children.WhereIsItem("device").OfType<Item>())
        .SelectMany(device => device.Children.WhereIsItem("datapoint").OfType<Item>());
      return VariableDialogManager.GetHwMappedGlobalVariables(dataPoints);
    }

		public static IEnumerable<LibraryElementReference> GetHwMappedGlobalVariables(IEnumerable<Item> dataPoints)
		{
			// Each forward and reverse mapping identifier becomes a reference with an empty module
			// name. Distinct then removes references that are equal, including those mapped from
			// several data points.
			return dataPoints.WhereIsItem("datapoint").SelectMany(dp => GetDpMappings(dp)).Select(ident => LibraryElementReference.Create(ident.AsCompound(), string.Empty)).Distinct().ToArray();
		}

		/// <summary>
		/// Yields the forward mapping identifiers first, then the reverse ones. A property that is
		/// not set yields nothing.
		/// </summary>
		private static IEnumerable<IIdentifier> GetDpMappings(Item dp)
		{
			var mappingExpr = DataPointProperties.MappingDefinition.Get(dp);
			if (mappingExpr != null)
			{
				foreach (var mp in mappingExpr)
				{
					yield return IdentifierHelpers.Parse(mp);
				}
			}
			// Reverse mappings are read even when forward mappings exist, so a data point can give
			// both kinds.
			var revMappingExpr = DataPointProperties.RevMappingDefinition.Get(dp);
			if (revMappingExpr != null)
			{
				foreach (var revMp in revMappingExpr)
				{
					yield return IdentifierHelpers.Parse(revMp);
				}
			}
		}

		/// <summary>
		/// Turns the mapped references into model references.
		/// </summary>
		public static IEnumerable<VariableModelReference> GetHwMappedGlobalVariableModels(IEnumerable<Item> dataPoints)
    {
      // Unresolved references give null elements, which OfType removes. Each remaining element is
      // keyed by its escaped full name and its library name.
      return VariableDialogManager.GetHwMappedGlobalVariables(dataPoints).OfType<LibraryElementReference>().Select(refer => refer.Element).OfType<LibraryElement>().Distinct().
        Select(elem => { return VariableModelReference.Create(elem.FullNameIdentifier.EscapedValue, elem.Library.Name); }).ToArray();
    }

    /// <summary>
    /// Does all its work in the constructor. It flattens the module trees into the Programs folder
    /// and a list of global variables. Then it rebuilds each variable's namespace path under HW
    /// Variables or Global Variables, depending on whether the controller's data points map that
    /// variable.
    /// </summary>
    private class ControllerTreeBuilder
    {
      private DeviceWrapper m_Root;
      private DummyWrapper m_HwVariables;
      private DummyWrapper m_Programs;
      private List<VariableWrapper> m_GlobalVariablesList;
      private DummyWrapper m_GlobalVariables;

      public DeviceWrapper Result => m_Root;

      /// <summary>
      /// tree is enumerated here, which runs the lazy image walk.
      /// </summary>
      public ControllerTreeBuilder(IEnumerable<ModuleWrapper> tree, Item controller)
      {
        m_Root = new DeviceWrapper(controller);
        m_GlobalVariables = new DummyWrapper(GlobalVariablesFolderName, _("Folder"));
        m_GlobalVariablesList = new List<VariableWrapper>();
        m_HwVariables = new DummyWrapper(HwVariablesFolderName, _("Folder"));
        m_Programs = new DummyWrapper(ProgramsFolderName, _("Folder"));

        // Each Build call moves programs into the Programs folder and collects global variables
        // with their original parents.
        foreach (var module in tree)
        {
          Build(module);
        }

        // The HW set comes from the controller's data point mappings, resolved to library
        // elements.
        var hwRefer = VariableDialogManager.GetHwMappedVariablesFromController(controller);
        var hwVariables = hwRefer.Select(refer => refer.Element).OfType<LibraryElement>().ToList();
        // Groups are keyed by each variable's Parent, read before any variable is re-added, and
        // are materialized with ToList first.
        var groups = m_GlobalVariablesList.GroupBy(gl => gl.Parent).ToList();
        foreach (var variableGroup in groups.Where(gr => !(gr.Key is ModuleWrapper)))
        {
          // Variables whose direct namespace is named hw_hidden (case-insensitive) are not placed
          // in either folder.
          if (string.Equals(variableGroup.Key.Name, "hw_hidden", StringComparison.InvariantCultureIgnoreCase)) continue;
          var parents = new List<NamespaceWrapper>();
          IDialogItemWrapper parentNrap = variableGroup.Key;
          // Walks up through namespace wrappers to the module, then reverses. For M → A → B,
          // parents becomes [A, B].
          while(parentNrap is NamespaceWrapper)
          {
            parents.Add(parentNrap as NamespaceWrapper);
            parentNrap = parentNrap.Parent;
          }
          parents.Reverse();

          // Variables are split by whether their Element equals any HW-mapped element.
          var allHwVariables = variableGroup.Where(v => hwVariables.Any(libEl => libEl.Equals(v.Element))).ToList();
          var notHw = variableGroup.Except(allHwVariables).ToList();
          if (allHwVariables.Count > 0)
          {
            IDialogItemWrapperWithChildren currentRootNs = m_HwVariables;
            foreach (var parent in parents)
            {
              // An existing folder namespace with the same name is reused, so groups that share a
              // path merge into one branch.
              var foundNs = currentRootNs.Children.OfType<NamespaceWrapper>().FirstOrDefault(ch => ch.Name == parent.Name);
              if (foundNs == null)
              {
                foundNs = new NamespaceWrapper(parent.NamespaceReference);
                currentRootNs.AddChild(foundNs);
              }
              currentRootNs = foundNs;
            }

            // Variables are placed only when at least one namespace level was walked. A parent
            // that is not a NamespaceWrapper leaves the folder itself as the target, and those
            // variables are not added.
            if (currentRootNs is NamespaceWrapper)
            {
              foreach (var vw in allHwVariables)
              {
                currentRootNs.AddChild(vw);
              }
            }
          }
          // The non-HW part of the group follows the same path rebuilding under Global Variables.
          if (notHw.Count > 0)
          {
            IDialogItemWrapperWithChildren currentRootNs = m_GlobalVariables;
            foreach (var parent in parents)
            {
              var foundNs = currentRootNs.Children.OfType<NamespaceWrapper>().FirstOrDefault(ch => ch.Name == parent.Name);
              if (foundNs == null)
              {
                foundNs = new NamespaceWrapper(parent.NamespaceReference);
                currentRootNs.AddChild(foundNs);
                currentRootNs = foundNs;
              }
              else
              {
                currentRootNs = foundNs;
              }
            }
            if (currentRootNs is NamespaceWrapper)
            {
              foreach (var vw in notHw)
              {
                currentRootNs.AddChild(vw);
              }
            }
          }
        }

        // Variables declared directly in a module go straight into the folders, with no namespace
        // nodes.
        foreach (var variableGroup in groups.Where(gr => gr.Key is ModuleWrapper))
        {
          var allHwVariables = variableGroup.Where(v => hwVariables.Any(libEl => libEl.Equals(v.Element))).ToList();
          var notHw = variableGroup.Except(allHwVariables).ToList();
          foreach (var vw in notHw)
          {
            m_GlobalVariables.AddChild(vw);
          }
          foreach (var vw in allHwVariables)
          {
            m_HwVariables.AddChild(vw);
          }
        }

        // The folders are attached in a fixed order: Programs, HW Variables, Global Variables.
        m_Root.AddChild(m_Programs);
        m_Root.AddChild(m_HwVariables);
        m_Root.AddChild(m_GlobalVariables);
      }

      /// <summary>
      /// Moves programs into the Programs folder and collects variables for regrouping. At module
      /// level it recurses into namespaces other than hw_hidden, and inside namespaces it recurses
      /// into all of them.
      /// </summary>
      private void Build(IDialogItemWrapperWithChildren wrapper)
      {
        if (wrapper is NamespaceWrapper)
        {
          foreach (var chil in wrapper.Children)
          {
            if (chil is ProgramWrapper)
              m_Programs.AddChild(chil as ProgramWrapper);
            if (chil is VariableWrapper)
              m_GlobalVariablesList.Add(chil as VariableWrapper);
            if (chil is NamespaceWrapper)
              Build(chil as NamespaceWrapper);
          }
        }

        if (wrapper is ModuleWrapper)
        {
          foreach (var chil in wrapper.Children)
          {
            if (chil is ProgramWrapper)
              m_Programs.AddChild(chil as ProgramWrapper);

            if (chil is VariableWrapper)
              m_GlobalVariablesList.Add(chil as VariableWrapper);

            // The hw_hidden name is skipped only at module level; deeper namespaces with that name
            // are walked, and their variables are dropped later by the group check.
            if (chil is NamespaceWrapper && !string.Equals(chil.Name, "hw_hidden", StringComparison.InvariantCultureIgnoreCase))
              Build(chil as NamespaceWrapper);
          }
        }
      }
    }

    /// <summary>
    /// Same regrouping as ControllerTreeBuilder, but for data-source wrappers. The HW folder is
    /// chosen by namespace names, not by data point mappings.
    /// </summary>
    private class DataSourceTreeBuilder
    {
      private DeviceWrapper m_Root;
      private DummyWrapper m_HwVariables;
      private DummyWrapper m_Programs;
      private List<DataSourceVariableWrapper> m_GlobalVariablesList;
      private DummyWrapper m_GlobalVariables;

      public DeviceWrapper Result => m_Root;
      /// <summary>
      /// The parameter named controller holds the data source item.
      /// </summary>
      public DataSourceTreeBuilder(IEnumerable<ModuleWrapper> tree, Item controller)
      {
        m_Root = new DeviceWrapper(controller);
        m_GlobalVariables = new DummyWrapper(GlobalVariablesFolderName, _("Folder"));
        m_GlobalVariablesList = new List<DataSourceVariableWrapper>();
        m_HwVariables = new DummyWrapper(HwVariablesFolderName, _("Folder"));
        m_Programs = new DummyWrapper(ProgramsFolderName, _("Folder"));

        foreach (var module in tree)
        {
          Build(module);
        }

        // Groups are keyed by the original parent namespace and materialized before anything
        // moves.
        var groups = m_GlobalVariablesList.GroupBy(gl => gl.Parent).ToList();
        
        foreach (var variableGroup in groups.Where(gr => !(gr.Key is ModuleWrapper)))
        {
          // Groups whose direct namespace is hw_hidden are dropped, as in the controller builder.
          if (string.Equals(variableGroup.Key.Name, "hw_hidden", StringComparison.InvariantCultureIgnoreCase)) continue;
          var parents = new List<DataSourceNamespaceWrapper>();
          IDialogItemWrapper parentNrap = variableGroup.Key;
          while (parentNrap is DataSourceNamespaceWrapper)
          {
            parents.Add(parentNrap as DataSourceNamespaceWrapper);
            parentNrap = parentNrap.Parent;
          }
          parents.Reverse();
          // A namespace named "hw" anywhere on the path sends the group to HW Variables. For
          // example, the path [hw, motors] becomes HW Variables → hw → motors.
          IDialogItemWrapperWithChildren var_parent = parents.Any(p => string.Equals(p.Name, "hw", StringComparison.InvariantCultureIgnoreCase)) ? (IDialogItemWrapperWithChildren)m_HwVariables : m_GlobalVariables;
          
          foreach (var parent in parents)
          {
            // Namespace nodes under the chosen folder are reused by name, so groups that share a
            // path merge.
            var foundNs = var_parent.Children.OfType<DataSourceNamespaceWrapper>().FirstOrDefault(ch => ch.Name == parent.Name);
            if (foundNs == null)
            {
              foundNs = new DataSourceNamespaceWrapper(parent.Namespace);
              var_parent.AddChild(foundNs);
            }
            var_parent = foundNs;
          }
          // Only groups that reached a namespace node are placed.
          if (var_parent is DataSourceNamespaceWrapper)
          {
            foreach (var vw in variableGroup)
            {
              var_parent.AddChild(vw);
            }
          }
        }
        
        // Module-level globals always go to Global Variables, because the "hw" rule needs a
        // namespace path.
        foreach (var variableGroup in groups.Where(gr => gr.Key is ModuleWrapper))
        {
          foreach (var vw in variableGroup)
          {
            m_GlobalVariables.AddChild(vw);
          }
        }

        // The folder order matches the controller tree.
        m_Root.AddChild(m_Programs);
        m_Root.AddChild(m_HwVariables);
        m_Root.AddChild(m_GlobalVariables);
      }

      /// <summary>
      /// Same traversal as the controller Build, using the data-source wrapper types.
      /// </summary>
      private void Build(IDialogItemWrapperWithChildren wrapper)
      {
        if (wrapper is DataSourceNamespaceWrapper)
        {
          foreach (var chil in wrapper.Children)
          {
            if (chil is DataSourceProgramWrapper)
              m_Programs.AddChild(chil as DataSourceProgramWrapper);
            // Only variables of Kind Global are collected; program-local variables stay inside
            // their programs.
            if (chil is DataSourceVariableWrapper && (chil as DataSourceVariableWrapper).Kind == Variable.Kind.Global)
              m_GlobalVariablesList.Add(chil as DataSourceVariableWrapper);
            if (chil is DataSourceNamespaceWrapper)
              Build(chil as DataSourceNamespaceWrapper);
          }
        }

        if (wrapper is ModuleWrapper)
        {
          foreach (var chil in wrapper.Children)
          {
            if (chil is DataSourceProgramWrapper)
              m_Programs.AddChild(chil as DataSourceProgramWrapper);

            if (chil is DataSourceVariableWrapper && (chil as DataSourceVariableWrapper).Kind == Variable.Kind.Global)
              m_GlobalVariablesList.Add(chil as DataSourceVariableWrapper);

            // As in the controller builder, hw_hidden namespaces are skipped only directly under a
            // module.
            if (chil is DataSourceNamespaceWrapper && !string.Equals(chil.Name, "hw_hidden", StringComparison.InvariantCultureIgnoreCase))
              Build(chil as DataSourceNamespaceWrapper);
          }
        }
      }
    }
    #endregion
  }
}
