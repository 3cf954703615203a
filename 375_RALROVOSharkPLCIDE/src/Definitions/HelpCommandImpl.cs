/*
 * Builds a plain-text report of every platform in PlatformsManager.Current when the
 * ShowCompiledRtVersions command runs, and shows it in a ShowCompiledRtVersions dialog. Platforms
 * are sorted by PlatformId, then by NameWithoutRevision. Each platform gets a heading that carries
 * its non-default status, visibility and validity flags plus an identifier. Below the heading come
 * its source module, its runtime image version, its runtime version-map rules, its default
 * firmware version and its firmware version-map rules. JoinString merges the optional heading
 * flags, and the command's can-execute predicate returns true.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Extensions;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base.DataModel;
using RALROVO.SharkPLC.IDE.Views;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    #region Commands

    internal static class HelpCommandImpl
    {
        [CommandImplementation]
        static ICommand m_AboutBoxCommandImplementation = new RoutedCommandModel<object>(ControllerCommands.ShowCompiledRtVersions, x =>
        {
            var stringBuilder = new System.Text.StringBuilder();

            // The sorted sequence is deferred, so it is enumerated once by First and again by the
            // foreach.
            var platforms = PlatformsManager.Current.Platforms.OrderBy(y => (int)y.PlatformId).ThenBy(y => y.NameWithoutRevision);

            // Seeds the group tracker with the first platform's id so that no separator comes
            // before the first entry. First throws InvalidOperationException if the platform list
            // is empty.
            int lastPlatformId = (int)platforms.First().PlatformId;

            foreach (var platform in platforms)
            {
                // Platforms are sorted by id, so equal ids sit next to each other and a separator
                // is drawn only when a new id starts. For ids 5, 5, 7, a single separator appears,
                // before the third platform.
                if (lastPlatformId != (int)platform.PlatformId)
                {
                    stringBuilder.Append("____________________________________________________________________________________________________________\r\n");
                }
                lastPlatformId = (int)platform.PlatformId;
                // Falls back to the localized "<unknown>" text when no default runtime version is
                // known.
                var rtVersion = platform.DefaultRuntimeVersion != null
                                  ? platform.DefaultRuntimeVersion.Version.ToString()
                                  : GT._ ("<unknown>");

                // Each flag contributes text only when it differs from its default (Release,
                // NoRestriction, valid); JoinString drops the empty ones. A non-release, invalid
                // platform gives "<status>, Invalid".
                var extraDetails = JoinString(", ",
                        platform.Status != LibraryElementStatus.Release
                            ? platform.Status.GetLocalized() : string.Empty,
                        platform.Visibility != PlatformVisibility.NoRestriction
                            ? platform.Visibility.GetLocalized() : string.Empty,
                        platform.Valid
                            ? string.Empty
                            : GT._ ("Invalid")
                );

                // Shifts PlatformId right by 16 bits and joins the result to DeviceNumericId. For
                // PlatformId 0x00030001 and DeviceNumericId 12 this gives "3:12".
                string lid = ((int)platform.PlatformId >> 16) + ":" + platform.DeviceNumericId;

                // JoinString returns "" when every flag was skipped, so the bracketed flag list is
                // left out of the heading.
                if (extraDetails != "")
                {
                    stringBuilder.Append(SH.Format(GT._ ("Platform {0} ({1}) [{2}]"), platform.Name, extraDetails, lid));
                }
                else
                {
                    stringBuilder.Append(SH.Format(GT._ ("Platform {0} [{1}]"), platform.Name, lid));
                }

                stringBuilder.Append("\r\n---------------------------\r\n");

                stringBuilder.Append("\t");
                stringBuilder.Append(SH.Format(GT._ ("Source: {0}"), platform.ModuleName) + "\r\n");

                stringBuilder.Append("\t");
                // The version is printed only when an image file exists. With an image but no
                // version object, rtVersion holds the "<unknown>" text.
                if (platform.DefaultRuntimeImageFile != null)
                {
                    stringBuilder.Append(SH.Format(GT._ ("Available RT version: {0}"), rtVersion));
                }
                else
                {
                    stringBuilder.Append(GT._ ("RT image not available"));
                }
                if (platform.DefaultRuntimeVersion != null)
                {
                    foreach (var entry in platform.DefaultRuntimeVersion.VersionMap)
                    {
                        stringBuilder.Append("\r\n");

                        // An empty map key stands for the platform's own default runtime version.
                        var key = entry.Key.Empty ? platform.DefaultRuntimeVersion.Version : entry.Key;

                        stringBuilder.Append("\t");
                        // A comparison kind not listed here appends nothing, so that row holds
                        // only its tab.
                        switch (entry.Value.Comparison)
                        {
                            case RtVersionMapComparison.InvalidEqual:
                                stringBuilder.Append(SH.Format(GT._ ("RT Invalid if equal to {0}"), key.ToString()));
                                break;
                            case RtVersionMapComparison.InvalidLower:
                                stringBuilder.Append(SH.Format(GT._ ("RT Invalid if lower than {0}"), key.ToString()));
                                break;
                            case RtVersionMapComparison.MinimalSupported:
                                stringBuilder.Append(SH.Format(GT._ ("RT minimal version is {0}"), key.ToString()));
                                break;
                            case RtVersionMapComparison.ObsoleteEqual:
                                stringBuilder.Append(SH.Format(GT._ ("RT obsolete if equal to {0}"), key.ToString()));
                                break;
                            case RtVersionMapComparison.ObsoleteLower:
                                stringBuilder.Append(SH.Format(GT._ ("RT obsolete if lower than {0}"), key.ToString()));
                                break;
                        }
                        // An optional explanation follows the rule in parentheses.
                        if (entry.Value.Message != "")
                        {
                            stringBuilder.Append(SH.Format(" ({0})", entry.Value.Message));
                        }
                    }

                    stringBuilder.Append("\r\n\t");
                    stringBuilder.Append(SH.Format(GT._ ("Default FW Version: {0}"), platform.DefaultRuntimeVersion.DefaultVersion));

                    // The firmware map header is written only when the map has entries.
                    if (platform.DefaultRuntimeVersion.FwVersionMap.Count > 0)
                    {
                        stringBuilder.Append("\r\n\t");
                        stringBuilder.Append(GT._ ("FW Version map:"));

                        foreach (var entry in platform.DefaultRuntimeVersion.FwVersionMap)
                        {
                            stringBuilder.Append("\r\n\t\t");

                            var key = entry.Key;
                            // Only ObsoleteLower and MinimalSupported produce text for firmware
                            // entries. Any other kind leaves a bare indented line.
                            switch (entry.Value.Comparison)
                            {
                                case RtVersionMapComparison.ObsoleteLower:
                                    stringBuilder.Append(SH.Format(GT._ ("FW obsolete if lower than {0}"), key.ToString()));
                                    break;
                                case RtVersionMapComparison.MinimalSupported:
                                    stringBuilder.Append(SH.Format(GT._ ("FW minimal version is {0}"), key.ToString()));
                                    break;
                            }
                            if (entry.Value.Message != "")
                            {
                                stringBuilder.Append(SH.Format(" ({0})", entry.Value.Message));
                            }
                        }
                    }
                }

                // A blank line separates one platform's block from the next.
                stringBuilder.Append("\r\n\r\n");
            }

            var drl = new ShowCompiledRtVersions();
            // The finished report is assigned before the dialog is shown with its localized title.
            drl.LogContent = stringBuilder.ToString();
            drl.ShowCloseAsync(GT._ ("Compiled in platforms"));

        }, y => true);

        /// <summary>
        /// Joins the string items of parts with separator, skipping null or empty ones, so
        /// separators appear only between kept items. For ("", "Beta", "Invalid") with ", " the
        /// result is "Beta, Invalid". If no item is kept, the result is "".
        /// </summary>
        static string JoinString(string separator, params object[] parts)
        {
            var result = "";

            for (int i = 0; i < parts.Length; ++i)
            {
                // The as cast yields null for non-string objects, so those are skipped as well,
                // not converted.
                var part = parts[i] as string;
                if (string.IsNullOrEmpty(part))
                    continue;
                if (result.Length > 0)
                    result += separator;
                result += parts[i]?.ToString();
            }

            return result;
        }

    }
    #endregion
}
