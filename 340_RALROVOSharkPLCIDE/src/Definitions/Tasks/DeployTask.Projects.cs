/*
 * Determines which code projects a deploy needs. It reads the controller's task definitions and
 * collects all code project items through the UI context. For each program assigned to a task, it
 * finds the projects whose symbol table contains that program. Programs found in no project, and
 * projects still carrying errors from their last compilation, are reported and set the error flag,
 * but the collected projects are still returned. A run that was already flagged returns null
 * instead.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Discovery;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Compare;
using RALROVO.Core.DataStructures;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Math;
using RALROVO.Core.Nt;
using RALROVO.Core.Text.ElementPath;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Backend;
using static RALROVO.SharkPLC.Compiler.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.STLib.Expressions;
using RALROVO.SharkPLC.Compiler.STLib.Parameters;
using RALROVO.SharkPLC.Compiler.STLib.Statements;
using RALROVO.SharkPLC.Compiler.STLib.Variables;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using static RALROVO.SharkPLC.ImageParser.Image;
using RALROVO.SharkPLC.ImageParser.Instructions;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.CollectProjects", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.CheckComplete", 30)]
        static IEnumerable<Tuple<object, CompoundTable>> CollectProjects(DeployTaskParameters param)
        {
            ControllerTaskDefinition[] controllerProg = ControllerProperties.TaskDefinition
                .Get(param.Controller)
                .ToArray();

            // Progress moves through fixed checkpoints: 11 here, then 33, 66 and 100.
            TaskInstance.Current.CompletionStatus = 10 + 1;

            // A run already flagged as failed marks this task instance Failed and returns null, so
            // consumers of the result must handle null.
            if (param.ContainsError)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            }
            if (param.ContainsError)
            {
                return null;
            }


            Tuple<Item, CompoundTable>[] allProj = null;
            // allProj is assigned inside the delegate passed to UIContext.Send, and the grouping
            // below reads it. Each project is paired with its local symbol table for the
            // GetProgram lookups.
            GlobalContext.UIContext.Send(state => allProj = GlobalContext.LookupManager.GlobalLookup["codeproj"]
                  .OfType<Item>()
                  .Select(x => Tuple.Create(x, CompilationProperties.TypeManagerProperty.Get(x).LocalSymbolTable))
                  .ToArray(), null);

            // Each program appears once, with the names of all tasks that run it and every project
            // in which GetProgram finds it. For example, program P run by tasks T1 and T2 and
            // defined in one project yields {P, [T1, T2], [that project]}.
            var requiredProjs = controllerProg
                  .SelectMany(task => task.ProgramsToRun.Select(prog => new { task, prog }))
                  .GroupBy(tp => tp.prog, tp => tp.task.Name,
                       (p, t) =>
                       new
                       {
                           program = p,
                           tasks = t.ToArray(),
                           projects = allProj
                               .Select(project => new { proj = project, found = GetProgram(project.Item2, p) })
                               .Where(f => f.found != null)
                               .Select(f => f.proj)
                               .ToArray()
                       })
                  .ToArray();
            TaskInstance.Current.CompletionStatus = 25 + 8;
            // Distinct keeps a project shared by several programs from being checked and returned
            // more than once.
            var projectFiles = requiredProjs.SelectMany(x => x.projects).Distinct().ToArray();

            foreach (var program in requiredProjs.Where(x => x.projects.Length == 0))
            {
                // The message uses the singular or plural form depending on the task count. The
                // loop continues after setting the flag, so every missing program is reported.
                EmitError(param.Controller, null, SH.Format(GT._("can't find the program '{0}' assigned to the task '{1}'", "can't find the program '{0}' assigned to the tasks '{1}'", program.tasks.Length), program.program.Name, string.Join(", ", program.tasks.AsEnumerable())));
                param.ContainsError = true;
            }
            TaskInstance.Current.CompletionStatus = 66;

            EmitTrace(param.Controller, GT._("Involved project items: {0}"), String.Join(Environment.NewLine, projectFiles.Select(x => x.Item1.GetName())));

            foreach (var p in projectFiles)
            {
                // Every project with errors from its last compilation is reported, not just the
                // first one found.
                if (p.Item1.Get(CompilationProperties.ContainsErrorsProperty))
                {
                    EmitError(param.Controller, null, SH.Format(GT._("the project {0} contains some errors from the last compilation, which prevents the current deploy operation from continuing"), p.Item1.GetName()));
                    param.ContainsError = true;
                }
            }
            TaskInstance.Current.CompletionStatus = 100;
            // The pairs are retyped to (object, CompoundTable), the shape that the map tasks take
            // as projectsInvolved.
            return projectFiles.Select(p => Tuple.Create<object, CompoundTable>(p.Item1, p.Item2));
        }
    }
}
