/*
 * Produces a readable dump of a parsed image, listing names, UIDs, flags, metadata, types,
 * prototype parameters, debug line entries and initial values. In DOM mode it walks each namespace
 * through the inherited visitor. The hooks append lines to a shared StringBuilder, indented by a
 * counter, and braces opened in a BeforeVisit hook are closed in the matching AfterVisit. Errors
 * are written into the returned text instead of being thrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using RALROVO.SharkPLC.ImageParser.TypeModel;


namespace RALROVO.SharkPLC.ImageParser.Utilities
{
    [SuppressMessage("ReSharper", "UseNegatedPatternInIsExpression")]
    [SuppressMessage("ReSharper", "UseNegatedPatternMatching")]
    public class ImageToText : ImageVisitor
    {
        public enum Kind
        {
            ONLY_IMAGE_SECTIONS, DOM
        }

        /// <summary>
        /// Failures do not propagate: the exception and its stack trace are appended after whatever
        /// was already written, so the caller gets the partial dump followed by the error.
        /// </summary>
        public string Convert(Image img, Kind kind)
        {
            m_resultBuilder = new StringBuilder();
            try
            {
                switch (kind)
                {
                    case Kind.ONLY_IMAGE_SECTIONS:
                        foreach (var sec in img.Sections)
                        {
                        }
                        break;
                    case Kind.DOM:
                        foreach (var ns in img.Namespaces)
                        {
                            RunOn(ns);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                m_resultBuilder.AppendLine("An error occured during parsing of binary file:");
                m_resultBuilder.Append(ex);
                m_resultBuilder.Append(ex.StackTrace);
            }
            return m_resultBuilder.ToString();
        }

        /// <summary>
        /// Shared output buffer, replaced at the start of each Convert call.
        /// </summary>
        private StringBuilder m_resultBuilder = new StringBuilder();
        private int m_IndentCount = 0;

        #region override
        protected override void BeforeVisit(NamespaceSection section)
        {
            WriteLine(string.Format(@"Namespace {0}, UID {1}", section.Name, section.UID));
            WriteLine("{");
            PushIndent();
        }
        protected override void AfterVisit(NamespaceSection section)
        {
            PopIndent();
            WriteLine("}");
        }

        protected override void BeforeVisit(FBSection section)
        {
            WriteLine(string.Format(@"Function Block {0}, UID {1}", section.Name, section.UID));
            WriteLine("{");
            PushIndent();
        }
        /// <summary>
        /// Fields are printed after the FB's children were visited, so they come last in the block,
        /// just before its closing brace.
        /// </summary>
        protected override void AfterVisit(FBSection section)
        {
            foreach (var desc in section.Fields)
            {
                WriteLine(string.Format("{0}\t{1}\t\tFLAGS {2}, META {3}",
                    desc.Name, desc.Type.GetStFullName(), desc.Flag, desc.Metadata));
            }

            PopIndent();
            WriteLine("}");
        }

        /// <summary>
        /// Writes the header, return type, parameters and any debug entries, then opens a Variables
        /// group whose indent stays pushed so that child variables appear inside it; AfterVisit
        /// closes that group. Each parameter shows its type's default value or n/a. Debug offsets
        /// print in lowercase hex, so offset 255 shows as 0xff.
        /// </summary>
        protected override void BeforeVisit(ExecSection section)
        {
            WriteLine(string.Format(@"Exec {0}, UID {1}, META {2}", section.Name, section.UID, section.Metadata));
            string returnTypeString = section.Prototype.ReturnType != null ? section.Prototype.ReturnType.GetStFullName() : "";
            WriteLine("(return type -> " + returnTypeString + ")");
            WriteLine("[Prototype parameters");
            PushIndent();
            foreach (var desc in section.Prototype.Parameters)
            {
                WriteLine(string.Format("{0}\t{1},{2}\t\tFLAGS {3}, META {4}",
                   desc.Name, desc.Type.GetStFullName(), desc.Type.DefaultValue != null ? desc.Type.DefaultValue.Format() : "n/a",
                   desc.Flag, desc.Metadata));
            }
            PopIndent();
            WriteLine("]");
            if (section.DebugInfos.Count > 0)
            {
                WriteLine("[Debug info");
                PushIndent();
                foreach (var dbi in section.DebugInfos)
                {
                    WriteLine(string.Format("{0}\tLine:{1}\tat offset 0x{2:x}",
                        dbi.File != null ? dbi.File.Name : "<null> file name", dbi.Line, dbi.Offset));
                }
                PopIndent();
                WriteLine("]");
            }
            WriteLine("{Variables");
            PushIndent();
        }

        protected override void AfterVisit(ExecSection section)
        {
            PopIndent();
            WriteLine("}");
        }

        /// <summary>
        /// A variable without a parsed initial value is shown with INIT default.
        /// </summary>
        protected override void BeforeVisit(VariableSection section)
        {
            WriteLine(
                string.Format(
                    "Variable {0}\t\tUID {1}\tType {2}\t\tFLAGS {3}, META {4}, INIT {5}",
                    section.Name, section.UID, section.Type.GetStFullName(), section.Flags, section.Metadata, section.Initval != null ? section.Initval.Format() : "default"));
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
        /// Indents by the depth modulo 100 in tabs.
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

        #endregion
    }
}
