/*
 * Finds compiled .bin images in which names differing only in letter case collide, for solutions
 * whose recorded revision is 46316 or lower, and removes the generated .bin and .exs files so the
 * solution has to be rebuilt. DetectIssue works out which directories to scan, stores the
 * candidate files in a field and calls CheckIssue. CheckIssue parses the .bin images and reports
 * whether any lowercased name repeats. FixIssue then deletes every stored file, .exs ones
 * included, whichever image caused the hit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using RALROVO.ApplicationModel;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
    public class CasePreservingIdentifierFix : SolutionValidatorTask
    {
        #region Constructors

        CasePreservingIdentifierFix()
        {
        }

        #endregion

        #region Public Methods

        public static SolutionValidatorTask Create()
        {
            return new CasePreservingIdentifierFix();
        }

        #endregion

        #region ISolutionValidatorTask Members

        public override void DetectIssue(XDocument solutionDocument, string fileName)
        {
            IssueDetected = false;
            Message = null;

            //the problem occurs in IDE revision < 46317
            if(
                (SolutionValidatorHelpers.GetRevision(solutionDocument) > 46316)
                )
            {
                // Solutions with a recorded revision above 46316 report no issue and are not
                // scanned.
                return;
            }

            //locate temp dirs
            var solutionFileInfo = new FileInfo(fileName);
            var solutionDirectory = solutionFileInfo.Directory;

            var subitemPaths = new DirectoryInfo[]
            {
                solutionDirectory
            };

            // Subitem paths come from the value attributes of item elements under
            // SubItemsPathsProperty. Each value is combined with the solution directory, and the
            // directory containing the resulting file is taken, so a value naming a file inside a
            // subfolder adds that subfolder.
            var element = solutionDocument.Descendants(XName.Get("SubItemsPathsProperty", XML_NAMESPACE_SHARKIDE2)).FirstOrDefault();
            if(element != null)
            {
                var libItemsPaths = element.
                    Descendants(XName.Get("item", XML_NAMESPACE_SHARKIDE2)).Attributes(XName.Get("value")).
                    Select(a => new FileInfo(Path.Combine(solutionDirectory.FullName, a.Value)).Directory).ToArray();

                // Directories that do not exist are dropped here, before GetFiles is called on
                // them.
                subitemPaths = libItemsPaths.
                    Concat(subitemPaths).
                    Distinct().
                    Where(directory => directory.Exists).
                    ToArray();
            }

            // GetFiles is called without a search option, so only the top level of each directory
            // is listed. Both extensions go into one list, but CheckIssue parses only the .bin
            // entries.
            m_FilesToCheckAndPossiblyDelete = subitemPaths.
                SelectMany((DirectoryInfo directory) =>
                {
                    return directory.GetFiles("*.bin").
                        Concat(directory.GetFiles("*.exs"));
                }).
                ToArray();

            //check if there is something to follow
            if((m_FilesToCheckAndPossiblyDelete == null) || (m_FilesToCheckAndPossiblyDelete.Count() == 0))
            {
                return;
            }

            if(CheckIssue())
            {
                IssueDetected = true;
                Message = GT._(@"The solution was created in IDE revision < 46313 (case preserving identifiers were introduced). Some of the temporary files (.exs and .bin) in the solution directory will be deleted. It is necessary to rebuild the solution and fix the errors (mainly the colliding identifier names).");
            }
        }

        private bool CheckIssue()
        {
            foreach(var binFileInfo in m_FilesToCheckAndPossiblyDelete)
            {
                try //the error should not halt the conversion of the solution
                {
                    if(binFileInfo.Extension != ".bin")
                        continue;

                    ImageParser.Image img = null;
                    // The file is opened read-only with read sharing. If the callback receives a
                    // null stream, img stays null and the file is skipped.
                    FileAccessLock.PerformActionSafe(binFileInfo, (FileStream fs) =>
                    {
                        if(fs != null)
                        {
                            img = ImageParser.Image.Parse(fs, false);
                        }
                    }, mode: FileMode.Open, access: FileAccess.Read, share: FileShare.Read, onFinalFailureAction: null);

                    if(img == null)
                        continue;

                    // Every variable contributes lowercased keys of the form fullname.field. A key
                    // seen a second time is recorded in setErr.
                    var dictFieldContainedIn = new HashSet<string>();
                    var setErr = new HashSet<string>();

                    foreach(var variableNode in img.Variables)
                    {
                        var varfullname = ImageParser.Utilities.NameHelper.GetStFullNameEscaped(variableNode).ToLowerInvariant();

                        // Variables that are neither function blocks nor structures get a single
                        // empty field, so their key is the full name plus a trailing dot.
                        var fields = new List<string> {
                            string.Empty
                        };

                        if(variableNode.Type is ImageParser.FBSection)
                        {
                            fields = (variableNode.Type as ImageParser.FBSection).Fields.Select(i => i.Name.ToLowerInvariant()).ToList();
                        }

                        if(variableNode.Type is ImageParser.StructSection)
                        {
                            fields = (variableNode.Type as ImageParser.StructSection).Fields.Select(i => i.Name.ToLowerInvariant()).ToList();
                        }

                        // Example: variables Motor and MOTOR both yield the key "motor.", and an
                        // FB instance fb with fields Speed and speed yields "fb.speed" twice.
                        // Either case counts as a collision.
                        varfullname += ".";

                        foreach(var fieldItemName in fields)
                        {
                            var tempfullname = varfullname + fieldItemName;

                            if(dictFieldContainedIn.Contains(tempfullname))
                            {
                                if(!setErr.Contains(tempfullname))
                                {
                                    setErr.Add(tempfullname);
                                }
                            }
                            else
                            {
                                dictFieldContainedIn.Add(tempfullname);
                            }
                        }
                    }
                    //if there were colliding names => delete all .exs and .bin files
                    if(setErr.Count > 0)
                    {
                        // The first image with any collision decides the result, and the remaining
                        // files are not parsed.
                        return true;
                    }
                }
                catch
                { }
            }

            return false;
        }

        public override void FixIssue(XDocument solutionDocument, string fileName)
        {
            // Uses the list built by the latest DetectIssue call and deletes every file in it.
            foreach(var fileInfo in m_FilesToCheckAndPossiblyDelete)
            {
                FileAccessLock.DeleteFile(fileInfo);
            }
        }

        #endregion

        #region Private Fields

        static string XML_NAMESPACE_SHARKIDE2 = "http://dev.jalmedor.eu/shark-ide-2";
        IEnumerable<FileInfo> m_FilesToCheckAndPossiblyDelete;

        #endregion
    }
}
