extern alias ST4;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.StringTemplates;
using System;
using System.IO;
using System.Linq;
using RALROVO.Core.Extensions;
using ST4::Antlr4.StringTemplate;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// Implementation of <see cref="ICodeUnitDocumentLanguage"/> which allows classifying scu (structured text) files
    /// as available in the text - editor, and providing document implementation for these documents as well.
    /// </summary>
    public class StLanguage : ICodeUnitDocumentLanguage
    {
        /// <summary>
        /// The name of the different language elements as available through this language.
        /// </summary>
        public const String LanguageName = "st";

        #region ICodeUnitDocumentLanguage Members

        /// <summary>
        /// The name of the language provided through this class.
        /// </summary>
        public string Name
        {
            get { return LanguageName; }
        }

        /// <summary>
        /// Create the code-unit document for a specified code-unit instance.
        /// </summary>
        /// <param name="codeUnit">
        /// The code-unit item instance for which a new documnent should be instantiated.
        /// </param>
        /// <returns>
        /// A code-unit document implementation for the argument, as described by the definition
        /// inside the implementation.
        /// </returns>
        public ICodeUnitDocument CreateDocument(Item codeUnit)
        {
            // The document is created before the template is tried, so a rendering failure still
            // yields a usable document with no initial text.
            var documentInstance = new StDocument(codeUnit);
            // The kind read here only chooses the starter template; any kind not matched below
            // falls back to the CodeM template.
            var kind = CodeUnitProperties.CodeUnitKindProperty.Get(codeUnit);
            #region Default Template text
            try
            {
                var template = StCodeTemplates.CodeMTemplate;
                // FB, F and P get their own templates; every other kind, Unknown included, keeps
                // the default chosen above.
                switch (kind)
                {
                    case CodeUnitKind.FunctionBlock:
                        template = StCodeTemplates.CodeFBTemplate;
                        break;
                    case CodeUnitKind.Function:
                        template = StCodeTemplates.CodeFTemplate;
                        break;
                    case CodeUnitKind.Program:
                        template = StCodeTemplates.CodePTemplate;
                        break;
                }

                // The template is filled with the code unit's name under the attribute "name", so
                // every starter template has to declare that attribute.
                template.Add("name", ItemProperties.NameProperty.Get(codeUnit));
                // The initial text has to be set before the document's Document property is first
                // read, because the lazy TextDocument copies it only once, on creation.
                documentInstance.m_InitialText = template.Render();
            }
            catch (ST4::Antlr4.StringTemplate.Compiler.TemplateException)
            {
    #region Template exception

                ///If their is a problem with rendering the template, we will keep it empty. This kind of errors
                ///should generally only happen during early testing or when someone forgot to add a new property to
                ///the format string :-).

    #endregion
            }
            catch (NullReferenceException)
            #endregion
            {
                ///BUGFIX: Creation of a new hardware project, when the ST-Language preference specific templates are not
                ///        available would cause an exception to be thrown.
                ///Workaround: Leave the document empty if we missed the language - this can also happen when
                ///            no solution exists.
                
            }
            
            // The document is returned in every case; when either exception was caught, its
            // initial text stays null, and the lazy document treats that as empty.
            return documentInstance;
        }

        /// <summary>
        /// Using the perspective of the langauge-definition, evaluate the outcome any contents
        /// available through a specific text-reader to check if this reader can prodce a valid instance.
        /// </summary>
        /// <param name="text">
        /// The text reader from which to create the new reader instance.
        /// </param>
        /// <returns>
        /// <c>True</c> if and only if the specified reader can provide contents to satify
        /// the structural-requirments of this file. <c>False</c> in any other case.
        /// </returns>
        public bool GetCanBeCreatedFrom(StreamReader text)
        {
            // Every stream is accepted here; whether the text really holds a code unit is decided
            // by GetKind instead.
            return true;
        }

        /// <summary>
        /// Using the perspective of the language-definition, evaluate the kind
        /// of the code-unit contained within the text.
        /// </summary>
        /// <param name="text">
        /// A textual representation of this document as a stream.
        /// </param>
        /// <returns>
        /// A valid code-unit kind if the text holds exactly one code-unit. Otherwise <see cref="CodeUnitKind.Mixed"/>.
        /// </returns>
        public CodeUnitKind GetKind(StreamReader text)
        {
            try
            {
                // Compiler diagnostics are written into this in-memory stream and thrown away;
                // only the shape of the resulting declarations matters.
                using (var errorStream = new MemoryStream())
                {
                    using (var errorWriter = new StreamWriter(errorStream))
                    {
                        // The whole text is compiled to learn its kind, so the cost of this call
                        // grows with the size of the document.
                        var results = Compiler.Compiler.Compile(text, errorWriter);
                        var documents = results.GetCompilationUnitNodes();
                        // Only the first compilation unit is examined. If there is none, astRoot
                        // is null and whatever fails on it below is caught, so the result is
                        // Unknown.
                        var astRoot = documents.FirstOrDefault();
                        var context = results.GetLibraryFor(astRoot).DefaultNamespace.GetDeclarations().ToArray();
                        // A kind is reported only when the default namespace holds exactly one
                        // declaration; zero or several declarations give Unknown.
                        if(context.Length == 1)
                        {
                            ///Quick and dirty: Due to absence of design-specific constructs mixing-in entities like standard-programs
                            ///we currently support static determination of type-object.
                            if(context[0] is FunctionBlockType)
                            {
                                return CodeUnitKind.FunctionBlock;
                            }
                            else if (context[0] is RALROVO.SharkPLC.Compiler.STLib.Function)
                            {
                                return CodeUnitKind.Function;
                            }
                            else if (context[0] is Program)
                            {
                                return CodeUnitKind.Program;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //ignored - we will just return unknown.
            }
            // Reached on any exception, on a declaration count other than one, and on a single
            // declaration that is none of the three checked types.
            return CodeUnitKind.Mixed;
        }
        #endregion
    }
}
