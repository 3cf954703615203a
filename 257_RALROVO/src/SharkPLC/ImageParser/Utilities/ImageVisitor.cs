/*
 * Base class for depth-first walks over the section tree of a parsed image. RunOn calls every
 * BeforeVisit hook whose section type matches, recurses into the child sections, then calls the
 * matching AfterVisit hooks. This lets a subclass open output before the children and close it
 * after them. Every hook is an empty virtual method, so a subclass overrides only the types it
 * needs. The Section overloads skip entries that are neither program parts nor source files.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    public class ImageVisitor
    {
        /// <summary>
        /// Each type test is independent rather than else-if, so a section whose class derives from
        /// several listed types gets every matching hook; a VMTSection, for instance, is a
        /// StructSection and gets the struct hooks. The after hooks run in the same order as the
        /// before hooks, except that DerivedTypeSection is tested first instead of last.
        /// </summary>
        protected void RunOn(ProgramPartSection part)
        {
            // Before visiting subsections, inform the node it self has hit

            if (part is ArraySection)
                BeforeVisit((ArraySection)part);
            if (part is ConstSection)
                BeforeVisit((ConstSection)part);
            if (part is EnumSection)
                BeforeVisit((EnumSection)part);
            if (part is ExecSection)
                BeforeVisit((ExecSection)part);
            if (part is FBSection)
                BeforeVisit((FBSection)part);
            if (part is FunctionPrototypeSection)
                BeforeVisit((FunctionPrototypeSection)part);
            if (part is MethodPrototypeSection)
                BeforeVisit((MethodPrototypeSection)part);
            if (part is ProgramPrototypeSection)
                BeforeVisit((ProgramPrototypeSection)part);
            if (part is InterfaceSection)
                BeforeVisit((InterfaceSection)part);
            if (part is NamespaceSection)
                BeforeVisit((NamespaceSection)part);
            if (part is PointerSection)
                BeforeVisit((PointerSection)part);
            if (part is ReferenceSection)
                BeforeVisit((ReferenceSection)part);
            if (part is StringSection)
                BeforeVisit((StringSection)part);
            if (part is StructSection)
                BeforeVisit((StructSection)part);
            if (part is SubrangeSection)
                BeforeVisit((SubrangeSection)part);
            if (part is VariableSection)
                BeforeVisit((VariableSection)part);
            if (part is DerivedTypeSection)
                BeforeVisit((DerivedTypeSection)part);

            // Itterate all subsections
            RunOn(part.ChildSections);

            // These run only after the whole subtree is done, which lets hooks such as the
            // namespace and FB ones write closing text after their children's output.
            if (part is DerivedTypeSection)
                AfterVisit((DerivedTypeSection)part);
            if (part is ArraySection)
                AfterVisit((ArraySection)part);
            if (part is ConstSection)
                AfterVisit((ConstSection)part);
            if (part is EnumSection)
                AfterVisit((EnumSection)part);
            if (part is ExecSection)
                AfterVisit((ExecSection)part);
            if (part is FBSection)
                AfterVisit((FBSection)part);
            if (part is FunctionPrototypeSection)
                AfterVisit((FunctionPrototypeSection)part);
            if (part is MethodPrototypeSection)
                AfterVisit((MethodPrototypeSection)part);
            if (part is ProgramPrototypeSection)
                AfterVisit((ProgramPrototypeSection)part);
            if (part is InterfaceSection)
                AfterVisit((InterfaceSection)part);
            if (part is NamespaceSection)
                AfterVisit((NamespaceSection)part);
            if (part is PointerSection)
                AfterVisit((PointerSection)part);
            if (part is ReferenceSection)
                AfterVisit((ReferenceSection)part);
            if (part is StringSection)
                AfterVisit((StringSection)part);
            if (part is StructSection)
                AfterVisit((StructSection)part);
            if (part is SubrangeSection)
                AfterVisit((SubrangeSection)part);
            if (part is VariableSection)
                AfterVisit((VariableSection)part);
        }

        /// <summary>
        /// Visits the sections in sequence order, each with its full subtree.
        /// </summary>
        protected void RunOn(IEnumerable<ProgramPartSection> part)
        {
            foreach (var section in part)
            {
                RunOn(section);
            }
        }

        /// <summary>
        /// Program parts get the full before, children and after walk; source file sections get
        /// only the single Visit hook, with no recursion; any other section kind is ignored.
        /// </summary>
        protected void RunOn(Section part)
        {
            if (part is ProgramPartSection)
            {
                RunOn((ProgramPartSection)part);
            }
            else if (part is SourceFileSection)
            {
                Visit((SourceFileSection)part);
            }
        }
        protected void RunOn(IEnumerable<Section> part)
        {
            foreach (var section in part)
            {
                RunOn(section);
            }
        }


        /// <summary>
        /// Each hook below does nothing by default, so overriding one affects only sections of that
        /// type, and the walk into children happens either way.
        /// </summary>
        protected virtual void BeforeVisit(NamespaceSection section) { }
        protected virtual void AfterVisit(NamespaceSection section) { }

        protected virtual void BeforeVisit(ArraySection section) { }
        protected virtual void AfterVisit(ArraySection section) { }

        protected virtual void BeforeVisit(ConstSection section) { }
        protected virtual void AfterVisit(ConstSection section) { }

        protected virtual void BeforeVisit(EnumSection section) { }
        protected virtual void AfterVisit(EnumSection section) { }

        protected virtual void BeforeVisit(ExecSection section) { }
        protected virtual void AfterVisit(ExecSection section) { }

        protected virtual void BeforeVisit(FBSection section) { }
        protected virtual void AfterVisit(FBSection section) { }

        protected virtual void BeforeVisit(FunctionPrototypeSection section) { }
        protected virtual void AfterVisit(FunctionPrototypeSection section) { }

        protected virtual void BeforeVisit(MethodPrototypeSection section) { }
        protected virtual void AfterVisit(MethodPrototypeSection section) { }

        protected virtual void BeforeVisit(ProgramPrototypeSection section) { }
        protected virtual void AfterVisit(ProgramPrototypeSection section) { }

        protected virtual void BeforeVisit(InterfaceSection section) { }
        protected virtual void AfterVisit(InterfaceSection section) { }

        protected virtual void BeforeVisit(PointerSection section) { }
        protected virtual void AfterVisit(PointerSection section) { }

        protected virtual void BeforeVisit(ReferenceSection section) { }
        protected virtual void AfterVisit(ReferenceSection section) { }

        protected virtual void BeforeVisit(StringSection section) { }
        protected virtual void AfterVisit(StringSection section) { }

        protected virtual void BeforeVisit(StructSection section) { }
        protected virtual void AfterVisit(StructSection section) { }

        protected virtual void BeforeVisit(VariableSection section) { }
        protected virtual void AfterVisit(VariableSection section) { }

        protected virtual void BeforeVisit(SubrangeSection section) { }
        protected virtual void AfterVisit(SubrangeSection section) { }

        protected virtual void BeforeVisit(DerivedTypeSection section) { }
        protected virtual void AfterVisit(DerivedTypeSection section) { }

        /// <summary>
        /// Reached only from RunOn(Section); source file sections have no before and after pair,
        /// and their children are not walked.
        /// </summary>
        protected virtual void Visit(SourceFileSection section) { }
    }
}
