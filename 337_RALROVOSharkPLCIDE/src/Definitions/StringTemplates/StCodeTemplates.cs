/*
 * Supplies StringTemplate instances for new structured text code units: a function block, a
 * function, a method and a program. All four come from one template group, which is parsed from a
 * resource string the first time any property is read. Each property locks on that shared group,
 * asks it for a template by name and returns the instance, and the caller then sets attributes
 * such as name and renders it. An inline template text with the same template names, and a builder
 * that turns it into a separate group, sit beside the resource-backed group.
 */
extern alias ST4;
using ST4::Antlr4.StringTemplate;
using RALROVO.SharkPLC.IDE.Resources.StringTemplate;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.StringTemplates
{
    public static class StCodeTemplates
    {
        /// <summary>
        /// Lazy with isThreadSafe set to true runs the parse once, even when several threads read a
        /// property at the same moment.
        /// </summary>
        static readonly Lazy<TemplateGroup> m_Code = new Lazy<TemplateGroup>(() => new TemplateGroupString(StringTemplateDefinitions.CodeTemplates), true);

        public static Template CodeFBTemplate
        {
            get
            {
                // All four properties lock on the same group object, so their GetInstanceOf calls
                // run one at a time.
                lock (m_Code.Value)
                {
                    // StringTemplate hands out a new instance for each call, so attributes one
                    // caller adds are not seen by the next caller.
                    return m_Code.Value.GetInstanceOf("codeFBTemplate");
                }
            }
        }

        public static Template CodeFTemplate
        {
            get
            {
                lock (m_Code.Value)
                {
                    return m_Code.Value.GetInstanceOf("codeFTemplate");
                }
            }
        }

        public static Template CodeMTemplate
        {
            get
            {
                lock (m_Code.Value)
                {
                    return m_Code.Value.GetInstanceOf("codeMTemplate");
                }
            }
        }

        public static Template CodePTemplate
        {
            get
            {
                lock (m_Code.Value)
                {
                    return m_Code.Value.GetInstanceOf("codePTemplate");
                }
            }
        }

        /// <summary>
        /// Declares codeFBTemplate, codePTemplate and codeFTemplate, each taking a name and
        /// embedding varTemplate for the VAR, VAR_INPUT, VAR_OUTPUT and VAR_IN_OUT sections;
        /// codeMTemplate has an empty body.
        /// </summary>
        private static string DebugTemplate()
        {
            return "\ngroup mygroup;\n\n" +
                "codeFBTemplate(name) ::= <<\n" +
                "FUNCTION_BLOCK <name>\n" +
                "(*\n" +
                "EXTENDS //base type\n" +
                "IMPLEMENTS //interface type list\n" +
                "*)\n" +
                "\t<varTemplate()>\n" +
                "(*\n" +
                "METHOD abc //: return type\n" +
                "  // method's body\n" +
                "END_METHOD\n" +
                "*)\n" +
                "(*function block body*)\n" +
                "END_FUNCTION_BLOCK\n" +
                ">>\n" +
                "codePTemplate(name) ::= <<\n" +
                "PROGRAM <name>\n" +
                "\t<varTemplate()>\n" +
                "(*program's body*)\n" +
                "END_PROGRAM\n" +
                ">>\n" +
                "codeFTemplate(name) ::= <<\n" +
                "FUNCTION <name>: (*return type*)\n" +
                "\t<varTemplate()>\n" +
                "(*function's body*)\n" +
                "END_FUNCTION\n" +
                ">>\n" +
                "codeMTemplate(name) ::= <<\n" +
                ">>\n" +
                "\n" +
                "varTemplate() ::= <<\n" +
                "VAR\n" +
                "\t(* add local variables here *)\n" +
                "END_VAR\n" +
                "VAR_INPUT\n" +
                "\t(* add in variables here *)\n" +
                "END_VAR\n" +
                "VAR_OUTPUT\n" +
                "\t(* add out variables here *)\n" +
                "END_VAR\n" +
                "VAR_IN_OUT\n" +
                "\t(* add inout variables here *)\n" +
                "END_VAR\n" +
                ">>\n";
        }
        /// <summary>
        /// Builds a new group from the inline text on each call, apart from the cached group.
        /// </summary>
        private static TemplateGroup DebugGroup()
        {
            return new TemplateGroupString(DebugTemplate());
        }

    }
}
