/*
 * Renders a parsed image as Structured Text source by walking each namespace with the inherited
 * visitor and appending lines to one shared StringBuilder. Hooks write type, global variable,
 * function block, function, method and program declarations. A block opened in a BeforeVisit hook
 * is closed in the matching AfterVisit, so output from child sections lands inside it. Every line
 * goes through WriteLine, which prefixes tabs from a shared indent counter that each PushIndent
 * must balance with a PopIndent. Declaration blocks are grouped by exact flag combinations in a
 * fixed order.
 */
using RALROVO.SharkPLC.ImageParser.TypeModel;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    public class ImageToST : ImageVisitor
    {
        /// <summary>
        /// Starts a fresh builder on each call and visits only the image's namespaces. Any
        /// exception from a hook is rethrown as an ApplicationException with the original as the
        /// inner exception, so no partial text is returned.
        /// </summary>
        public string Convert(Image img)
        {
            m_resultBuilder = new StringBuilder();
            try
            {
                foreach (var ns in img.Namespaces)
                {
                    RunOn(ns);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("An error occured during conversion", ex);
            }
            return m_resultBuilder.ToString();
        }

        /// <summary>
        /// Output buffer shared by every hook; Convert replaces it, so text from an earlier call is
        /// not mixed in.
        /// </summary>
        private StringBuilder m_resultBuilder = new StringBuilder();
        /// <summary>
        /// Nesting depth read by WriteLine; Convert does not reset it, so every push must be
        /// matched by a pop.
        /// </summary>
        private int m_IndentCount = 0;

        #region override
        /// <summary>
        /// Indents the namespace's children; AfterVisit pops before writing end_namespace, so the
        /// closing keyword lines up with the opening one.
        /// </summary>
        protected override void BeforeVisit(NamespaceSection section)
        {
            WriteLine(string.Format(@"namespace {0}", section.GetStName()));
            PushIndent();
        }
        protected override void AfterVisit(NamespaceSection section)
        {
            PopIndent();
            WriteLine(@"end_namespace");
        }

        /// <summary>
        /// Writes only the header. The declarations and body are emitted in AfterVisit, so output
        /// from child sections visited in between appears right after this header and before the
        /// var blocks.
        /// </summary>
        protected override void BeforeVisit(FBSection section)
        {
            WriteLine(string.Format(@"function_block {0}", section.GetStName()));
            PushIndent();
        }


        /// <summary>
        /// Picks the block keyword from the In and Out bits, with both set giving var_in_out, then
        /// appends retain and const. For example, Retain|In yields var_input, a tab, then "retain
        /// ". With no direction bits and global_scope set, the result is var_global followed by a
        /// tab.
        /// </summary>
        private string GenerateVarBlockType(Flags blockType, bool global_scope)
        {
            string type = null;
            if (((uint)blockType & (uint)Flags.In) > 0 && ((uint)(blockType) & (uint)Flags.Out) > 0)
                type = "var_in_out\t";
            else if (((uint)blockType & (uint)Flags.In) > 0)
                type = "var_input\t";
            else if (((uint)blockType & (uint)Flags.Out) > 0)
                type = "var_output\t";
            else if (global_scope)
                type = "var_global" + "\t";
            else
                type = "var" + "\t";

            if (type != null)
            {
                if (((uint)blockType & (uint)Flags.Retain) > 0)
                    type += "retain ";
                if (((uint)blockType & (uint)Flags.Const) > 0)
                    type += "const ";
            }

            return type;
        }
        private string GenerateVarBlockType(Flags blockType)
        {
            return GenerateVarBlockType(blockType, false);
        }

        /// <summary>
        /// Writes one block for the fields whose flags equal filter exactly. The header goes before
        /// the first match and end_var is written only if something matched, so a filter with no
        /// fields produces no lines. Each entry sits one indent level deeper than the header.
        /// </summary>
        private void GenerateFieldDecl(IEnumerable<FieldDescriptor> descs, Flags filter)
        {
            bool anyMet = false;
            foreach (var desc in descs)
            {
                if (desc.Flag == filter)
                {
                    if (!anyMet) WriteLine(GenerateVarBlockType(filter));
                    anyMet = true;
                    PushIndent();
                    WriteLine(string.Format("{0}\t:\t{1}\t:=\t{2}", desc.Name, desc.Type.GetStFullName(), @"todo"));
                    PopIndent();
                }
            }
            if (anyMet)
                WriteLine(@"end_var");
        }
        /// <summary>
        /// Same grouping as GenerateFieldDecl, applied to prototype parameters. Each InitVal goes
        /// through GenerateValue, so a null initial value leaves nothing after :=.
        /// </summary>
        private void GenerateFunParDecl(IEnumerable<ParameterDescriptor> descs, Flags filter)
        {
            bool anyMet = false;
            foreach (var desc in descs)
            {
                if (desc.Flag == filter)
                {
                    if (!anyMet) WriteLine(GenerateVarBlockType(filter));
                    anyMet = true;
                    PushIndent();
                    WriteLine(string.Format("{0}\t:\t{1}\t:=\t{2}", desc.Name, desc.Type.GetStFullName(), GenerateValue(desc.InitVal)));
                    PopIndent();
                }
            }
            if (anyMet)
                WriteLine(@"end_var");
        }

        private void GenerateVariableDecl(IEnumerable<ProgramPartSection> descs, Flags filter, bool @global)
        {
            bool anyMet = false;
            foreach (var section in descs)
            {
                var desc = section as VariableSection;
                if (desc != null && desc.Flags == filter)
                {
                    if (!anyMet) WriteLine(GenerateVarBlockType(filter, @global));
                    anyMet = true;
                    PushIndent();
                    if (desc.Initval != null)
                    {
                        WriteLine(string.Format("{0}\t:\t{1}\t:=\t{2}", desc.GetStName(), desc.Type.GetStFullName(), GenerateValue(desc.Initval)));
                    }
                    else
                    {
                        WriteLine(string.Format("{0}\t:\t{1}", desc.GetStName(), desc.Type.GetStFullName()));
                    }

                    PopIndent();
                }
            }
            if (anyMet)
                WriteLine(@"end_var");
        }

        /// <summary>
        /// Formats through the value's own type; null yields an empty string, so a caller that
        /// always writes := gets nothing after it.
        /// </summary>
        private string GenerateValue(Value value)
        {
            if (value == null)
                return "";
            return value.Type.FormatData(value);
        }

        /// <summary>
        /// Runs after every child of the FB has been visited. Emits local variables, then inputs,
        /// outputs and in-outs, each in plain, retain and non-retain variants. Matching is by exact
        /// equality, so each field or variable lands in at most one block. The PopIndent balances
        /// the PushIndent from BeforeVisit.
        /// </summary>
        protected override void AfterVisit(FBSection section)
        {
            GenerateVariableDecl(section.ChildSections, Flags.None, false);
            GenerateVariableDecl(section.ChildSections, Flags.Retain, false);
            GenerateVariableDecl(section.ChildSections, Flags.NonRetain, false);
            GenerateFieldDecl(section.Fields, Flags.In);
            GenerateFieldDecl(section.Fields, Flags.Retain | Flags.In);
            GenerateFieldDecl(section.Fields, Flags.NonRetain | Flags.In);
            GenerateFieldDecl(section.Fields, Flags.Out);
            GenerateFieldDecl(section.Fields, Flags.Retain | Flags.Out);
            GenerateFieldDecl(section.Fields, Flags.NonRetain | Flags.Out);
            GenerateFieldDecl(section.Fields, Flags.In | Flags.Out);
            GenerateFieldDecl(section.Fields, Flags.Retain | Flags.In | Flags.Out);
            GenerateFieldDecl(section.Fields, Flags.NonRetain | Flags.In | Flags.Out);
            WriteLine("(* empty statement *)\n;");
            PopIndent();
            WriteLine(string.Format(@"end_function_block := {0}", GenerateValue(section.DefaultValue)));
        }

        /// <summary>
        /// Chooses the form from the prototype's runtime type; with no prototype nothing is
        /// written. Methods and functions are written in full here, while a program stays open
        /// until AfterVisit.
        /// </summary>
        protected override void BeforeVisit(ExecSection section)
        {
            if (section.Prototype is ProgramPrototypeSection)
            {
                BeforeVisitProgram(section);
            }
            else if (section.Prototype is MethodPrototypeSection)
            {
                BeforeVisitMethod(section);
            }
            else if (section.Prototype != null)
            {
                BeforeVisitFunction(section);
            }
        }

        /// <summary>
        /// Only programs need closing here, because BeforeVisitMethod and BeforeVisitFunction
        /// already wrote their end keyword and popped their indent.
        /// </summary>
        protected override void AfterVisit(ExecSection section)
        {
            if (section.Prototype is ProgramPrototypeSection)
            {
                AfterVisitProgram(section);
            }
        }

        /// <summary>
        /// The return type is appended after a tab, colon and tab only when present. Push and pop
        /// balance inside this method, so anything the children write comes after end_method at the
        /// outer level.
        /// </summary>
        protected void BeforeVisitMethod(ExecSection section)
        {
            string returnTypeString = section.Prototype.ReturnType != null ? "\t:\t" + section.Prototype.ReturnType.GetStFullName() : "";
            WriteLine(string.Format(@"Method {0}{1}", section.GetStName(), returnTypeString));
            PushIndent();
            GenerateVariableDecl(section.ChildSections, Flags.None, false);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Out);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In | Flags.Out);
            WriteLine("(* empty statement *)\n;");
            PopIndent();
            WriteLine(@"end_method");
        }
        /// <summary>
        /// Mirrors BeforeVisitMethod, using the function and end_function keywords.
        /// </summary>
        protected void BeforeVisitFunction(ExecSection section)
        {
            string returnTypeString = section.Prototype.ReturnType != null ? "\t:\t" + section.Prototype.ReturnType.GetStFullName() : "";
            WriteLine(string.Format(@"function {0}{1}", section.GetStName(), returnTypeString));
            PushIndent();
            GenerateVariableDecl(section.ChildSections, Flags.None, false);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Out);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In | Flags.Out);
            WriteLine("(* empty statement *)\n;");
            PopIndent();
            WriteLine(@"end_function");
        }
        /// <summary>
        /// Leaves the indent pushed so that output from the program's children nests inside it;
        /// AfterVisitProgram writes the body and closes the block. Unlike functions, program
        /// parameters also get retain variants.
        /// </summary>
        protected void BeforeVisitProgram(ExecSection section)
        {
            WriteLine(string.Format("program {0}", section.GetStName()));
            PushIndent();
            GenerateVariableDecl(section.ChildSections, Flags.None, false);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Retain | Flags.In);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Out);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Retain | Flags.Out);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.In | Flags.Out);
            GenerateFunParDecl(section.Prototype.Parameters, Flags.Retain | Flags.In | Flags.Out);
        }
        protected void AfterVisitProgram(ExecSection section)
        {
            WriteLine("(* statements *)\n;");
            PopIndent();
            WriteLine(@"end_program");
        }

        /// <summary>
        /// Only variables placed directly in a namespace are written here, as var_global; variables
        /// under other parents are left to those parents' declaration code. At most one of the
        /// three calls matches, since each compares the section's Flags for equality.
        /// </summary>
        protected override void BeforeVisit(VariableSection section)
        {
            if (section.ParentSection is NamespaceSection)
            {
                GenerateVariableDecl(OneItemColl(section), Flags.None, true);
                GenerateVariableDecl(OneItemColl(section), Flags.Retain, true);
                GenerateVariableDecl(OneItemColl(section), Flags.NonRetain, true);
            }
        }
        /// <summary>
        /// Wraps one section as a sequence so that GenerateVariableDecl can be reused for a single
        /// variable.
        /// </summary>
        private IEnumerable<ProgramPartSection> OneItemColl(ProgramPartSection item)
        {
            yield return item;
        }

        /// <summary>
        /// The upper bound is LowIndex + Count - 1, so LowIndex 1 with Count 10 reads array [1 ..
        /// 10].
        /// </summary>
        protected override void BeforeVisit(ArraySection section)
        {
            WriteLine(string.Format(@"type {0}:", section.GetStName()));
            PushIndent();
            WriteLine(string.Format(
                @"array [{0} .. {1}] of {2} := {3};",
                section.LowIndex,
                section.Count + section.LowIndex - 1,
                section.Type.GetStFullName(),
                GenerateValue(section.DefaultValue)));
            PopIndent();
            WriteLine("end_type");
        }
        /// <summary>
        /// Each value name goes on its own indented line followed by a comma, and the default value
        /// follows the closing parenthesis.
        /// </summary>
        protected override void BeforeVisit(EnumSection section)
        {
            WriteLine(string.Format(@"type {0}:", section.GetStName()));
            WriteLine(@"(");
            PushIndent();
            foreach (var enumValue in section.ValueNames)
            {
                WriteLine(string.Format(@"{0},", enumValue.Name));
            }
            PopIndent();
            WriteLine(string.Format(@") := {0};", GenerateValue(section.DefaultValue)));
            WriteLine("end_type");
        }
        protected override void BeforeVisit(PointerSection section)
        {
            base.BeforeVisit(section);
        }
        protected override void BeforeVisit(ReferenceSection section)
        {
            base.BeforeVisit(section);
        }
        /// <summary>
        /// Count is written as the string length inside the brackets.
        /// </summary>
        protected override void BeforeVisit(StringSection section)
        {
            WriteLine(string.Format(@"type {0}:", section.GetStName()));
            PushIndent();
            WriteLine(string.Format(@"string[{0}] := {1};", section.Count, GenerateValue(section.DefaultValue)));
            PopIndent();
            WriteLine("end_type");
        }
        /// <summary>
        /// Fields are listed with name and full type name only; the struct's default value follows
        /// end_struct.
        /// </summary>
        protected override void BeforeVisit(StructSection section)
        {
            WriteLine(string.Format(@"type {0}:", section.GetStName()));
            WriteLine(@"struct");
            PushIndent();
            foreach (var desc in section.Fields)
            {
                WriteLine(string.Format("{0}\t:\t{1};", desc.Name, desc.Type.GetStFullName()));
            }
            PopIndent();
            WriteLine(string.Format(@"end_struct := {0};", GenerateValue(section.DefaultValue)));
            WriteLine("end_type");
        }
        /// <summary>
        /// Both bounds and the default are formatted through GenerateValue, so a missing bound
        /// prints as empty text.
        /// </summary>
        protected override void BeforeVisit(SubrangeSection section)
        {
            WriteLine(string.Format(@"type {0}:", section.GetStName()));
            PushIndent();
            WriteLine(string.Format(@"{0} ({1} .. {2}) := {3};", new object[] { section.Type.GetStFullName(), GenerateValue(section.LowBound), GenerateValue(section.HighBound), GenerateValue(section.DefaultValue) }));
            PopIndent();
            WriteLine("end_type");
        }
        /// <summary>
        /// Writes an alias of another type together with its default value.
        /// </summary>
        protected override void BeforeVisit(DerivedTypeSection section)
        {
            WriteLine(string.Format("type {0}:", section.GetStName()));
            PushIndent();
            WriteLine(string.Format(section.Type.GetStFullName() + @" := {0};", GenerateValue(section.DefaultValue)));
            PopIndent();
            WriteLine("end_type");
        }


        #endregion

        #region Utilities

        private void PushIndent()
        {
            m_IndentCount++;
        }
        private void PopIndent()
        {
            m_IndentCount--;
        }

        /// <summary>
        /// Prefixes one tab per indent level, taken modulo 100: depth 2 gives two tabs, and depth
        /// 101 gives one.
        /// </summary>
        private void WriteLine(string text)
        {
            m_resultBuilder.Append('\t', m_IndentCount % 100);
            m_resultBuilder.AppendLine(text);
        }

        private void Write(string text)
        {
            m_resultBuilder.Append(text);
        }

        private IEnumerable<T> CollectionFilter<T>(Predicate<T> predicate, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (predicate(item))
                    yield return item;
            }
        }

        #endregion
    }
}
