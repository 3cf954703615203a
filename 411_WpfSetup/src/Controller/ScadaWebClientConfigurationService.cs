/*
 * Generates a JavaScript configuration file for the SCADA web client and writes it to a chosen
 * directory. The constructor fixes the title, records the database type and reads the installer
 * version. CopyConfigurationToDirectory then calls GetConfiguration, which appends the whole
 * script to the builder field, and writes the text as UTF-8. The database type only decides
 * whether the default history provider line is active or commented out.
 */
namespace WpfSetup.Controller
{

    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Produces the client-side configuration script for the SCADA web client, written as an
    /// AngularJS run block that sets options on RALROVOVisionConfig.
    /// </summary>
    public class ScadaWebClientConfigurationService : IProductConfigurationService
    {

        /// <summary>
        /// Holds the script text; GetConfiguration appends to it and returns its full content.
        /// </summary>
        private readonly StringBuilder _builder;

        /// <summary>
        /// A file name only; CopyConfigurationToDirectory joins it to the target directory.
        /// </summary>
        public string ConfigurationFileName { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Set from the installer version at construction and emitted as the AppVersion value.
        /// </summary>
        public string Version { get; set; }
        public DatabaseType DatabaseType { get; set; }

        /// <summary>
        /// Emitted verbatim between double quotes as the login confirmation text.
        /// </summary>
        private readonly string _loginConfirmationText = "Přihlašujete se k řídicímu systému technologií. Přístup do systému může být monitorován a zaznamenáván. Přihlášením a užíváním systému souhlasíte s monitorováním a záznamem Vašich aktivit. Zneužití přihlašovacího jména a hesla či neoprávněné zásahy do systému mohou mít trestněprávní následky.";

        public ScadaWebClientConfigurationService(string configName, DatabaseType databaseType)
        {
            _builder = new StringBuilder();
            ConfigurationFileName = configName;
            Title = "Zalnofen SCADA";
            DatabaseType = databaseType;
            // VersionController is asked once, here. The properties stay settable, so a caller can
            // change Title or Version before writing.
            Version = new VersionController().GetInstallerVersion().ToString();
        }

        public bool CopyConfigurationToDirectory(string directoryPath)
        {
            try
            {
                // FileMode.Create replaces any existing file of that name, and the using block
                // closes the stream before true is returned.
                using (FileStream fs = new FileStream(Path.Combine(directoryPath, ConfigurationFileName), FileMode.Create, FileAccess.Write))
                {
                    byte[] info = new UTF8Encoding(true).GetBytes(GetConfiguration());
                    fs.Write(info, 0, info.Length);
                }
                return true;
            }
            catch
            {
                // Any exception, such as a missing directory or denied access, becomes false and
                // no detail is kept.
                return false;
            }
        }

        private string GetConfiguration()
        {
            // Emits a strict-mode AngularJS run block on the configuration module that injects the
            // config object and $log; the lines below assign its options.
            _builder.AppendLine("\"use strict\";");
            _builder.AppendLine("angular.module('JalmeDorVisionAppConfig').");
            _builder.AppendLine("run(['RALROVOVisionConfig', '$log', function (RALROVOVisionConfig, $log) {");

            _builder.AppendLine("RALROVOVisionConfig.ApiPrefix = \"../api\";");
            _builder.AppendLine("RALROVOVisionConfig.SetAppButtonLineWidth = false;");
            _builder.AppendLine("RALROVOVisionConfig.schemaTopLineHeight = 114;");
            _builder.AppendLine("RALROVOVisionConfig.schemaBorderHeight = 0;");
            _builder.AppendLine("RALROVOVisionConfig.graphTopLineHeight = 114;");
            _builder.AppendLine("RALROVOVisionConfig.mapTopLineHeight = 114;");
            _builder.AppendLine("RALROVOVisionConfig.AppMainIconsVisibility.ReportBug = false;");
            _builder.AppendLine("RALROVOVisionConfig.AppReportBugUrl = \"http://www.vendor.example\";");
            _builder.AppendLine("RALROVOVisionConfig.ShowAcknowledgedAlarmsCount = true;");
            _builder.AppendLine("RALROVOVisionConfig.AppMainIconsVisibility.MapProjectsView = false;");
            _builder.AppendLine("RALROVOVisionConfig.ProjectNameSliceEnable = true;");
            _builder.AppendLine("RALROVOVisionConfig.MapHideProjectsWithoutGPS = true;");
            _builder.AppendLine("RALROVOVisionConfig.DataPointsBulkActions = true;");
            _builder.AppendLine("RALROVOVisionConfig.LicenseInfo = true;");
            _builder.AppendLine("RALROVOVisionConfig.DefaultAlarmHistoryProviderId = \"1AAC615B-E517-4920-8CDD-0956BF9CF11C\";");
            // Version, Title and the login text are placed between double quotes without escaping,
            // so they must contain no double quotes or backslashes for the script to parse.
            _builder.AppendLine("RALROVOVisionConfig.AppVersion = \"" + this.Version + "\";");
            _builder.AppendLine("RALROVOVisionConfig.AppTitle = \"" + this.Title + "\";");
            _builder.AppendLine("RALROVOVisionConfig.LoginConfirmationText = \"" + _loginConfirmationText + "\";");

            // The provider line, active or commented out, comes after the fixed options and before
            // the graph function.
            if (GetDataProviderId() != null)
                _builder.AppendLine(GetDataProviderId());

            // The emitted function takes a graph options object and rewrites it in place: series
            // colors, axis fonts and colors, crosshair, grid background and border.
            _builder.AppendLine("RALROVOVisionConfig.graphOverrideOptionsFce = function (options) {");
            _builder.AppendLine("options.colors = [\"#F7931E\",\"#3BFF0F\",\"#85F3FF\",\"#D71920\", \"#FCEE21\", \"#FF7357\", \"#0071BC\", \"#D4145A\", \"#00A99D\"]; ");
            _builder.AppendLine("if (options.selection != null) { options.selection.color = \"#939c9f\"; }");
            _builder.AppendLine("if(options.xaxis.font != null){ options.xaxis.font.color = \"#FFFFFF\"; options.xaxis.font.family = \"'Open Sans'\"; options.xaxis.font.size = 12; options.xaxis.color = \"#939c9f\"; }");
            _builder.AppendLine("if(options.yaxis.font != null){ options.yaxis.font.color = \"#FFFFFF\"; options.yaxis.font.family = \"'Open Sans'\"; options.yaxis.font.size = 12; options.yaxis.color = \"#939c9f\"; }");
            _builder.AppendLine("if(options.xaxis.color != null){ options.xaxis.color = \"#60696c\"; }");
            _builder.AppendLine("if(options.yaxis.color != null){ options.yaxis.color = \"#60696c\"; }");
            _builder.AppendLine("if(options.crosshair != null){ options.crosshair.color = \"#939c9f\"; options.crosshair.lineWidth = \"1\"; }");
            _builder.AppendLine("if(options.grid != null && options.grid.fromTemplate != true){ options.grid.backgroundColor = \"#4a4f53\"; options.grid.borderColor = \"#e6e6e6\" }");
            _builder.AppendLine("if(options.grid.markingsMidnightColor != null){ options.grid.markingsMidnightColor = \"#FFFFFF\"; }");
            _builder.AppendLine("if(options.grid.markingsWeekendColor != null){ options.grid.markingsWeekendColor = \"#424649\"; }");
            _builder.AppendLine("if(options.series.lines.lineWidth != null){ options.series.lines.lineWidth = 1; }");
            // The grid border width is set on every call: 2 on bottom and left, 0 on top and
            // right.
            _builder.AppendLine("options.grid.borderWidth = { top: 0, right: 0, bottom: 2, left: 2 };");
            _builder.AppendLine("};");
            // Closes the run function and the array passed to run().
            _builder.AppendLine("}]);");
            return _builder.ToString();
        }

        /// <summary>
        /// Only FileStorage sets a default history provider. ZalnofenDB and any other value emit the
        /// same assignment commented out, so the client keeps its own default.
        /// </summary>
        private string GetDataProviderId()
        {
            switch (DatabaseType)
            {
                case DatabaseType.FileStorage:
                    return "RALROVOVisionConfig.DefaultHistoryProviderId = \"7fa3f8d7-d73d-4d6f-9e30-e424690a22b4\";";
                case DatabaseType.ZalnofenDB:
                default:
                    return "// RALROVOVisionConfig.DefaultHistoryProviderId = \"7fa3f8d7-d73d-4d6f-9e30-e424690a22b4\";";

            }
        }
    }
}
