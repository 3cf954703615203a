/*
 * Describes refactoring requests as a tree of chunk objects. Project and code-unit chunks hold
 * children, while using, variable, removal and variable-instance chunks describe one change each.
 * A chunk's Original refers to what already exists, and the other fields hold the values to apply.
 * In the examples, a null or unset Original goes with creating something, and only the fields
 * being changed are set. Back-links and Refactored results have internal setters, so only this
 * assembly fills them.
 */
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using STLib = RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.RefactorModel
{
    // base
    public abstract class RefactorChunk
    {
        public string Id { get; set; }

        /// <summary>
        /// Links to the enclosing project and code unit. Both are null on a newly built chunk until
        /// code in this assembly assigns them.
        /// </summary>
        public ProjectRefactorChunk ProjectChunk { get; internal set; }
        public CodeUnitRefactorChunk CodeUnitChunk { get; internal set; }

        /// <summary>
        /// Leaf chunks start with one shared static empty array. Through IList that array is
        /// fixed-size, so a leaf's Children must be replaced rather than added to.
        /// </summary>
        public IList<RefactorChunk> Children { get; set; }
        private static readonly RefactorChunk[] m_EmptyChildren = new RefactorChunk[] { };

        public RefactorChunk()
        {
            this.Children = m_EmptyChildren;
        }
    }

    // concrete
    public class CompoundRefactorChunk : RefactorChunk
    {
        /// <summary>
        /// Gives each compound chunk its own list. This is what lets collection initializers like
        /// Children = { ... } in Examples call Add on it.
        /// </summary>
        public CompoundRefactorChunk()
        {
            this.Children = new List<RefactorChunk>();
        }
    }

    /// <summary>
    /// Targets a project. Original names the existing item and NewName the requested name, while
    /// OldName and Refactored can only be set inside this assembly.
    /// </summary>
    public class ProjectRefactorChunk : CompoundRefactorChunk
    {
        public string NewName { get; set; }
        public string OldName { get; internal set; }
        public SolutionModel.ItemReference Original { get; set; }
        public SolutionModel.ItemReference Refactored { get; internal set; }
        public ProjectRefactorChunk()
        {
        }
    }

    public class CodeUnitRefactorChunk : CompoundRefactorChunk
    {
        public string ImplementationLanguage { get; set; }
        /// <summary>
        /// Nullable, so the kind can be left unspecified. createUnit3 sets it together with
        /// ImplementationLanguage when describing a new unit.
        /// </summary>
        public CodeUnitKind? Kind { get; set; }
        public string DefaultNamespace { get; set; }
        public string FullName { get; set; }
        public string OldFullName { get; internal set; }
        /// <summary>
        /// When Original is set, the chunk describes changes such as DefaultNamespace or FullName
        /// to an existing unit. When it is null, as in createUnit2, the examples describe a new
        /// unit.
        /// </summary>
        public SolutionModel.ItemReference Original { get; set; }
        public SolutionModel.ItemReference Refactored { get; internal set; }
        public CodeUnitRefactorChunk()
        {
        }
    }

    /// <summary>
    /// In the examples, setting only RefactoredUsing adds a using. Setting both replaces one, for
    /// instance "lib.core.v1_0" with "lib.core.v1_1". Setting OriginalUsing with a null
    /// RefactoredUsing drops one.
    /// </summary>
    public class UsingRefactorChunk : RefactorChunk
    {
        public string OriginalUsing { get; set; }
        public string RefactoredUsing { get; set; }
        public UsingRefactorChunk()
        {
        }
    }


    // element base

    public abstract class ElementRefactorChunk : RefactorChunk
    {
        /// <summary>
        /// A dotted or plain element name, for example "ahoj" or "jak_se.mas.pepo".
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// The examples assign both LibraryElementReference and ScopedVariableReference values
        /// here, so both are assignable to DeferredReference.
        /// </summary>
        public CodeModel.DeferredReference Original { get; set; }
        protected ElementRefactorChunk()
        {
        }
    }

    public class VariableRefactorChunk : ElementRefactorChunk
    {
        public CodeModel.DeferredReference Type { get; set; }
        /// <summary>
        /// An Option rather than a string. The examples assign plain strings, which relies on
        /// string converting implicitly to Option&lt;string&gt;.
        /// </summary>
        public Option<string> InitVal { get; set; }
        public STLib.Variable.Persistency? Persistency { get; set; }
        public LibraryElementReference Refactored{ get; internal set; }
        /// <summary>
        /// Filled only inside this assembly, and null until then.
        /// </summary>
        public ICollection<VariableInstanceRefactorChunk> InstanceChunks { get; internal set; }

        public VariableRefactorChunk()
        {
        }
    }

    /// <summary>
    /// Adds no members of its own, so the runtime type alone sets it apart from
    /// VariableRefactorChunk.
    /// </summary>
    public class RemoveElementRefactorChunk : ElementRefactorChunk
    {
        public RemoveElementRefactorChunk()
        {
        }
    }
    /// <summary>
    /// Compound, and refers to variable models through VariableModelReference rather than the
    /// DeferredReference used by element chunks.
    /// </summary>
    public class VariableInstanceRefactorChunk : CompoundRefactorChunk
    {
        public CodeModel.VariableModelReference Original{ get; set; }
        public CodeModel.VariableModelReference Refactored { get; set; }
        public VariableInstanceRefactorChunk()
        {
        }
    }

    /// <summary>
    /// Private static object fields built when the class initializes, showing the tree shapes these
    /// chunks form.
    /// </summary>
    public static class Examples
    {
        /// <summary>
        /// A standalone leaf with no Original, giving a name, type and initial value.
        /// </summary>
        static object createGlobalVariable = new VariableRefactorChunk()
        {
            FullName = "ahoj.ahoj",
            Type = LibraryElementReference.Create("int", "base"),
            InitVal = "(x = 100, y = 50)"
        };

        /// <summary>
        /// The same variable nested under a project chunk. The Children initializer adds to the
        /// list created by CompoundRefactorChunk.
        /// </summary>
        static object createGlobalVariable2 = new ProjectRefactorChunk()
        {
            Children =
            {

                new VariableRefactorChunk()
                {
                    FullName = "ahoj.ahoj",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)",
                }
            }
        };

        static object createGlobalVariable25 = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            Children =
            {

                new VariableRefactorChunk()
                {
                    FullName = "ahoj.ahoj",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)",
                }
            }
        };

        /// <summary>
        /// Three levels: a project, then a code unit, then a variable.
        /// </summary>
        static object createGlobalVariable3 = new ProjectRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            Children =
            {
                new CodeUnitRefactorChunk()
                {
                    Original = SolutionModel.ItemReference.Create(null),
                    Children =
                    {
                        new VariableRefactorChunk()
                        {
                            FullName = "ahoj.ahoj",
                            Type =  LibraryElementReference.Create("int", "base"),
                            InitVal =  "(x = 100, y = 50)",
                        }
                    }
                }
            }
        };

        static object changeDefaultNamespace2 = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            DefaultNamespace = "ahoj"
        };

        static object changeName = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            FullName = "Generated/Globals",
            DefaultNamespace = "ahoj"
        };

        static object createUnit2 = new CodeUnitRefactorChunk()
        {
            Original = null,
            FullName = "Generated/Globals",
            DefaultNamespace = "ahoj"
        };

        static object createUnit3 = new CodeUnitRefactorChunk()
        {
            Original= null,
            FullName = "Generated/Globals",
            Kind = CodeUnitKind.Mixed,
            ImplementationLanguage = "st",
            DefaultNamespace = "ahoj"
        };

        /// <summary>
        /// Mixes using chunks and variable chunks under one code unit that also sets a default
        /// namespace.
        /// </summary>
        static object createGlobalVariable02 = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            DefaultNamespace = "cu_default_namespace_ahoj",
            Children =
            {
                new UsingRefactorChunk()
                {
                    RefactoredUsing = "lib"
                },
                new UsingRefactorChunk()
                {
                    RefactoredUsing = "lib.core"
                },
                new UsingRefactorChunk()
                {
                    OriginalUsing = "lib.core.v1_0",
                    RefactoredUsing = "lib.core.v1_1"
                },
                new UsingRefactorChunk()
                {
                    OriginalUsing = "lib.core.v1_2",
                    RefactoredUsing = null
                },
                new VariableRefactorChunk()
                {
                    FullName = "ahoj",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)",
                },
                new VariableRefactorChunk()
                {
                    FullName = "pepo",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)",
                },
                new VariableRefactorChunk()
                {
                    FullName = "jak_se.mas.pepo",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)"
                }
            }
        };

        static object createGlobalVariable03 = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            Children =
            {
                new VariableRefactorChunk()
                {
                    FullName = "ahoj",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)",
                },
                new VariableRefactorChunk()
                {
                    FullName = "jak_se.mas.pepo",
                    Type =  LibraryElementReference.Create("int", "base"),
                    InitVal =  "(x = 100, y = 50)"
                }
            }
        };

        /// <summary>
        /// Sets Original and only the field that changes, the name here. The next two examples
        /// change the type and the initial value in the same way.
        /// </summary>
        static object renameGlobalVariable = new VariableRefactorChunk()
        {
            Original =  LibraryElementReference.Create("ahoj.ahoj", "project_module_name"),
            FullName = "ahoj.ahoj2"
        };

        static object updateGlobalVariable = new VariableRefactorChunk()
        {
            Original =  LibraryElementReference.Create("ahoj.ahoj2", "project_module_name"),
            Type = LibraryElementReference.Create("real", "base")
        };

        static object updateGlobalVariable2 = new VariableRefactorChunk()
        {
            Original = LibraryElementReference.Create("ahoj.ahoj2", "project_module_name"),
            InitVal = "(x = 200, y = 150)"
        };

        /// <summary>
        /// Combines scoped and library references as Original within one unit, each chunk setting a
        /// different subset of FullName, Type and InitVal.
        /// </summary>
        static object renameGlobalVariable2 = new CodeUnitRefactorChunk()
        {
            Original = SolutionModel.ItemReference.Create(null),
            Children =
            {
                new VariableRefactorChunk()
                {
                    Original = ScopedVariableReference.Create("ahoj_which_doesnt_exist"),
                    FullName = "new_name_for_variable",
                    Type =  LibraryElementReference.Create("real", "base"),
                },
                new VariableRefactorChunk()
                {
                    Original = ScopedVariableReference.Create("ahoj2"),
                    Type =  LibraryElementReference.Create("real", "base"),
                },
                new VariableRefactorChunk()
                {
                    Original = LibraryElementReference.Create("ahoj.ahoj2", "project_module_name"),
                    FullName = "ahoj3",
                    InitVal = "(x = 200, y = 150)"
                },
                new VariableRefactorChunk()
                {
                    Original = ScopedVariableReference.Create("ahoj2"),
                    FullName = "ahoj3",
                    InitVal = "(x = 200, y = 150)"
                },
            }
        };
    }

    



}
