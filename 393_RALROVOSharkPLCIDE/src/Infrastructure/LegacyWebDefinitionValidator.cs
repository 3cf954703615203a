/*
 * Finds and migrates legacy web definition registrations in a solution's XML. DetectIssue looks at
 * each controller among the deploy items. It flags the first one with a non-empty Directory
 * element, or with a WebDefinitionPath element (optionally prefixed by a configuration id) that
 * names a .zip file. FixIssue turns a legacy Directory, User and Password into a
 * WebDefinitionDirectory element plus a new UserRights block. Otherwise it extracts each existing
 * zip into a new folder beside the solution file and replaces the path element with that folder's
 * name. Element name matching is case-insensitive throughout.
 */
namespace RALROVO.SharkPLC.IDE.Infrastructure {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Xml.Linq;

  using RALROVO.Core.Extensions;
  using RALROVO.Core.Utility;
  using RALROVO.Core.Gettext;
  using GT = RALROVO.Core.Gettext.GT;
  using RALROVO.SharkPLC.IDE.Definitions;

  using XFileInfo = System.IO.FileInfo;
  using RALROVO.ApplicationModel.Infrastructure.Document;
  using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
  using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
  using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
  using RALROVO.SharkPLC.IDE.Definitions.Hmi;
  using RALROVO.SharkPLC.IDE.WebEditor.Resources;
  using System.Windows;
  using RALROVO.SharkPLC.IDE.Views.Dialog;
  using RALROVO.ApplicationModel;
  using System.Runtime.CompilerServices;
  using RALROVO.ApplicationModel.Definitions.Resources;
  using RALROVO.SharkPLC.IDE.Definitions.JalmeDorMediaServerService;

  public class LegacyWebDefinitionValidator : SolutionValidatorTask {
    /// <summary>
    /// Used as a suffix after a configuration id; for example, id "cfg1" gives the element name
    /// "cfg1WebDefinitionPath", and the empty id gives the bare name.
    /// </summary>
    public const string WebDefinitionPath = "WebDefinitionPath";
    /// <summary>
    /// Every element that FixIssue creates is placed in this namespace.
    /// </summary>
    static readonly XNamespace DefaultNamespace = "http://dev.jalmedor.eu/shark-ide-2";

    public static LegacyWebDefinitionValidator Create() {
      return new LegacyWebDefinitionValidator();
    }

    public override void DetectIssue(XDocument solutionDocument, string fileName) {
      // Both results are reset first so they describe this call only, including the early return
      // below.
      IssueDetected = false;
      Message = null;

      // A solution file that does not exist on disk is never reported.
      if (!new XFileInfo(fileName).Exists) {
        return;
      }
      var deployItems = GetDeployItems(solutionDocument);

      // The leading empty string makes the loop also check the unprefixed element name.
      string[] configurationIds = new[] { string.Empty }.Concat(
          FindConfigurationIds(deployItems)
        ).ToArray();

      foreach (var controllerItem in FindElements(deployItems, "controller", StringComparison.InvariantCultureIgnoreCase)) {
        var legacyUpload = FindElement(controllerItem, "Directory", StringComparison.InvariantCultureIgnoreCase);
        if (legacyUpload != null && !string.IsNullOrEmpty(legacyUpload.Value)) {
          IssueDetected = true;
          break;
        }

        for (int cfgIdIdx = 0; cfgIdIdx < configurationIds.Length; cfgIdIdx++) {
          var hmiItem = FindElement(controllerItem, configurationIds[cfgIdIdx] + WebDefinitionPath, StringComparison.InvariantCultureIgnoreCase);
          // Only zip paths count as legacy here; a path without a .zip ending is not reported.
          if (hmiItem != null && CheckWebDefinitionPath(hmiItem.Value)) {
            IssueDetected = true;
            break;
          }
        }

        // The inner break leaves only the configuration loop, so this check stops the controller
        // loop as well.
        if (IssueDetected) {
          break;
        }
      }

      if (IssueDetected) {
        Message = GT._("Legacy registration of Web definition detected");
      }
    }

    /// <summary>
    /// Returns true for a non-empty value ending in ".zip" in any letter case, so "web.ZIP" passes
    /// and "" or "web" do not.
    /// </summary>
    bool CheckWebDefinitionPath(string value) {
      if(string.IsNullOrEmpty(value)) {
        return false;
      }
      return value.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase);
    }

    public override void FixIssue(XDocument solutionDocument, string fileName) {
      // Relative paths stored in the solution are resolved against the solution file's directory.
      var solutionDirectory = new XFileInfo(fileName).Directory;

      var deployItems = GetDeployItems(solutionDocument);

      string[] configurationIds = new[] { string.Empty }.Concat(
          FindConfigurationIds(deployItems)
        ).ToArray();

      foreach (var controllerItem in FindElements(deployItems, "controller", StringComparison.InvariantCultureIgnoreCase)) {
        var legacyUploadItem = FindElement(controllerItem, "Directory", StringComparison.InvariantCultureIgnoreCase);
        if (legacyUploadItem != null && !string.IsNullOrEmpty(legacyUploadItem.Value)) {
          var userItem = FindElement(controllerItem, "User", StringComparison.InvariantCultureIgnoreCase);
          var pwdItem = FindElement(controllerItem, "Password", StringComparison.InvariantCultureIgnoreCase);

          // A missing or empty user becomes "Visitor"; a missing password becomes empty.
          string user = userItem?.Value;
          if(string.IsNullOrEmpty(user)) {
            user = "Visitor";
          }
          string password = pwdItem?.Value ?? string.Empty;

          // The removed element still holds its value, which is copied into the new element below.
          legacyUploadItem.Remove();
          userItem?.Remove();
          pwdItem?.Remove();

          var hmiItem = new XElement(DefaultNamespace + "WebDefinitionDirectory");
          hmiItem.SetValue(legacyUploadItem.Value);
          controllerItem.Add(hmiItem);

          // Any existing UserRights element is replaced, not merged.
          var rightsItem = FindElement(controllerItem, "UserRights", StringComparison.InvariantCultureIgnoreCase);
          rightsItem?.Remove();
          // The new block holds an empty first item and then one default admin user with read and
          // write groups set to "All"; the values are written both as attributes and as child
          // elements.
          rightsItem = new XElement(
            DefaultNamespace + "UserRights", new object[] {
              new XElement(DefaultNamespace + "item"),
              new XElement(DefaultNamespace + "item", new object[] {
                  new XAttribute("type", typeof(UserRightsParameters).FullName),
                  new XAttribute("asm", typeof(UserRightsParameters).Assembly.GetSimpleName()),
                  new XAttribute("Name", user),
                  new XAttribute("Password", password),
                  new XAttribute("ReadGroups","All"),
                  new XAttribute("ReadWriteGroups", "All"),
                  new XElement(DefaultNamespace + "Name", user),
                  new XElement(DefaultNamespace + "Password", password),
                  new XElement(DefaultNamespace + "ReadWriteGroups", "All"),
                  new XElement(DefaultNamespace + "ReadGroups", "All"),
                  new XElement(DefaultNamespace + "IsAdmin", "true"),
                  new XElement(DefaultNamespace + "IsDefault", "true"),
                  new XElement(DefaultNamespace + "IsReadGroupsLocked", "true"),
                  new XElement(DefaultNamespace + "IsWriteGroupsLocked", "true")
                }
              )
            }
          );
          controllerItem.Add(rightsItem);
        }
        else {
          // This branch runs only for controllers without a legacy Directory value, and it checks
          // every configuration id.
          for (int cfgIdIdx = 0; cfgIdIdx < configurationIds.Length; cfgIdIdx++) {
            var hmiItem = FindElement(controllerItem, configurationIds[cfgIdIdx] + WebDefinitionPath, StringComparison.InvariantCultureIgnoreCase);
            if (hmiItem != null) {
              string webDirectoryName = null;

              XFileInfo zipFile = solutionDirectory.GetFileInfo(hmiItem.Value);
              // Only an existing .zip file is extracted; any other path element is removed with no
              // replacement.
              if (string.Equals(zipFile.Extension, ".zip", StringComparison.OrdinalIgnoreCase) && zipFile.Exists) {
                // A fresh GUID gives the target folder a new name next to the solution file.
                Guid id = Guid.NewGuid();
                var destDirInfo = solutionDirectory.GetDirInfo(id.ToString());

                zipFile.UnZipFilesToDirectory(
                  destDirInfo
                );

                // Only the folder name is stored, so the value stays relative to the solution
                // directory.
                webDirectoryName = destDirInfo.Name;
              }

              hmiItem.Remove();
              if (webDirectoryName != null) {
                var newWebItem = new XElement(DefaultNamespace + "WebDefinitionDirectory");
                newWebItem.SetValue(webDirectoryName);
                controllerItem.Add(newWebItem);
              }
            }
          }
        }
      }
    }

    void FinishStuff(ZipArchive archive, string user, string password) {
      using (var credentialsStream = archive.CreateEntry("credentials.cfg").Open()) {
        credentialsStream.Position = 0L;
        using (var writer = new StreamWriter(credentialsStream)) {
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}:{1}", user ?? string.Empty, password ?? string.Empty));
        }
      }
    }

    /// <summary>
    /// Yields the internalid attribute value of each configuration, matching the attribute's local
    /// name in any letter case; configurations without that attribute are skipped.
    /// </summary>
    IEnumerable<string> FindConfigurationIds(IEnumerable<XElement> deployItems) {
        foreach (var configurationItem in FindConfigurations(deployItems)) {
        var attr = configurationItem.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("internalid", StringComparison.InvariantCultureIgnoreCase));
        if (attr != null) {
          yield return attr.Value;
        }
      }
    }
  }
}
