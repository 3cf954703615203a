/*
 * Before compilation, gives each structured text code unit a CompilationUnit to compile. A
 * document changed since the last build is compiled from a fresh snapshot. An unchanged one reuses
 * its original compilation unit, or falls back to its last snapshot text. Every processed document
 * then gets its current version stamped as its build version.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Items;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class CodeGeneratorTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.PreCompileGenerate1stPass", "RALROVO.SharkPLC.IDE.Definitions.PreCompileCheck1stPass", "RALROVO.SharkPLC.IDE.Definitions.BuildTask")]
        static void PreGenerate(BuildTaskParameters param, IEnumerable<CompilationUnitDescription> codeunits)
        {
            // ToArray fixes the filtered set before the loop assigns compunit on each description.
            foreach (var c in codeunits.Where(x => x.document is StDocument).ToArray())
            {
                var doc = c.document as StDocument;
                if (doc.HasChangeSinceLastBuild)
                    c.compunit = new CompilationUnit(c.codeunitname, ((StDocument)c.document).CreateSnapshot().Text,
                            DefferedExtensions.AsWeakKey(c.codeunit));
                else
                    c.compunit = c.originalCompunit ?? new CompilationUnit(c.codeunitname, ((StDocument)c.document).LastSnapshot.Text,
                            DefferedExtensions.AsWeakKey(c.codeunit));
                // This runs in both branches, so unchanged documents are stamped too.
                doc.BuildVersion = doc.Version;
            }
        }
    }
}
