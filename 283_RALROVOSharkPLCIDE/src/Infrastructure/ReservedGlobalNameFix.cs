/*
 * Finds declarations in a solution's projects whose names PrimitiveTypeSection reports as
 * reserved, reports them, and later walks the user through renaming them. DetectIssue reads
 * project paths from the solution XML, opens each project's XML and lists its code units. It then
 * compiles each unit on its own up to analysis and checks the declarations in its default
 * namespace. The hits are kept per code unit in a list field that FixIssue reads later, so
 * DetectIssue must run first. FixIssue only subscribes to the next compilation-finished event; the
 * rename dialog runs from that handler, which then clears the list and drops its subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
  public sealed class ReservedGlobalNameFix
    : SolutionValidatorTask
  {
    /// <summary>
    /// Returns a fresh task, so each validation run starts with its own declaration list and
    /// subscription state.
    /// </summary>
    public static SolutionValidatorTask Create()
    {
      return new ReservedGlobalNameFix();
    }

    public override void DetectIssue(XDocument solutionDocument, string fileName)
    {
      // Resets the result and stored declarations first, so a repeated call reports only what the
      // current solution contains; an early return leaves IssueDetected false and Message null.
      this.IssueDetected = false;
      this.Message = null;
      this.m_InvalidDeclarations = new List<InvalidDeclarationsInfo>();

      // Only item values ending in "spr" are taken, resolved against the solution's folder; a
      // solution without any yields no issue.
      FileInfo[] referencedProjectInfos = GetReferencedExecutableProjects(solutionDocument, fileName);
      if (referencedProjectInfos.Length == 0)
      {
        return;
      }

      XName XNAME_Name = XName.Get("Name", "http://dev.jalmedor.eu/shark-ide-2");

      foreach (FileInfo projectFile in referencedProjectInfos)
      {
        // Projects whose XML fails to load are skipped silently, and the load exception is
        // discarded.
        if (SolutionValidatorTask.TryLoadDocument(projectFile, out XDocument doc, out Exception _))
        {
          // The first Name element anywhere in the project document gives the display name;
          // without one the project file's name, such as "Main.spr", is used.
          string projectName = doc.Descendants(XNAME_Name).FirstOrDefault()?.Value
                               ?? projectFile.Name;

          foreach (CodeUnitInformation cui in GetCodeUnitsInProject(doc))
          {
            // Code unit paths are relative to the project file's folder; units whose file no
            // longer exists are skipped rather than reported.
            string fullName = Path.Combine(projectFile.Directory.FullName, cui.DocumentStreamPath);
            var cuFile = new FileInfo(fullName);
            if (!cuFile.Exists)
            {
              continue;
            }

            // Each unit is compiled alone, with no symbol tables to search, and the compiler stops
            // after analysis; the project file name serves as module name.
            var unit = new CompilationUnit(cuFile, null);
            CompilationResults _result
              = Compiler.Compiler.Compile(new CompilationParameters()
                                          {
                                            SearchTables = System.Array.Empty<Compiler.Backend.SymbolTable>(),
                                            DesiredPhases = CompilationPhases.UptoAnalysis,
                                            ModuleName = projectFile.Name
                                          },
                                          new[] { unit });

            // Only the first compilation unit node and its library are inspected; a unit yielding
            // neither is skipped.
            var compilationUnitNode = _result.GetCompilationUnitNodes().FirstOrDefault();
            if (compilationUnitNode is null)
            {
              continue;
            }
            Library library = _result.GetLibraryFor(compilationUnitNode);
            if (library is null)
            {
              continue;
            }

            var info = new InvalidDeclarationsInfo(projectName, cui.Name, fullName);

            var declarations = LibraryHelpers.GetDeclarations(library.DefaultNamespace);
            foreach (LibraryElement declaration in declarations)
            {
              // Each declaration of the default namespace is tested by its full name identifier; a
              // hit sets IssueDetected and is kept for the rename step.
              if (PrimitiveTypeSection.IsReserved(declaration.FullNameIdentifier))
              {
                this.IssueDetected = true;
                info.Declarations.Add(declaration);
              }
            }
            // Units without hits are not recorded, so the list and the message name only affected
            // files.
            if (info.Declarations.Count > 0)
            {
              this.m_InvalidDeclarations.Add(info);
            }
          }
        }
      }

      if (!this.IssueDetected)
      {
        return;
      }

      var sb = new StringBuilder();
      sb.AppendLine(GT._("Invalid identifiers detected"));
      foreach (InvalidDeclarationsInfo info in this.m_InvalidDeclarations)
      {
        // The format string ends in a line break and each identifier then gets its own line; for
        // file "Main" in project "P" with one hit X, the header line is followed by a line "X".
        sb.Append(SH.Format(GT._("File '{0}' in project '{1}' contains the following invalid identifiers: \n"),
                            info.CodeUnitName,
                            info.ProjectName));
        foreach (var ld in info.Declarations)
        {
          sb.AppendLine(ld.FullNameIdentifier.ToString());
        }
      }

      this.Message = sb.ToString();
    }

    /// <summary>
    /// Defers the renaming until the next CompilationFinishedEvent, delivered on the UI thread; the
    /// handler then shows one rename stage per stored declaration. It needs m_InvalidDeclarations
    /// as filled by DetectIssue.
    /// </summary>
    public override void FixIssue(XDocument solutionDocument, string fileName)
    {
      this.m_FirstCompilationSubscription = BuildEvents.CompilationFinishedEvent
                                                       .Subscribe(async void (Item[] _) =>
                                                                  {
                                                                    // The handler awaits the dialog, so the event can
                                                                    // fire again while it is open; this flag makes such
                                                                    // a call return at once instead of opening a second
                                                                    // dialog.
                                                                    if (this.m_IsHandlerEntered)
                                                                    {
                                                                      return;
                                                                    }
                                                                    this.m_IsHandlerEntered = true;
                                                                    try
                                                                    {
                                                                      var baseNamespaces
                                                                        = new Namespace[]
                                                                          {
                                                                            Library.BaseLibrary.DefaultNamespace
                                                                          };
                                                                      // Declarations of all code units are flattened into
                                                                      // one array of references built from their full name
                                                                      // identifiers, with an empty second argument.
                                                                      var declarationsReference
                                                                        = this.m_InvalidDeclarations
                                                                            .SelectMany(info => info.Declarations)
                                                                            .Select(declaration
                                                                                      => LibraryElementReference.Create(
                                                                                           declaration
                                                                                             .FullNameIdentifier, string.Empty))
                                                                            .ToArray();

                                                                      // The Stack constructor pushes in enumeration order,
                                                                      // so Pop yields the last detected declaration first.
                                                                      var declarationsStack
                                                                        = new Stack<LibraryElementReference>(
                                                                            declarationsReference);
                                                                      // Each run of the stage factory pops one reference;
                                                                      // the pop is evaluated before both Count tests, so
                                                                      // both flags are true only for the stage showing the
                                                                      // last reference. With two references the first
                                                                      // stage sees Count 1, false, and the second sees
                                                                      // Count 0, true.
                                                                      await PrevNextDialogLogic
                                                                            .Create<bool>((logic, unused) => PrevNextDialogLogic
                                                                                                  .CreateStage<bool>(
                                                                                                     new
                                                                                                       RenameElementDialog(declarationsStack
                                                                                                                             .Pop(),
                                                                                                                           declarationsStack
                                                                                                                             .Count
                                                                                                                             == 0),
                                                                                                     true,
                                                                                                     false,
                                                                                                     1,
                                                                                                     declarationsStack
                                                                                                       .Count
                                                                                                     == 0))
                                                                            .ShowCloseAsync<bool>(GT._("Rename"),
                                                                                                  null,
                                                                                                  true,
                                                                                                  false);
                                                                    }
                                                                    finally
                                                                    {
                                                                      // Runs even when the dialog throws: the declarations
                                                                      // are released and the subscription is disposed, so
                                                                      // the handler acts on a single compilation only; the
                                                                      // flag is reset so a handler registered by a later
                                                                      // FixIssue is not blocked.
                                                                      this.m_InvalidDeclarations                = null;
                                                                      this.m_FirstCompilationSubscription.Dispose();
                                                                      this.m_FirstCompilationSubscription = null;
                                                                      this.m_IsHandlerEntered             = false;
                                                                    }
                                                                  },
                                                                  ThreadOption.UIThread,
                                                                  null);
    }

    /// <summary>
    /// One entry per code unit with at least one reserved-name declaration, carrying the names used
    /// in the message.
    /// </summary>
    private sealed class InvalidDeclarationsInfo
    {
      public InvalidDeclarationsInfo(string projectName, string codeUnitName, string codeUnitPath)
      {
        this.ProjectName = projectName;
        this.CodeUnitName = codeUnitName;
        this.CodeUnitPath = codeUnitPath;
        this.Declarations = new List<LibraryElement>();
      }

      public string                     ProjectName    { get; }
      public string                     CodeUnitName   { get; }
      public string                     CodeUnitPath   { get; }
      public List<LibraryElement> Declarations { get; }
    }

    /// <summary>
    /// Reads the first SubItemsPathsProperty element of the solution and collects value attributes
    /// of item descendants at any depth, names compared case-insensitively. A relative value such
    /// as Pump/Pump.spr is combined with the solution's folder; an absolute value replaces it, as
    /// Path.Combine does.
    /// </summary>
    private static FileInfo[] GetReferencedExecutableProjects(XDocument solutionDocument, string fileName)
    {
      string solutionDirectory = Path.GetDirectoryName(fileName);

      XName XNAME_ReferencedProjectPaths = XName.Get("SubItemsPathsProperty", "http://dev.jalmedor.eu/shark-ide-2");

      // A solution document without this element yields an empty array.
      XElement referencedProjectPaths = solutionDocument.Descendants(XNAME_ReferencedProjectPaths)
                                                        .FirstOrDefault();
      if (referencedProjectPaths == null)
      {
        return System.Array.Empty<FileInfo>();
      }
      return referencedProjectPaths.Descendants()
                             .Where(item => string.Equals(item.Name.LocalName, "item",
                                                          StringComparison.InvariantCultureIgnoreCase)
                                            && item.HasAttributes)
                             .Attributes()
                             .Where(attr => string.Equals(attr.Name.LocalName, "value",
                                                          StringComparison.InvariantCultureIgnoreCase)
                                            && attr.Value.EndsWith("spr",
                                                                   StringComparison.InvariantCultureIgnoreCase))
                             .Select(project => new FileInfo(Path.Combine(solutionDirectory, project.Value)))
                             .ToArray();
    }

    /// <summary>
    /// Lists code units under the first items element of a project: elements named codeunit whose
    /// type attribute is "codeunit", both compared case-insensitively. Lookups use Descendants, so
    /// the first matching child element at any depth is taken.
    /// </summary>
    private static CodeUnitInformation[] GetCodeUnitsInProject(XDocument projectDocument)
    {
      XName XNAME_CodeItems        = XName.Get("items", "http://dev.jalmedor.eu/shark-ide-2");
      XName XNAME_DocumentStreamPath = XName.Get("DocumentStreamPath", "http://dev.jalmedor.eu/shark-ide-2");
      XName XNAME_LanguageType       = XName.Get("LanguageType",       "http://dev.jalmedor.eu/shark-ide-2");
      XName XNAME_Name               = XName.Get("Name",               "http://dev.jalmedor.eu/shark-ide-2");

      XElement codeItems = projectDocument.Descendants(XNAME_CodeItems)
                                          .FirstOrDefault();
      if (codeItems == null)
      {
        return System.Array.Empty<CodeUnitInformation>();
      }
      return codeItems.Descendants()
                      .Where(item =>
                          string.Equals(item.Name.LocalName, "codeunit", StringComparison.InvariantCultureIgnoreCase)
                          && string.Equals(item.Attribute("type")?.Value, "codeunit",
                                           StringComparison.InvariantCultureIgnoreCase))
                      .Select(codeUnit =>
                              {
                                XElement nameElement = codeUnit.Descendants(XNAME_Name)
                                                               .FirstOrDefault();
                                // An element lacking any of Name, DocumentStreamPath or
                                // LanguageType maps to null, and OfType below drops it, so
                                // incomplete entries vanish silently.
                                if (nameElement == null)
                                {
                                  return null;
                                }
                                XElement documentStreamPath = codeUnit.Descendants(XNAME_DocumentStreamPath)
                                                                      .FirstOrDefault();
                                if (documentStreamPath == null)
                                {
                                  return null;
                                }
                                XElement langaugeTypeElement = codeUnit.Descendants(XNAME_LanguageType)
                                                                       .FirstOrDefault();
                                if (langaugeTypeElement == null)
                                {
                                  return null;
                                }
                                return new CodeUnitInformation(nameElement.Value, documentStreamPath.Value,
                                                               langaugeTypeElement.Value);
                              })
                      .OfType<CodeUnitInformation>()
                      .ToArray();
    }

    /// <summary>
    /// Values read from one codeunit element of the project XML; DocumentStreamPath is relative to
    /// the project's folder.
    /// </summary>
    private sealed class CodeUnitInformation
    {
      public CodeUnitInformation(string name, string documentStreamPath, string languageType)
      {
        this.Name               = name;
        this.DocumentStreamPath = documentStreamPath;
        this.LanguageType       = languageType;
      }

      public string Name               { get; }
      public string DocumentStreamPath { get; }
      public string LanguageType       { get; }
    }

    /// <summary>
    /// Filled by DetectIssue and read by the FixIssue handler, which sets it to null when done.
    /// </summary>
    private List<InvalidDeclarationsInfo> m_InvalidDeclarations;

    /// <summary>
    /// Held so the handler can dispose its own subscription after its first run.
    /// </summary>
    private IDisposable m_FirstCompilationSubscription;

    /// <summary>
    /// True while the handler awaits its dialog; guards against re-entry from further events.
    /// </summary>
    private bool m_IsHandlerEntered;
  }
}
