/*
 * Builds the controller's tree for the variable dialog: a device root holding three folders, one
 * for programs, one for hardware-mapped variables and one for other globals. The constructor does
 * all the work. It first walks the given modules through Build, which puts programs straight into
 * the programs folder and only collects variables. It then sorts the collected variables by
 * whether the controller maps them to hardware. Variables inside namespaces go under a rebuilt
 * copy of their namespace path in the chosen folder, and variables that sit directly in a module
 * go to the folder root.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;

using static RALROVO.SharkPLC.IDE.Definitions.VariableDialogManager;

// ReSharper disable PossibleMultipleEnumeration

namespace RALROVO.SharkPLC.IDE.Definitions
    {
    internal class ControllerTreeBuilder
        {
        private DeviceWrapper m_Root;
        private DummyWrapper m_HwVariables;
        private DummyWrapper m_Programs;
        /// <summary>
        /// Variables gathered by Build in visit order; they are placed only after the whole tree is
        /// walked, because placement needs the hardware-mapped set and the grouping by parent.
        /// </summary>
        private List<VariableWrapper> m_GlobalVariablesList;
        private DummyWrapper m_GlobalVariables;
        public DeviceWrapper Result => m_Root;

        public ControllerTreeBuilder(IEnumerable<ModuleWrapper> tree, Item controller)
            {
            m_Root = new DeviceWrapper(controller);
            m_GlobalVariables = new DummyWrapper(GlobalVariablesFolderName, Core.Gettext.GT.@_("Folder"), string.Empty, string.Empty, string.Empty);
            m_GlobalVariablesList = new List<VariableWrapper>();
            m_HwVariables = new DummyWrapper(HwVariablesFolderName, Core.Gettext.GT.@_("Folder"), string.Empty, string.Empty, string.Empty);
            m_Programs = new DummyWrapper(ProgramsFolderName, Core.Gettext.GT.@_("Folder"), string.Empty, string.Empty, string.Empty);

            foreach(var module in tree)
                {
                Build(module);
                }

            // Elements bound to hardware on this controller; references whose element is not a
            // LibraryElement are dropped by OfType, so their variables are treated as plain
            // globals.
            var hwVariables = GetHwMappedVariablesFromController(controller).Select(refer => refer.Element).OfType<LibraryElement>().ToArray();
            // ToArray fixes the groups once, keyed by each variable's Parent as read here, before
            // any variable is attached to a folder below.
            var groupedVariables = m_GlobalVariablesList.GroupBy(gl => gl.Parent).ToArray();
            foreach(var group in groupedVariables.Where(gr => !(gr.Key is ModuleWrapper)))
                {
                // Variables directly inside a namespace named hw_hidden, in any letter case, are
                // left out of both folders.
                if(string.Equals(group.Key.Name, "hw_hidden",
                    System.StringComparison.InvariantCultureIgnoreCase))
                   continue;

                List<NamespaceWrapper> parents = new List<NamespaceWrapper>();
                var parent = group.Key;
                // Collects namespace ancestors innermost first, stopping at the first ancestor
                // that is not a NamespaceWrapper.
                while(parent is NamespaceWrapper nmp)
                    {
                    parents.Add(nmp as NamespaceWrapper);
                    parent = parent.Parent;
                    }

                // Reversed to outermost first: a variable in B whose parent A sits in a module
                // gives [B, A], then [A, B], so it is placed at folder > A > B.
                parents.Reverse();

                // A variable counts as hardware-mapped when its Element equals any element found
                // above; the rest stay global.
                var hwVars = group.Where(v => hwVariables.Any(libEl => libEl.Equals(v.Element))).ToList();
                var globals = group.Except(hwVars).ToList();

                if(hwVars.Count > 0)
                    {
                    IDialogItemWrapperWithChildren p = m_HwVariables;
                    foreach(var nm in parents)
                        {
                        // Levels are matched by Name only, so groups sharing a path reuse the same
                        // nodes; a missing level is created from the source namespace's reference.
                        var nsp = p.Children.OfType<NamespaceWrapper>().FirstOrDefault(ch => ch.Name == nm.Name);
                        if(nsp == null)
                            {
                            nsp = new NamespaceWrapper(nm.NamespaceReference);
                            p.AddChild(nsp);
                            }

                        p = nsp;
                        }

                    // Variables are attached only when p ended up as a NamespaceWrapper.
                    if(p is NamespaceWrapper nwp)
                        {
                        foreach(var hw in hwVars)
                            {
                            nwp.AddChild(hw);
                            }
                        }
                    }

                if(globals.Count > 0)
                    {
                    // Same path rebuild as above, under the global folder.
                    IDialogItemWrapperWithChildren p = m_GlobalVariables;
                    foreach(var nm in parents)
                        {
                        var nsp = p.Children.OfType<NamespaceWrapper>().FirstOrDefault(ch => ch.Name == nm.Name);
                        if(nsp == null)
                            {
                            nsp = new NamespaceWrapper(nm.NamespaceReference);
                            p.AddChild(nsp);
                            p = nsp;
                            }
                        else
                            {
                            p = nsp;
                            }
                        }

                    if(p is NamespaceWrapper nwp)
                        {
                        foreach(var glb in globals)
                            {
                            nwp.AddChild(glb);
                            }
                        }
                    }
                }

            // A module parent means no namespace path, so these variables go straight to the
            // folder roots.
            foreach(var group in groupedVariables.Where(gr => gr.Key is ModuleWrapper))
                {
                VariableWrapper[] hwVars = group.Where(v => hwVariables.Any(libEl => libEl.Equals(v.Element))).ToArray();
                VariableWrapper[] globals = group.Except(hwVars).ToArray();

                foreach(var glb in globals)
                    {
                    m_GlobalVariables.AddChild(glb);
                    }

                foreach(var hw in hwVars)
                    {
                    m_HwVariables.AddChild(hw);
                    }
                }

            // Folders are added last, after filling, in the order programs, hardware variables,
            // globals.
            m_Root.AddChild(m_Programs);
            m_Root.AddChild(m_HwVariables);
            m_Root.AddChild(m_GlobalVariables);

            }

        /// <summary>
        /// Recursive walk over one module or namespace: programs go to the programs folder at once,
        /// variables are queued for the constructor, and nested namespaces are descended into.
        /// </summary>
        private void Build(IDialogItemWrapperWithChildren wrapper)
            {
            if(wrapper is NamespaceWrapper nspWr)
                {
                if(nspWr?.Children != null)
                    {
                    foreach(var child in nspWr.Children)
                        {
                        if(child is ProgramWrapper pgm)
                            {
                            m_Programs.AddChild(pgm);
                            }

                        if(child is VariableWrapper gl)
                            {
                            m_GlobalVariablesList.Add(gl);
                            }

                        if(child is NamespaceWrapper ns)
                            {
                            Build(ns);
                            }
                        }
                    }
                }

            if(wrapper is ModuleWrapper mdlWr)
                {
                if(mdlWr?.Children != null)
                    {
                    foreach(var child in mdlWr.Children)
                        {
                        if(child is ProgramWrapper pgm)
                            {
                            m_Programs.AddChild(pgm);
                            }

                        if(child is VariableWrapper gl)
                            {
                            m_GlobalVariablesList.Add(gl);
                            }

                        if(child is NamespaceWrapper ns)
                            {
                            // Only a hw_hidden namespace directly under a module is skipped here,
                            // with its programs and nested namespaces; deeper ones with that name
                            // are still walked, and the constructor then drops just their direct
                            // variables by group name.
                            if(string.Equals(child.Name, "hw_hidden", System.StringComparison.InvariantCultureIgnoreCase))
                               continue;

                            Build(ns);
                            }
                        }
                    }
                }
            }
        }
    }
