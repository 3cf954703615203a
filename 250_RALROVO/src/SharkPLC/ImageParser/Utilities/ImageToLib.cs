/*
 * Converts a parsed Image into STLib libraries by walking its sections with the ImageVisitor hooks
 * and building a matching library element for each section that is not internal. Every converted
 * section is recorded in m_VisitedSectionMap, which acts as a memo: each hook returns early for a
 * section already present, and Get<T> runs the visitor on demand when one element needs another
 * that has not been built yet. Type, block, interface, executable and variable sections already
 * defined in a search library or the base library are mapped to that existing element and flagged,
 * so namespaces don't add them again. Module namespaces become Library objects in m_LibraryMap,
 * which Convert returns. A second group of methods turns parsed Values into InitialValue trees,
 * flattening arrays in row-major order and function-block values across their inheritance chain.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    public class ImageToLib : ImageVisitor
    {
        /// <summary>
        /// Lookup table of the search libraries plus the base library. It stays null until Convert
        /// sets it, and while it is null IsInSearchLib reports false, so every section is
        /// converted.
        /// </summary>
        private CompoundTable m_SearchTable = null;

        /// <summary>
        /// Builds the search table before walking, because every visit hook consults it through
        /// IsInSearchLib, then runs the visitor on each top-level namespace. Only sections that end
        /// up in m_VisitedSectionMap can be listed as namespace children. The returned libraries
        /// come from module namespaces only; a plain namespace appears just as a child of its
        /// enclosing namespace element.
        /// </summary>
        public IEnumerable<Library> Convert(Image img, params Library[] searchLibs)
        {
            // Any exception during the walk, such as InvalidEnumValueException from an enum
            // initializer or a failed cast, is rethrown wrapped in an ApplicationException with
            // the original as inner exception, so callers see one exception type.
            try
            {
                var searchTable = new CompoundTable();
                searchTable.Children.AddRange(searchLibs.Select(sl => new SymbolTable(sl)));
                // The base library is added after the caller's libraries. A section whose full
                // name matches an element in any of these tables is mapped to that element instead
                // of being converted.
                searchTable.Children.Add(SymbolTable.BaseLibrary);
                m_SearchTable = searchTable;

                foreach (var sect in img.Namespaces)
                    RunOn(sect);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("An error occured during conversion", ex);
            }
            return m_LibraryMap.Values.ToArray();
        }

        /// <summary>
        /// Keyed by the module section's Name. A second module with the same name replaces the
        /// first entry, and entries persist across Convert calls on the same instance.
        /// </summary>
        private Dictionary<string, Library> m_LibraryMap = new Dictionary<string, Library>();

        /// <summary>
        /// Converts the namespaces of an Image to Libraries
        /// </summary>
        public static IEnumerable<Library> ConvertToLibrary(Image img, params Library[] searchLibs)
        {
            // A new visitor per call keeps the visited map and the library map from carrying over
            // between images.
            var visit = new ImageToLib();
            return visit.Convert(img, searchLibs);
        }

        /// <summary>
        /// Scopes passed to every FindAny lookup against the search table.
        /// </summary>
        private static readonly IEnumerable<LibraryElement> m_DefaultScope = SymbolTable.DefaultScopes;

        protected override void BeforeVisit(NamespaceSection section)
        {
            // No "before" work for namespace
        }

        /// <summary>
        /// Creates the namespace element, registers it, then attaches the child sections already
        /// present in the map. A module becomes a new Library whose default namespace receives the
        /// children; any other namespace becomes a standalone Namespace that is only reachable when
        /// its parent namespace lists it.
        /// </summary>
        protected override void AfterVisit(NamespaceSection section)
        {
            if (section.IsInternal())
                return;
            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            Namespace newNamespace;
            if (section.IsModule())
            {
                Library newLib = new Library(section.Name);
                m_LibraryMap[section.Name] = newLib;
                newNamespace = newLib.DefaultNamespace;
            }
            else
            {
                newNamespace = new Namespace(section.StName());
            }
            // This map entry is what lets an enclosing namespace list this one as a child when
            // that namespace is processed.
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newNamespace });

            // Children marked SkipLib came from a search library and already belong there, so they
            // are not attached a second time.
            using (ILibraryElementEditChildrenTransaction editChildren = ((LibraryElement)newNamespace).EditChildren())
            {
                // A non-internal child that produced no entry is left out. An example is a program
                // whose MethodKind is not None, since AfterVisitProgram returns without adding it.
                editChildren.AddRange(
                    section.ChildSections.Where(s => !s.IsInternal() && m_VisitedSectionMap.ContainsKey(s) && !m_VisitedSectionMap[s].SkipLib)
                        .Select(s => m_VisitedSectionMap[s].Element));
            }
        }

        #region Program Organiztion Units

        /// <summary>
        /// Builds a FunctionBlockType for a function block: its parent block, its interfaces, its
        /// non-internal fields as variables, its non-internal methods, a prototype over own and
        /// inherited variables, and an initial value taken from DefaultValue.
        /// </summary>
        protected override void AfterVisit(FBSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            // A block already defined in a search library maps to that existing element with
            // SkipLib set, so references resolve to it and no namespace adds a copy.
            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new FunctionBlockType() { NameIdentifier = section.GetNameIdentifier() };
            // The type is registered before its parent, interfaces, fields and methods are
            // resolved, so a member whose type leads back to this block finds this element through
            // Get instead of triggering another visit.
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });

            var s = section;
            while (s.ParentFB != null)
            {
                var parent = s.ParentFB;
                while (parent is DerivedTypeSection d)
                    parent = d.Type;
                s = (FBSection)parent;
            }
            s.Methods.FirstOrDefault(method => method.StName() == "main" && method.IsInternal());

            // SuperBlockOrigType keeps the parent exactly as converted, which can be a derived
            // type; SuperBlock is that element's base type cast to FunctionBlockType. Both stay
            // null for a block without ParentFB.
            newType.SuperBlockOrigType = section.ParentFB == null ? null : Get<Compiler.STLib.Type>(section.ParentFB);
            newType.SuperBlock = section.ParentFB == null ? null : (FunctionBlockType)newType.SuperBlockOrigType.GetTypeBaseType();
            newType.Unnamed = section.IsUnnamed();
            newType.Implements.AddRange(section.Interfaces.Select(i => Get<InterfaceType>(i)));

            List<LibraryElement> children = new();
            // Field variables get their flags and metadata through SetupVariable with false as
            // third argument, the same value used for method and program members; only variables
            // sitting directly in a namespace pass true.
            children.AddRange(section.Fields.Where(f => !f.IsInternal()).Select(f =>
            {
                Variable newVariable = new Variable
                {
                    NameIdentifier = f.GetNameIdentifier(),
                    Type = Get<Compiler.STLib.Type>(f.Type),
                };
                return newVariable.SetupVariable(f.Metadata, f.Flag, false).OptimizeInitVal(m_Resolver);
            }));
            // Methods are converted by Get(MethodDescriptor), which builds a new Method on each
            // call and does not record it in the map.
            children.AddRange(section.Methods.Where(f => !f.IsInternal()).Select(f => Get(f)));
            newType.SetChildren(children);

            // Built after SetChildren so that the variables just attached are available to
            // GetSelfAndSuperVariables.
            newType.Prototype = FunctionPrototype.CreateFunctionPrototype(newType.GetSelfAndSuperVariables(), null);

            // The default value is converted last; GetInitVal resolves the value's type through
            // Get, which finds this already registered element.
            newType.InitialValue = GetInitVal(section, section.DefaultValue);
        }

        /// <summary>
        /// Builds an InterfaceType with its parent interface, if any, in Extends and its
        /// non-internal methods as children; search-library interfaces are mapped as in the other
        /// hooks.
        /// </summary>
        protected override void AfterVisit(InterfaceSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new InterfaceType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Unnamed = section.IsUnnamed()
            };
            // Registered before the parent and the methods are resolved, so a method signature
            // referring back to this interface gets this element.
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });

            if (section.Parent != null)
                newType.Extends.Add(Get<InterfaceType>(section.Parent));

            List<LibraryElement> children = new();
            children.AddRange(section.Methods.Where(f => !f.IsInternal()).Select(f => Get(f)));
            newType.SetChildren(children);
        }

        /// <summary>
        /// Dispatches executable sections by prototype kind: programs and functions are built here,
        /// methods are left to their owning block or program through Get(MethodDescriptor), and a
        /// section with no prototype gets no map entry.
        /// </summary>
        protected override void AfterVisit(ExecSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            if (section.Prototype is ProgramPrototypeSection)
                AfterVisitProgram(section);
            else if (section.Prototype is MethodPrototypeSection)
                return; // Entirely handled by FbSection
            else if (section.Prototype != null) // Is a function
                AfterVisitFunction(section);
        }

        /// <summary>
        /// Builds a Method from a descriptor: parameters first, then, when a body exists, its
        /// selected variable child sections, then a prototype over all of them and the method kind.
        /// The result is not cached, so each call produces a separate Method object.
        /// </summary>
        protected Method Get(MethodDescriptor section)
        {
            Method newMethod = new Method();
            newMethod.NameIdentifier = section.GetNameIdentifier();
            newMethod.Virtual = (section.Metadata & Metadata.Virtual) != 0;
            var returnType = Get<Compiler.STLib.Type>(section.Prototype.ReturnType);
            List<LibraryElement> children = new();
            children.AddRange(section.Prototype.Parameters.Select(f => {
                Variable newVariable = new Variable{
                    NameIdentifier = f.GetNameIdentifier(),
                    Type = Get<Compiler.STLib.Type>(f.Type),
                    InitialValue = GetInitVal(f.Type, f.InitVal),
                };
                return newVariable.SetupVariable(f.Metadata, f.Flag, false).OptimizeInitVal(m_Resolver);
            }));
            // A body variable is taken only when its Flags share no bit with 0x80000030 and at
            // least one of the two lowest Metadata bits is set.
            if (section.Exec != null)
                children.AddRange(section.Exec.ChildSections.OfType<VariableSection>()
                            .Where(s => ((int)s.Flags & unchecked((int)0x80000030)) == 0 && ((int)((ProgramPartSection) s).Metadata & 3) != 0)
                            .Select(f =>
                            {
                                Variable newVariable = new Variable{
                                NameIdentifier = f.GetNameIdentifier(),
                                Type = Get<Compiler.STLib.Type>(f.Type),
                                InitialValue = GetInitVal(f.Type, f.Initval),
                            };
                                return newVariable.SetupVariable((f as ProgramPartSection).Metadata, f.Flags, false).OptimizeInitVal(m_Resolver);
                            }));
            newMethod.SetChildren(children);
            // The prototype is built from newMethod.Variables, so SetChildren must run first. A
            // null ReturnType gives a null return type, since Get returns null for a null section.
            newMethod.Prototype = FunctionPrototype.CreateFunctionPrototype(newMethod.Variables, returnType);
            // Kinds other than the four listed, and methods without a body, keep the MethodType a
            // new Method starts with.
            if (section.Exec != null)
                switch (section.Exec.MethodKind)
                {
                    case MethodKind.None: newMethod.MethodType = MethodType.None; break;
                    case MethodKind.Init: newMethod.MethodType = MethodType.Init; break;
                    case MethodKind.Finish: newMethod.MethodType = MethodType.Finish; break;
                    case MethodKind.Main: newMethod.MethodType = MethodType.Main; break;
                };
            return newMethod;
        }

        /// <summary>
        /// Builds a Function from an executable section. It is registered before its parameter
        /// types are resolved, so a parameter type leading back to this function finds it; the
        /// prototype then pairs the parameters with the return type.
        /// </summary>
        protected void AfterVisitFunction(ExecSection section)
        {
            var newFunction = new Compiler.STLib.Function();
            newFunction.NameIdentifier = section.GetNameIdentifier();
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newFunction });

            var returnType = Get<Compiler.STLib.Type>(section.Prototype.ReturnType);
            List<LibraryElement> children = new();
            children.AddRange(section.Prototype.Parameters.Select(f => {
                Variable newVariable = new Variable
                {
                    NameIdentifier = f.GetNameIdentifier(),
                    Type = Get<Compiler.STLib.Type>(f.Type),
                    InitialValue = GetInitVal(f.Type, f.InitVal),
                };
                return newVariable.SetupVariable(f.Metadata, f.Flag, false).OptimizeInitVal(m_Resolver);
            }));
            // No variable representations.
            newFunction.SetChildren(children);
            newFunction.Prototype = FunctionPrototype.CreateFunctionPrototype(newFunction.Variables, returnType);
        }

        /// <summary>
        /// Only programs of MethodKind None are modelled. Others get no map entry, so a namespace listing one as
        /// a child leaves it out.
        /// </summary>
        protected void AfterVisitProgram(ExecSection section)
        {
            if (section.MethodKind != MethodKind.None)
                return; // No representation for returning programs.

            var newProgram = new Compiler.STLib.Program();
            newProgram.NameIdentifier = section.GetNameIdentifier();
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newProgram });

            var returnType = Get<Compiler.STLib.Type>(section.Prototype.ReturnType);
            List<LibraryElement> children = new();
            children.AddRange(section.Prototype.Parameters.Select(f => {
                Variable newVariable = new Variable{
                    NameIdentifier = f.GetNameIdentifier(),
                    Type = Get<Compiler.STLib.Type>(f.Type),
                    InitialValue = GetInitVal(f.Type, f.InitVal),
                };
                return newVariable.SetupVariable(f.Metadata, f.Flag, false).OptimizeInitVal(m_Resolver);
            }));
            // Program variables come from the program's own variable child sections, filtered by
            // the same flag mask as method bodies but by IsInternal instead of metadata bits.
            children.AddRange(section.ChildSections.OfType<VariableSection>()
                .Where(v => ((int)v.Flags & unchecked((int)0x80000030)) == 0)
                .Where(v => !v.IsInternal())
                .Select(f =>
                {
                    Variable newVariable = new Variable{
                        NameIdentifier = f.GetNameIdentifier(),
                        Type = Get<Compiler.STLib.Type>(f.Type),
                        InitialValue = GetInitVal(f.Type, f.Initval),
                    };
                    return newVariable.SetupVariable((f as ProgramPartSection).Metadata, f.Flags, false).OptimizeInitVal(m_Resolver);
                }));
            // Non-internal methods of the program become Method children through Get.
            children.AddRange(section.Methods.Where(f => !f.IsInternal())
                .Select(f => Get(f)));
            newProgram.SetChildren(children);
            // Built after SetChildren so that Variables includes both the parameters and the
            // program variables.
            newProgram.Prototype = FunctionPrototype.CreateFunctionPrototype(newProgram.Variables, returnType);
        }

        /// <summary>
        /// Converts a standalone variable section into a Variable. The third SetupVariable argument
        /// is true only when the variable sits directly in a namespace, and variables whose parent
        /// section is internal are skipped.
        /// </summary>
        protected override void AfterVisit(VariableSection section)
        {
            if (section.IsInternal() || section.ParentSection.IsInternal())
                return;
            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            Variable newVariable = new Variable{
                NameIdentifier = section.GetNameIdentifier(),
                Type = Get<Compiler.STLib.Type>(section.Type),
                InitialValue = GetInitVal(section.Type, section.Initval),
            };
            // Checked again because the Get and GetInitVal calls above can run the visitor on
            // further sections first; if this section gained an entry meanwhile, that entry is
            // kept and the new Variable is dropped.
            if (!m_VisitedSectionMap.ContainsKey(section))
            {
                newVariable.SetupVariable(section.Metadata, section.Flags, section.ParentSection is NamespaceSection).OptimizeInitVal(m_Resolver);
                m_VisitedSectionMap.Add(section, new SectionInfo { Element = newVariable });
            }
        }

        #endregion

        #region Type Tree

        /// <summary>
        /// Builds an ArrayType, merging a chain of internal nested array sections into one
        /// multi-dimensional type. A nested array that is not internal stops the merge and becomes
        /// the element type instead.
        /// </summary>
        protected override void BeforeVisit(ArraySection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            ArraySection thissection = section;
            DataTypeSection elementType = section.Type;
            List<ArrayType.Dimension> dimensions = new();
            // Each pass records one dimension with HighIndex = LowIndex + Count - 1, so LowIndex 1
            // and Count 3 give 1..3. An outer array of that shape over an internal inner array
            // with LowIndex 0 and Count 2 over INT yields dimensions [1..3, 0..1] and element type
            // INT.
            do
            {
                dimensions.Add(new ArrayType.Dimension
                {
                    LowIndex = thissection.LowIndex,
                    HighIndex = thissection.LowIndex + thissection.Count - 1,
                });
                elementType = thissection.Type;
            }
            while ((thissection = thissection.Type as ArraySection) != null
                    && thissection.IsInternal());

            var newType = new ArrayType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                ElementType = Get<Compiler.STLib.Type>((ProgramPartSection)elementType ),
                Unnamed = section.IsUnnamed(),
                Dimensions = dimensions.ToArray(),
            };
            // The initial value is converted after registration because GetInitVal looks this
            // array type up through Get and reads its Dimensions to walk the value.
            if (!m_VisitedSectionMap.ContainsKey(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType});
                newType.InitialValue = GetInitVal(section, section.DefaultValue);
            }
        }

        /// <summary>
        /// Builds an EnumeratedType whose Values keep the order of ValueNames; enum initial values
        /// are later stored by indexing into that array.
        /// </summary>
        protected override void BeforeVisit(EnumSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new EnumeratedType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Values = section.ValueNames.Select(n => n.GetNameIdentifier()).ToArray(),
                Unnamed = section.IsUnnamed()
            };
            // Registered before the default value is converted, since GetInitVal for an enum value
            // resolves this type through Get.
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
            newType.InitialValue = GetInitVal(section, section.DefaultValue);
        }

        /// <summary>
        /// Builds a PointerType. It is registered before its target is resolved, so a target whose
        /// conversion leads back to this pointer, such as a structure holding a pointer to itself,
        /// gets this element through Get instead of visiting it again.
        /// </summary>
        protected override void BeforeVisit(PointerSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new PointerType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Unnamed = section.IsUnnamed()
            };
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
            newType.TargetType = Get<Compiler.STLib.Type>(section.Type);
        }

        /// <summary>
        /// Builds a ReferenceType, registered before its target is resolved for the same reason as
        /// pointer types.
        /// </summary>
        protected override void BeforeVisit(ReferenceSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new ReferenceType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Unnamed = section.IsUnnamed()
            };
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
            newType.TargetType = Get<Compiler.STLib.Type>(section.Type);
        }

        /// <summary>
        /// Builds a StringType whose Length is the section's Count minus 2; a Count of 82 gives a
        /// Length of 80.
        /// </summary>
        protected override void BeforeVisit(StringSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new StringType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Length = (int)section.Count - 2,
                Unnamed = section.IsUnnamed()
            };
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
            newType.InitialValue = GetInitVal(section, section.DefaultValue);
        }

        /// <summary>
        /// Builds a StructureType with one StructureField per field, internal ones included, in
        /// declaration order; GetInitVal pairs value SubData with fields by that same index.
        /// </summary>
        protected override void BeforeVisit(StructSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new StructureType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                Unnamed = section.IsUnnamed()
            };

            List<LibraryElement> children = new();
            children.AddRange(section.Fields.Select(f =>
            {
                var newVariable = new StructureField()
                {
                    NameIdentifier = f.GetNameIdentifier(),
                    Type = Get<Compiler.STLib.Type>(f.Type),
                };
                return newVariable;
            }));
            newType.SetChildren(children);
            // The struct is registered only after its fields, so converting a field can visit this
            // section again and register it first; in that case the earlier entry wins and this
            // newType is discarded.
            if (!m_VisitedSectionMap.ContainsKey(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
                newType.InitialValue = GetInitVal(section, section.DefaultValue);
            }
        }

        /// <summary>
        /// Builds a SubrangeType over an integer primitive. The base type must be a
        /// PrimitiveTypeSection listed in m_AnyIntMap, otherwise the cast or the dictionary lookup
        /// throws; both bounds are converted to decimal from their Data.
        /// </summary>
        protected override void BeforeVisit(SubrangeSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new SubrangeType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                IntegralType = m_AnyIntMap[(PrimitiveTypeSection)section.Type],
                HighBound = System.Convert.ToDecimal(section.HighBound.Data),
                LowBound = System.Convert.ToDecimal(section.LowBound.Data),
                Unnamed = section.IsUnnamed()
            };
            m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
            newType.InitialValue = GetInitVal(section, section.DefaultValue);
        }

        /// <summary>
        /// Builds a DerivedType that names another type as BaseType, with its own initial value.
        /// </summary>
        protected override void BeforeVisit(DerivedTypeSection section)
        {
            if (section.IsInternal())
                return;

            if (m_VisitedSectionMap.ContainsKey(section))
                return;

            if (IsInSearchLib(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo
                {
                    Element = m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()),
                    SkipLib = true,
                });
                return;
            }

            var newType = new DerivedType()
            {
                NameIdentifier = section.GetNameIdentifier(),
                BaseType = Get<Compiler.STLib.Type>(section.Type),
                Unnamed = section.IsUnnamed()
            };
            // Rechecked because resolving the base type can run the visitor; an entry added
            // meanwhile is kept.
            if (!m_VisitedSectionMap.ContainsKey(section))
            {
                m_VisitedSectionMap.Add(section, new SectionInfo { Element = newType });
                newType.InitialValue = GetInitVal(section, section.DefaultValue);
            }
        }

        /// <summary>
        /// Returns the library element for a section, building it on demand: a map hit is returned
        /// as it is; otherwise the visitor runs on the section and the map is checked again. A
        /// section still without an entry is cast to PrimitiveTypeSection and looked up in the
        /// integer and float maps, which are never written into m_VisitedSectionMap, so each such
        /// call runs the visitor again. A null section, or a primitive in neither map, yields null;
        /// the final cast to T throws if the element is of another kind.
        /// </summary>
        private T Get<T>(ProgramPartSection section)
            where T : LibraryElement
        {
            if (section == null)
                return null;
            SectionInfo info;
            LibraryElement result = null;
            if (!m_VisitedSectionMap.TryGetValue(section, out info))
            {
                RunOn(section);
                if (!m_VisitedSectionMap.TryGetValue(section, out info))
                    if  (m_AnyIntMap.ContainsKey((PrimitiveTypeSection)section))
                        result = m_AnyIntMap[(PrimitiveTypeSection)section];
                    else if (m_AnyFloatMap.ContainsKey((PrimitiveTypeSection)section))
                        result = m_AnyFloatMap[(PrimitiveTypeSection)section];
                    else
                        return null;
                else result = m_VisitedSectionMap[section].Element;
            }
            else
                result = info.Element;
            return (T)result;
        }

        /// <summary>
        /// True when an element with the section's full name exists in any search library or the
        /// base library under the default scopes.
        /// </summary>
        private bool IsInSearchLib(ProgramPartSection section)
        {
            return m_SearchTable != null && m_SearchTable.FindAny(m_DefaultScope, section.GetFullNameIdentifier()) != null;
        }

        /// <summary>
        /// Maps signed and unsigned integer widths to elementary types, for example Sint16 to Int
        /// and Uint32 to Udint; used by Get for primitives and by subranges for their integral
        /// type.
        /// </summary>
        private static Dictionary<PrimitiveTypeSection, ElementaryType> m_AnyIntMap = new Dictionary<PrimitiveTypeSection, ElementaryType>
        {
            {PrimitiveTypeSection.Sint8, ElementaryType.Sint},
            {PrimitiveTypeSection.Sint16, ElementaryType.Int},
            {PrimitiveTypeSection.Sint32, ElementaryType.Dint},
            {PrimitiveTypeSection.Sint64, ElementaryType.Lint},
            {PrimitiveTypeSection.Uint8, ElementaryType.Usint},
            {PrimitiveTypeSection.Uint16, ElementaryType.Uint},
            {PrimitiveTypeSection.Uint32, ElementaryType.Udint},
            {PrimitiveTypeSection.Uint64, ElementaryType.Ulint},
        };

        /// <summary>
        /// Float widths map to Real and Lreal; only Get consults this map.
        /// </summary>
        private static Dictionary<PrimitiveTypeSection, ElementaryType> m_AnyFloatMap = new Dictionary<PrimitiveTypeSection, ElementaryType>
        {
            {PrimitiveTypeSection.Float32, ElementaryType.Real},
            {PrimitiveTypeSection.Float64, ElementaryType.Lreal},
        };

        #endregion

        #region InitialValues

        /// <summary>
        /// Yields the leaf values of a possibly multi-dimensional array value in row-major order
        /// without recursion. stack[i] counts the elements still to visit at level i, and
        /// datastack[i] holds that level's SubData. The number of levels comes from the converted
        /// ArrayType's Dimensions, so only dimensions merged into that type are descended. For
        /// ARRAY[1..2, 0..2] with SubData [[a,b,c],[d,e,f]] it yields a, b, c, d, e, f.
        /// </summary>
        private IEnumerable<Value> FlattenArrayValue(Value value)
        {
            var type = Get<ArrayType>(value.Type.Unwrap<DataTypeSection>());
            var levels = type.Dimensions.Length;
            int[] stack = new int[levels];
            Value[][] datastack = new Value[levels][];
            datastack[0] = value.SubData;
            // Only level 0 is primed. Deeper counters start at zero, so the first pass at the
            // deepest level falls through to level 0, which opens its first element.
            stack[0] = type.Dimensions[0].HighIndex - type.Dimensions[0].LowIndex + 1;
            for (int i = levels - 1; i >= 0; i--)
                if (--stack[i] >= 0)
                {
                    if (i == levels - 1)
                        yield return datastack[i][datastack[i].Length - stack[i] - 1];
                    var iValue = datastack[i][datastack[i].Length - stack[i] - 1].SubData;
                    // Opening an element refills the counters of all deeper levels and points each
                    // deeper datastack at the first element's SubData of the level above, leaving
                    // i at the deepest level.
                    for (int j = i + 1; j < levels; j++)
                    {
                        stack[j] = type.Dimensions[j].HighIndex - type.Dimensions[j].LowIndex + 1;
                        datastack[j] = iValue;
                        iValue = datastack[j][0].SubData;
                        i = j;
                    }
                    // The increment cancels the loop's decrement, so the next pass resumes at the
                    // same level, the deepest one after a descent; a level whose counter runs out
                    // drops to the level above.
                    ++i;
                }
        }

        /// <summary>
        /// Same walk as FlattenArrayValue, but it converts each leaf at once with GetInitVal
        /// against the innermost element type and returns them all as Arity-1 initializers in one
        /// list.
        /// </summary>
        public List<ArrayInitialvalue.Initializator> GetFlattenedInitVal(Value value, DataTypeSection elementType) {
            var type = Get<ArrayType>(value.Type.Unwrap<DataTypeSection>());
            var levels = type.Dimensions.Length;
            int[] stack = new int[levels];
            Value[][] datastack = new Value[levels][];
            Value[] iValue;
            // The total element count is the product of all dimension lengths and serves only as
            // the list's capacity; ARRAY[1..2, 0..2] gives 2 * 3 = 6.
            var arrayLen = type.Dimensions[0].HighIndex - type.Dimensions[0].LowIndex + 1;
            for (int i = 1; i < type.Dimensions.Length; ++i)
                arrayLen *=type.Dimensions[i].HighIndex - type.Dimensions[i].LowIndex + 1;
            List<ArrayInitialvalue.Initializator> resultList = new List<ArrayInitialvalue.Initializator>(arrayLen);
            datastack[0] = value.SubData;
            stack[0] = type.Dimensions[0].HighIndex - type.Dimensions[0].LowIndex + 1;
            for (int i = levels - 1; i >= 0; i--)
                if (--stack[i] >= 0)
                {
                    if (i == levels - 1)
                        resultList.Add(
                            new ArrayInitialvalue.Initializator { 
                                Arity = 1,
                                Value = GetInitVal(elementType, datastack[i][datastack[i].Length - stack[i] - 1])
                            });
                    iValue = datastack[i][datastack[i].Length - stack[i] - 1].SubData;
                    for (int j = i + 1; j < levels; j++)
                    {
                        stack[j] = type.Dimensions[j].HighIndex - type.Dimensions[j].LowIndex + 1;
                        datastack[j] = iValue;
                        iValue = datastack[j][0].SubData;
                        i = j;
                    }
                    ++i;
                }
            return resultList;
        }
        /// <summary>
        /// Counts the fields of a block value and of each parent block reached through SubData[0];
        /// 2 own fields plus 3 inherited give 5. Used as the capacity for the flattened field list.
        /// </summary>
        private int MeasureFbValueFields(Value value)
        {
            int result = 0;
            for (; value.Type is FBSection; value = value.SubData[0])
            {
                FBSection type = value.Type as FBSection;
                result += type.Fields.Count;
                if (type.ParentFB == null)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Mutable, stack-only cursor over all fields of a function-block value, own fields first
        /// and then each parent's in turn. For a block with a parent, SubData[0] holds the parent's
        /// part of the value and the own fields start at index 1. Reset must be called before
        /// MoveNext; a default instance has no current type, so MoveNext returns false.
        /// </summary>
        private ref struct FbFieldLister{
            public string Name;
            public DataTypeSection Type;
            public Value Value;
            public Flags Flag;
            private int m_FieldIndex;
            private int m_ValuesOffset;
            private Value m_CurrentValueRoot;
            private FBSection m_CurrentType; 
            public void Reset(Value fbValue)
            {
                Name = null;
                Type = null;
                Value = null;
                Flag = 0;
                m_FieldIndex = 0;

                m_CurrentValueRoot = fbValue;
                m_CurrentType = (FBSection)fbValue.Type;
                // Levels with no fields are skipped by stepping into SubData[0] until a level with
                // fields or a root without parent is reached; if no level has fields, MoveNext
                // reports nothing.
                while (m_CurrentType != null && m_CurrentType.Fields.Count == 0)
                    if (m_CurrentType.ParentFB != null)
                    {
                        m_CurrentValueRoot = m_CurrentValueRoot.SubData[0];
                        m_CurrentType = (FBSection)m_CurrentValueRoot.Type;
                    }
                    else
                        m_CurrentType = null;
                // An offset of 1 skips SubData[0] when this level has a parent, so field k is read
                // from SubData[k + 1].
                m_ValuesOffset = m_CurrentType?.ParentFB != null ? 1 : 0;
            }
            
            public bool MoveNext() {
                if (m_CurrentType == null)
                    return false;
                var field = m_CurrentType.Fields[m_FieldIndex];
                Name = field.StName();
                Type = field.Type;
                Flag = field.Flag;
                // For a block with a parent and two fields, the first call reads SubData[1] and
                // the second SubData[2], after which the cursor moves to the parent.
                Value = m_CurrentValueRoot.SubData[m_ValuesOffset + m_FieldIndex++];
                // After the last field of this level the cursor moves into the parent's value,
                // again skipping parents without fields, and recomputes the offset for that level.
                if (m_FieldIndex == m_CurrentType.Fields.Count)
                {
                    m_FieldIndex = 0;
                    do 
                        if (m_CurrentType.ParentFB != null)
                        {
                            m_CurrentValueRoot = m_CurrentValueRoot.SubData[0];
                            m_CurrentType = (FBSection)m_CurrentValueRoot.Type;
                        }
                        else 
                            m_CurrentType = null;
                    while (m_CurrentType != null && m_CurrentType.Fields.Count == 0);
                    m_ValuesOffset = m_CurrentType?.ParentFB != null ? 1 : 0;
                }

                return true;
            }
        }

        /// <summary>
        /// Lazy tuple form of the same field walk: own fields first, then each parent block's
        /// fields, each paired with the SubData entry at its index plus the one-slot parent offset.
        /// A level without fields simply yields nothing before the walk moves to its parent.
        /// </summary>
        private IEnumerable<(string Name, DataTypeSection Type, Value Value, Flags Flag)> FlattenFBValue(Value value)
        {
            Get<Compiler.STLib.FunctionBlockType>(value.Type.Unwrap<DataTypeSection>()); // Ensure set.

            FBSection section = (FBSection)value.Type;
            while (true)
            {
                int suboff = section.ParentFB != null ? 1 : 0; // Skip first element for extends-subfb.

                for (int i = 0; i < section.Fields.Count; ++i)
                    yield return (section.Fields[i].StName(), section.Fields[i].Type, value.SubData[i + suboff], section.Fields[i].Flag);

                if (section.ParentFB == null)
                    break;
                value = value.SubData[0];
                section = (FBSection)value.Type;
            }
        }

        /// <summary>
        /// Converts a parsed Value into an InitialValue by the kind of its type section. Arrays
        /// flatten to one initializer per leaf, structures pair SubData with fields by index, and
        /// function blocks go through FbFieldLister so inherited fields are included. Primitives
        /// take their type from valueHolderType, so the holder's declared type decides between a
        /// decimal NumericValue and a double RealValue. A null value yields null, as does any other
        /// kind of type except a derived type, which throws.
        /// </summary>
        private InitialValue GetInitVal(DataTypeSection valueHolderType, Value value)
        {
            if (value == null)
                return null;
            if (value.Type is ArraySection arraySect)
            {
                Get<Compiler.STLib.ArrayType>(value.Type.Unwrap<DataTypeSection>()); // Ensure set.
                DataTypeSection elementType = arraySect.Type;
                // Leaves are converted against the innermost non-array type, reached by unwrapping
                // every nested array section.
                while (elementType is ArraySection subarraySect)
                    elementType = subarraySect.Type;
                return new ArrayInitialvalue(GetFlattenedInitVal(value, elementType)) { 
                    Type = Get<Compiler.STLib.Type>(valueHolderType)
                };
            }
            else if (value.Type is StructSection)
            {
                var type = Get<StructureType>(value.Type.Unwrap<DataTypeSection>());
                var structValue = new StructInitialvalue 
                {
                    Type = type.GetTypeBaseType()
                };
                structValue.Values.AddRange(
                    value.SubData.Select((s, i) => new StructInitialvalue.Initializator
                    {
                        Value = GetInitVal((value.Type as StructSection).Fields[i].Type, s),
                        FieldName = GetNameIdentifier((value.Type as StructSection).Fields[i].StName()),
                    }).ToArray());
                return structValue;
            }
            else if (value.Type is FBSection)
            {
                var type = Get<FunctionBlockType>(value.Type.Unwrap<DataTypeSection>());

                List<StructInitialvalue.Initializator> subvals = new List<StructInitialvalue.Initializator>(MeasureFbValueFields(value));
                var walker = new FbFieldLister();
                for (walker.Reset(value); walker.MoveNext();)
                    subvals.Add(new StructInitialvalue.Initializator{
                            FieldName = GetNameIdentifier(walker.Name).CanonicalForm,
                            Value = GetInitVal(walker.Type, walker.Value),
                            Flags = walker.Flag
                        });

                return new StructInitialvalue(subvals) 
                {
                    Type = type.GetTypeBaseType()
                };
            }
            else if (value.Type is PrimitiveTypeSection)
            {
                var type = Get<Compiler.STLib.Type>(valueHolderType);
                return new SimpleInitialvalue
                {
                    Type = type.GetTypeBaseType(),
                    NumericValue = type.IsReal() ? null : System.Convert.ToDecimal(value.Data),
                    RealValue = type.IsReal() ? System.Convert.ToDouble(value.Data) : null
                };
            }
            else if (value.Type is EnumSection)
            {
                var type = Get<EnumeratedType>(value.Type.Unwrap<DataTypeSection>());
                // Enum data is the value's index into the converted type's Values; an index
                // outside 0..Length-1 throws InvalidEnumValueException, here with an empty path
                // because GetInitVal tracks none.
                var i = (int)value.Data;
                if (i >= 0 && i < type.Values.Length)
                    return new SimpleInitialvalue
                    {
                        Type = type.GetTypeBaseType(),
                        EnumValue = type.Values[(int)value.Data]
                    };
                else
                    throw new InvalidEnumValueException("", type, value);
            }
            else if (value.Type is StringSection)
            {
                var type = Get<StringType>(value.Type.Unwrap<DataTypeSection>());
                return new SimpleInitialvalue
                {
                    Type = type.GetTypeBaseType(),
                    StringValue = (string)value.Data
                };
            }
            else if (value.Type is DerivedTypeSection)
            {
                throw new NotSupportedException();
            }
            return null;
        }

        /// <summary>
        /// Caches identifiers by exact string, so repeated names share one CasePreservingIdentifier
        /// instance; names that differ only in case are separate keys because the dictionary
        /// compares ordinally.
        /// </summary>
        private CasePreservingIdentifier GetNameIdentifier(string simpleName)
        {
            CasePreservingIdentifier id;
            if (!m_NameIdentifierCache.TryGetValue(simpleName, out id)) {
                id = CasePreservingIdentifier.Create(simpleName);
                m_NameIdentifierCache[simpleName] = id;
            }
            return id;
        }

        /// <summary>
        /// Map entry for a converted section: Element is the element built for it, or the existing
        /// one found in a search library, in which case SkipLib is true and namespaces do not
        /// attach it as a child.
        /// </summary>
        struct SectionInfo
        {
            public LibraryElement Element;
            public bool SkipLib;
        }

        /// <summary>
        /// Shared memo of every converted section, written by all visit hooks and read by Get;
        /// entries are only added with Add, so one that exists is never replaced.
        /// </summary>
        Dictionary<Section, SectionInfo> m_VisitedSectionMap = new Dictionary<Section, SectionInfo>();
        /// <summary>
        /// One resolver instance is passed to every OptimizeInitVal call made during this
        /// conversion.
        /// </summary>
        InitialValueResolver m_Resolver = new InitialValueResolver();

        [Obsolete]
        public RALROVO.SharkPLC.Compiler.STLib.InitialValue GetStVal(DataTypeSection valueHolderType, Value value, bool filterOutLocalAndOutput)
        {
            // Forwards with an empty path, so an InvalidEnumValueException raised here carries no
            // field location.
            return GetStVal("", valueHolderType, value, filterOutLocalAndOutput);
        }

        /// <summary>
        /// Variant of GetInitVal that carries a dotted path for error reporting and can drop block
        /// fields: with filterOutLocalAndOutput set, a block field is kept only if it is flagged
        /// Tls or Out or is itself of a block type. Arrays are flattened lazily through
        /// FlattenArrayValue and each leaf is converted by this method.
        /// </summary>
        public RALROVO.SharkPLC.Compiler.STLib.InitialValue GetStVal(string path, DataTypeSection valueHolderType, Value value, bool filterOutLocalAndOutput)
        {
            if (value == null)
                return null;
            if (value.Type is ArraySection arraySect)
            {
                Get<Compiler.STLib.ArrayType>(value.Type.Unwrap<DataTypeSection>()); // Ensure set.
                DataTypeSection elementType = arraySect.Type;
                while (elementType is ArraySection subarraySect)
                    elementType = subarraySect.Type;
                var arrayValue = new ArrayInitialvalue
                {
                    Type = Get<Compiler.STLib.Type>(valueHolderType)
                };
                // Array leaves keep the path of the array itself; only struct and block fields
                // extend it.
                arrayValue.Values.AddRange(FlattenArrayValue(value).Select(s => new ArrayInitialvalue.Initializator{ Arity = 1, Value = GetStVal(path, elementType, s, filterOutLocalAndOutput) }).ToArray());
                return arrayValue;
            }
            else if (value.Type is StructSection)
            {
                var type = Get<StructureType>(value.Type.Unwrap<DataTypeSection>());
                var structValue = new StructInitialvalue 
                {
                    Type = type.GetTypeBaseType()
                };
                // Struct fields extend the path with the raw field Name, so path ".cfg" and field
                // "gain" give ".cfg.gain"; Flags are always 0 for struct members.
                structValue.Values.AddRange(
                    value.SubData.Select((s, i) => new StructInitialvalue.Initializator
                    {
                        Value = GetStVal(path + "." + (value.Type as StructSection).Fields[i].Name, (value.Type as StructSection).Fields[i].Type, s, filterOutLocalAndOutput),
                        FieldName = GetNameIdentifier((value.Type as StructSection).Fields[i].StName()),
                        Flags = 0
                    }).ToArray());
                return structValue;
            }
            else if (value.Type is FBSection)
            {
                var type = Get<FunctionBlockType>(value.Type.Unwrap<DataTypeSection>());

                List<StructInitialvalue.Initializator> subvals = new List<StructInitialvalue.Initializator>(MeasureFbValueFields(value));
                var walker = new FbFieldLister();
                for (walker.Reset(value); walker.MoveNext();)
                {
                    // Block-typed fields are always kept, so their own Tls or Out fields are still
                    // reached when filtering.
                    bool includeSubValue = !filterOutLocalAndOutput
                        || walker.Flag.HasFlag(Flags.Tls)
                        || walker.Flag.HasFlag(Flags.Out)
                        || walker.Type is FBSection;
                    if (includeSubValue)
                        subvals.Add(new StructInitialvalue.Initializator{
                            FieldName = GetNameIdentifier(walker.Name).CanonicalForm,
                            Value = GetStVal(path + "." + walker.Name, walker.Type, walker.Value, filterOutLocalAndOutput),
                            Flags = walker.Flag
                        });
                }
                // After filtering the list can hold fewer entries than the capacity reserved from
                // MeasureFbValueFields, so the spare capacity is released.
                subvals.TrimExcess();

                return new StructInitialvalue(subvals) 
                {
                    Type = type.GetTypeBaseType()
                };
            }
            else if (value.Type is PrimitiveTypeSection)
            {
                var type = Get<Compiler.STLib.Type>(valueHolderType);
                return new SimpleInitialvalue
                {
                    Type = type.GetTypeBaseType(),
                    NumericValue = type.IsReal() ? null : System.Convert.ToDecimal(value.Data),
                    RealValue = type.IsReal() ? System.Convert.ToDouble(value.Data) : null
                };
            }
            else if (value.Type is EnumSection)
            {
                var type = Get<EnumeratedType>(value.Type.Unwrap<DataTypeSection>());
                var i = (int)value.Data;
                if (i >= 0 && i < type.Values.Length)
                    return new SimpleInitialvalue
                    {
                        Type = type.GetTypeBaseType(),
                        EnumValue = type.Values[(int)value.Data]
                    };
                else
                    throw new InvalidEnumValueException(path, type, value);
            }
            else if (value.Type is StringSection)
            {
                var type = Get<StringType>(value.Type.Unwrap<DataTypeSection>());
                return new SimpleInitialvalue
                {
                    Type = type.GetTypeBaseType(),
                    StringValue = (string)value.Data
                };
            }
            else if (value.Type is DerivedTypeSection)
            {
                // Converting the derived type before throwing still registers it in the map, even
                // though this value is rejected.
                Get<DerivedType>(value.Type.Unwrap<DataTypeSection>());
                throw new NotSupportedException();
            }
            return null;
        }
        #endregion        

        /// <summary>
        /// Backing store for GetNameIdentifier, kept for the lifetime of the instance.
        /// </summary>
        Dictionary<string, CasePreservingIdentifier> m_NameIdentifierCache = new Dictionary<string, CasePreservingIdentifier>();
    }
}
