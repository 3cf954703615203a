/*
 * Rearranges the module tree of the variable-selection dialog into one device root with three
 * folders: programs, hardware variables and global variables. The constructor does all the work.
 * It walks every module recursively with Build, putting program wrappers straight into the
 * programs folder and collecting External variables into a flat list. It then groups those
 * variables by parent. For each parent that is not a module, it rebuilds the namespace chain under
 * the hardware folder when any namespace on it is named hw, and under the global folder otherwise.
 * Variables whose parent is a module go straight into the global folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  class DataSourceTreeBuilder
  {
    /// <summary>
    /// This is the root built by the constructor; its children are added in the order programs,
    /// hardware, globals.
    /// </summary>
    public SelectVariableDialog.DeviceWrapper Result
    {
      get => m_Root;
    }

    private SelectVariableDialog.DeviceWrapper       m_Root;
    private SelectVariableDialog.DummyWrapper        m_HwVariables;
    private SelectVariableDialog.DummyWrapper        m_Programs;
    /// <summary>
    /// Flat list of External variables found by Build; it must be complete over all modules before
    /// the grouping below runs.
    /// </summary>
    private List<SelectVariableDialog.DataSourceVariableWrapper>     m_GlobalVariablesList;
    private SelectVariableDialog.DummyWrapper        m_GlobalVariables;

    public DataSourceTreeBuilder (
      IEnumerable<SelectVariableDialog.ModuleWrapper> tree,
      Item                                            controller
    )
    {
      //Root dummy node
      m_Root = new SelectVariableDialog.DeviceWrapper(
        controller
      );

      //Global variables folder

      m_GlobalVariables = new SelectVariableDialog.DummyWrapper(
        RALROVO.SharkPLC.IDE.Definitions.VariableDialogManager.GlobalVariablesFolderName,
        RALROVO.Core.Gettext.GT._("Folder"),
        "",
        "",
        "",
        null,
        null
      );

      m_GlobalVariablesList = new List<SelectVariableDialog.DataSourceVariableWrapper>();

      
      //Hardware variables folder
      
      m_HwVariables  = new SelectVariableDialog.DummyWrapper(
        RALROVO.SharkPLC.IDE.Definitions.VariableDialogManager.HwVariablesFolderName,
        RALROVO.Core.Gettext.GT._("Folder"),
        "",
        "",
        "",
        null,
        null
      );

      m_Programs    = new SelectVariableDialog.DummyWrapper(
        RALROVO.SharkPLC.IDE.Definitions.VariableDialogManager.ProgramsFolderName,
        RALROVO.Core.Gettext.GT._("Folder"),
        "",
        "",
        "",
        null,
        null
      );
      
      foreach(var module in tree)
      {
        this.Build(module);
      }

      // Grouping by Parent rebuilds each namespace path once per parent; ToArray lets the two
      // passes below reuse the same groups.
      var grouped = 
          m_GlobalVariablesList
            .GroupBy(gl => gl.Parent)
            .ToArray();

      foreach(var gr in grouped.Where(gr => !(gr.Key is SelectVariableDialog.ModuleWrapper)))
      {
        // Variables whose direct parent namespace is named hw_hidden, in any case, are left out of
        // every folder.
        if(string.Equals(gr.Key.Name, "hw_hidden", StringComparison.InvariantCultureIgnoreCase))
        {
          continue;
        }

        List<SelectVariableDialog.DataSourceNamespaceWrapper> ns = new();

        // Walks up through namespace wrappers and stops at the first ancestor that is not one,
        // such as a module. The list is then reversed so it runs from outermost to innermost; for
        // a chain module > hw > io this gives [hw, io].
        for(var n = gr.Key; n is SelectVariableDialog.DataSourceNamespaceWrapper; n = n.Parent)
        {
          ns.Add(n as SelectVariableDialog.DataSourceNamespaceWrapper);
        }

        ns.Reverse();

        SelectVariableDialog.IDialogItemWrapperWithChildren parent;
        // If any namespace on the path is named hw, case ignored, the path goes under the hardware
        // folder.
        if(ns.Any(
          p => string.Equals(p.Name, "hw", StringComparison.InvariantCultureIgnoreCase)
        ))
        {
          parent = m_HwVariables;
        }
        else
        {
          parent = m_GlobalVariables;
        }
        
        foreach(var pns in ns)
        {
          // Namespace nodes are matched by name under the current parent and reused, so paths
          // sharing a prefix, such as hw > io and hw > di, share one hw node; a missing node is
          // created from the source namespace.
          var pnsParent = parent.Children.OfType<SelectVariableDialog.DataSourceNamespaceWrapper>().FirstOrDefault(
            ch => ch.Name == pns.Name
          );

          if(pnsParent == null)
          {
            pnsParent = new SelectVariableDialog.DataSourceNamespaceWrapper(pns.Namespace);
            parent.AddChild(pnsParent);
          }

          parent = pnsParent;
        }

        // Variables are added only when the path ended on a namespace node; if ns was empty,
        // parent is still a top folder and the group is skipped.
        if(parent is SelectVariableDialog.DataSourceNamespaceWrapper wrapperParent)
        {
          foreach(var item in gr)
          {
            parent.AddChild(item);
          }
        }
      }

      // Variables declared directly in a module have no namespace path and go into the globals
      // folder after the namespace-based entries.
      foreach (var gr in grouped.Where(gr => gr.Key is SelectVariableDialog.ModuleWrapper))
      {
        foreach (var item in gr)
        {
          m_GlobalVariables.AddChild(item);
        }
      }

      this.m_Root.AddChild(this.m_Programs);
      this.m_Root.AddChild(this.m_HwVariables);
      this.m_Root.AddChild(this.m_GlobalVariables);
    }

    /// <summary>
    /// Recurses through namespace and module wrappers. Program wrappers go into the programs
    /// folder, External variables are queued for the constructor's grouping, and child namespaces
    /// are visited in turn.
    /// </summary>
    private void Build(SelectVariableDialog.IDialogItemWrapperWithChildren wrapper)
    {
      if(wrapper is SelectVariableDialog.DataSourceNamespaceWrapper)
      {
        var children = (wrapper as SelectVariableDialog.DataSourceNamespaceWrapper)?.Children;
        if(children != null)
        {
          foreach(var p in children)
          {
            if(p is SelectVariableDialog.DataSourceProgramWrapper prg)
            {
              this.m_Programs.AddChild(prg);
            }

            if(p is SelectVariableDialog.DataSourceVariableWrapper var)
            {
              if(var.Kind == RALROVO.SharkPLC.Compiler.STLib.Variable.Kind.External)
              {
                this.m_GlobalVariablesList.Add(var);
              }
            }

            if(p is SelectVariableDialog.DataSourceNamespaceWrapper nsp)
            {
              this.Build(nsp);
            }
          }
        }
      }

      if(wrapper is SelectVariableDialog.ModuleWrapper)
      {
        var children = (wrapper as SelectVariableDialog.ModuleWrapper)?.Children;
        if(children != null)
        {
          foreach(var p in children)
          {
            if(p is SelectVariableDialog.DataSourceProgramWrapper prg)
            {
              this.m_Programs.AddChild(prg);
            }

            if(p is SelectVariableDialog.DataSourceVariableWrapper var)
            {
              if(var.Kind == RALROVO.SharkPLC.Compiler.STLib.Variable.Kind.External)
              {
                this.m_GlobalVariablesList.Add(var);
              }
            }

            // Under a module, a child namespace named hw_hidden, in any case, is not descended
            // into, so nothing beneath it is collected; nested namespaces have no such check.
            if(p is SelectVariableDialog.DataSourceNamespaceWrapper nsp && !string.Equals(
              p.Name, 
              "hw_hidden",
              StringComparison.InvariantCultureIgnoreCase
            ))
            {
              this.Build(nsp);
            }
          }
        }
      }
    }
  }
}
