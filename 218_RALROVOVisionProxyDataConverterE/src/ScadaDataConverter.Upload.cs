/*
 * Uploads converted projects to a SCADA server and waits until the server settles. It drops
 * project ids listed in an exclusion file and authenticates. It records each project's current
 * status on the server. Unless noSchemas is set, it deletes server charts and schemas that are
 * absent locally, then uploads each existing project's data, charts and schemas as multipart
 * forms, polling after each project until it leaves the Starting state. A final poll waits until
 * every project is running (forced start) or back in its recorded running/stopped state. Chart,
 * schema and image files are read from folders under projectsBasePath keyed by project id and item
 * id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History.Chart;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;

using RALROVO.Core.Access.Client;
using RALROVO.Core.Access.Server;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Modules.Schemas.Client.ServerAccessExtensions;
using RALROVO.SCADA.Modules.Schemas;
using System.Diagnostics;

namespace RALROVO.Vision.Proxy.DataConverter.Engine
{
    public partial class ScadaDataConverter
    {
        /// <summary>
        /// Returns true when all waits finish within timeout seconds, or when nothing is left to
        /// upload. Returns false on a wait timeout or on any exception not caught locally, which
        /// the outer catch logs. projectsToUpload is changed in place, because excluded projects
        /// are removed from it. Every project that exists on the server must have entries in
        /// projectsChartsToUpload and projectsSchemasToUpload unless noSchemas is true. Otherwise a
        /// missing key throws while sending charts and aborts the run.
        /// </summary>
        private static bool UploadProjects(string projectsBasePath, List<Project> projectsToUpload, string scadaServerUrl, string userName, string password,
                                           int timeout, Dictionary<Guid, ProjectCharts> projectsChartsToUpload, Dictionary<Guid, ProjectSchemas> projectsSchemasToUpload,
                                           bool forceProjectStart, bool deleteDatax, string excludeFromUploadListFile, bool noSchemas)
        {
            try
            {
                WriteToLog(string.Format("Uploading projects to SCADA server \"{0}\"", scadaServerUrl));
                // File.Exists returns false for a null or absent path, so without a list file no
                // project is excluded.
                if (File.Exists(excludeFromUploadListFile))
                {
                    using (StreamReader sr = File.OpenText(excludeFromUploadListFile))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Each line must parse as a Guid. A malformed line throws outside the
                            // inner try, so the outer catch ends the whole upload with false.
                            Guid exceptId = Guid.Parse(sr.ReadLine());
                            try
                            {
                                // Find returns null for an id that is not in the list.
                                // Remove(null) then removes nothing and remove.Name throws, and
                                // the empty catch swallows it, so unknown ids are silently
                                // ignored.
                                var remove = projectsToUpload.Find(n => n.Id == exceptId);
                                projectsToUpload.Remove(remove);
                                WriteToLog(String.Format("  - \"{0}\" excluded from upload", remove.Name));
                            }
                            catch { }
                        }
                    }
                }
                // When every project was excluded or none were given, no connection is made and
                // the method still returns true.
                if (projectsToUpload.Count > 0)
                {
                    using (var scadaClient = new ScadaClient(new Uri(scadaServerUrl), new InitPluginParams[] { new InitPluginParams() { RelativePath = @".\" } }))
                    {
                        var credentials = new ServerCredentials(userName, new PasswordEntry(PasswordEncoding.Plain, password));
                        scadaClient.Credentials = credentials;
                        // .Result blocks on the async call, and a failure surfaces as an
                        // AggregateException. That is why the outer catch also logs the inner
                        // exception's message.
                        var response = scadaClient.CheckCredentialsAndUpdateTokenAsync(credentials).Result;
                        // A missing or empty token is turned into an exception so the outer catch
                        // reports it and returns false before any server change is made.
                        if (response.Token == null || response.Token.Length == 0)
                            throw new ArgumentException("Invalid credentials.");

                        ProjectStats projects;
                        // Holds the status of each project before anything is uploaded. A project
                        // with no entry here is treated as absent from the server and is skipped.
                        // The final wait compares against these statuses to decide that states
                        // were restored.
                        var projectStates = new Dictionary<Guid, ProjectStatRecord>();

                        List<Guid> projectIds = new List<Guid>();
                        foreach (var project in projectsToUpload) { projectIds.Add(project.Id); }

                        // Asks for all ids in one page (offset 0, count equal to the number of
                        // ids), so one request covers every remaining project.
                        projects = scadaClient.DownloadProjectStatsAsync(
                            new GetProjectStatsRequest()
                            {
                                ProjectIds = projectIds.ToArray(),
                                Credentials = credentials,
                                Offset = 0,
                                Count = projectIds.Count
                            }
                        ).Result;

                        foreach (var project in projects.Stats)
                        {
                            // Indexer assignment, so a repeated project id overwrites the earlier
                            // record instead of throwing as Add would.
                            projectStates[project.ProjectId] = project.StatsRecord;
                        }

                        WriteToLog("Stopping projects:");

                        var start = DateTime.UtcNow;

                        // Reused by both wait loops below: it is set to false only when a loop
                        // runs past the timeout, and that result makes the method return false.
                        bool stopped = true;

                        // Ids of charts and schemas already on the server, per project. They are
                        // filled only when noSchemas is false and the project exists. The upload
                        // step reads them to decide whether to send an item's own id or
                        // Guid.Empty.
                        Dictionary<Guid, List<Guid>> projectsCharts = new Dictionary<Guid, List<Guid>>();
                        Dictionary<Guid, List<Guid>> projectsSchemas = new Dictionary<Guid, List<Guid>>();
                        // A single stopwatch, restarted before each request so every log line
                        // shows the time of that request alone.
                        Stopwatch sw = new Stopwatch();
                        if (!noSchemas)
                        {
                            // Get list of charts and schemas present on target server
                            WriteToLog("Getting list of projects charts and schemas:");
                            foreach (var project in projectsToUpload)
                            {
                                if (!projectStates.ContainsKey(project.Id)) // Skip if project doesn't exist
                                    continue;

                                projectsSchemas[project.Id] = new List<Guid>();
                                projectsCharts[project.Id] = new List<Guid>();
                                WriteToLog(string.Format("- \"{0}\"", project.Name));
                                // Downloads the Schema part with up to 5000 items. Each returned
                                // module intro is type-tested, so chart modules and schema modules
                                // are both collected from the same response.
                                var projectDownloadResult = scadaClient.DownloadProjectByPartsAsync(new GetProjectByPartsRequest()
                                {
                                    Credentials = credentials,
                                    Part = GetProjectByPartsRequest.PartType.Schema,
                                    ProjectId = project.Id,
                                    Count = 5000,
                                    Offset = 0,
                                }).Result;
                                if (projectDownloadResult != null && projectDownloadResult.ModuleIntros != null)
                                {
                                    for (int i = 0; i < projectDownloadResult.ModuleIntros.Length; i++)
                                    {
                                        if (projectDownloadResult.ModuleIntros[i] is ProjectCharts) // Charts module
                                        {
                                            foreach (Chart chart in ((ProjectCharts)projectDownloadResult.ModuleIntros[i]).Charts)
                                                projectsCharts[project.Id].Add(chart.Id);
                                        }
                                        if (projectDownloadResult.ModuleIntros[i] is ProjectSchemas) // Schemas module
                                        {
                                            foreach (Schema schema in ((ProjectSchemas)projectDownloadResult.ModuleIntros[i]).Schemas)
                                                projectsSchemas[project.Id].Add(schema.Id);
                                        }
                                    }
                                }

                                WriteToLog(String.Format("Removing charts from \"{0}\"", project.Name));
                                // Remove charts missing in source
                                foreach (var chartId in projectsCharts[project.Id])
                                {
                                    try
                                    {
                                        // Indexing projectsChartsToUpload throws
                                        // KeyNotFoundException when the project has no local chart
                                        // entry. The catch below logs it per chart and the chart
                                        // stays on the server.
                                        if (projectsChartsToUpload[project.Id].Charts.Any(v => v.Id == chartId)) // Present chart, skip
                                        {
                                            WriteToLog(String.Format(" - keeping chart \"{0}\"", chartId));
                                            continue;
                                        }
                                        WriteToLog(String.Format(" - removing chart \"{0}\"", chartId));
                                        // .Wait() makes removals run one at a time, and a failure
                                        // for one chart is logged without stopping the others.
                                        scadaClient.RemoveChartAsync(new RemoveChartRequest()
                                        {
                                            Credentials = scadaClient.Credentials,
                                            ChartId = chartId,
                                            ProjectId = project.Id
                                        }).Wait();
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteToLog(String.Format("Exception when removing chart \"{0}\" from \"{1}\": {2}", chartId, project.Id, ex.ToString()));
                                    }
                                }
                                WriteToLog(String.Format("Removing schemas from \"{0}\"", project.Name));
                                // Remove schemas missing in source
                                foreach (var schemaId in projectsSchemas[project.Id])
                                {
                                    try
                                    {
                                        // Same rule as for charts: a project missing from
                                        // projectsSchemasToUpload makes each schema removal fail,
                                        // and the failure is logged while the schema is kept.
                                        if (projectsSchemasToUpload[project.Id].Schemas.Any(v => v.Id == schemaId)) // Present scheme, skip
                                        {
                                            WriteToLog(String.Format(" - keeping schema \"{0}\"", schemaId));
                                            continue;
                                        }
                                        WriteToLog(String.Format(" - removing schema \"{0}\"", schemaId));
                                        scadaClient.RemoveSchemaAsync(new RemoveSchemaRequest()
                                        {
                                            Credentials = scadaClient.Credentials,
                                            SchemaId = schemaId,
                                            ProjectId = project.Id
                                        }).Wait();
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteToLog(String.Format("Exception when removing schema \"{0}\" from \"{1}\": {2}", schemaId, project.Id, ex.ToString()));
                                    }
                                }
                                // Runs after the removals of this project. It has no local try, so
                                // a failure here goes to the outer catch and the whole upload
                                // returns false.
                                scadaClient.CleanImagesAsync(new CleanImagesRequest()
                                {
                                    Credentials = scadaClient.Credentials,
                                    ProjectId = project.Id
                                }).Wait();
                            }
                        }

                        WriteToLog("Uploading projects...");

                        for (int i = 0; i < projectsToUpload.Count; i++)
                        {
                            // Only projects found in the earlier status snapshot are uploaded.
                            // Others are logged and skipped, and charts, schemas and state checks
                            // are not attempted for them.
                            if (projectStates.ContainsKey(projectsToUpload[i].Id))
                            {
                                WriteToLog(string.Format("Sending project data for \"{0}\"...", projectsToUpload[i].Name));
                                sw.Restart();
                                // DeleteDataP is always false, while DeleteDataX and ForceStart
                                // come from the caller. .Wait() holds the loop until the server
                                // accepts the data.
                                scadaClient.SetProjectDataAsync(new SetProjectDataRequest()
                                {
                                    Credentials = credentials,
                                    ProjectId = projectsToUpload[i].Id,
                                    ProjectData = projectsToUpload[i].DataPointsCollection,
                                    DeleteDataX = deleteDatax,
                                    DeleteDataP = false,
                                    ForceStart = forceProjectStart
                                }
                                ).Wait();
                                sw.Stop();
                                WriteToLog(String.Format("  - took {0}", sw.Elapsed));
                                if (!noSchemas)
                                {
                                    WriteToLog(string.Format("Sending project charts for \"{0}\"...", projectsToUpload[i].Name));

                                    // This key always exists in projectsCharts for an uploaded
                                    // project, because the cleanup pass above created it for every
                                    // project in projectStates when noSchemas is false.
                                    foreach (var chart in
                                                    projectsChartsToUpload[projectsToUpload[i].Id].Charts)
                                    {
                                        // chartId carries the chart's own id only when the server
                                        // already listed that id, otherwise Guid.Empty, and
                                        // replaceIfExists is always TRUE. The file path is built
                                        // by plain concatenation, so projectsBasePath must end
                                        // with a separator. For example "C:\data\" gives
                                        // "C:\data\scada\projects\<projectId>\charts\<chartId>.chart".
                                        var formParts = new List<HttpMultipartFormData>()
                                        {
                                                new HttpMultipartFormData()
                                                {
                                                    Name = "projectId",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes(projectsToUpload[i].Id.ToString())
                                                },
                                                new HttpMultipartFormData()
                                                {
                                                    Name = "chartId",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes(projectsCharts[projectsToUpload[i].Id].Contains(chart.Id) ? chart.Id.ToString() : Guid.Empty.ToString())
                                                },
                                                new HttpMultipartFormData()
                                                {
                                                    Name = "chartName",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes(chart.Name)
                                                },
                                                new HttpMultipartFormData()
                                                {
                                                    Name = "replaceIfExists",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes("TRUE")
                                                },
                                                new HttpMultipartFormData()
                                                {
                                                    Name = "chartFile",
                                                    ContentType = "file",
                                                    Content = File.ReadAllBytes(string.Format(@"{0}scada\projects\{1}\charts\{2}.chart", projectsBasePath, projectsToUpload[i].Id, chart.Id))
                                                }
                                        };

                                        WriteToLog(String.Format(" - \"{0}\"", chart.Name));
                                        sw.Restart();
                                        // Chart uploads have no local try, unlike schemas. A
                                        // missing chart file (from ReadAllBytes above) or a failed
                                        // request aborts the whole upload through the outer catch.
                                        var result = scadaClient.SetChartAsync(formParts.ToArray(), Encoding.UTF8).Result;
                                        sw.Stop();
                                        WriteToLog(String.Format("  - took {0}", sw.Elapsed));
                                    }
                                    WriteToLog(string.Format("Sending project schemas for \"{0}\"...", projectsToUpload[i].Name));
                                    foreach (var schema in projectsSchemasToUpload[projectsToUpload[i].Id].Schemas)
                                    {
                                        // The stopwatch starts before the form is built, so the
                                        // "preparing" time includes reading the schema and image
                                        // files.
                                        sw.Restart();
                                        try
                                        {
                                            // Same form layout as charts: schemaId is the real id
                                            // when the server already had that schema and
                                            // Guid.Empty otherwise, and the .sch file comes from
                                            // the project's schemas folder.
                                            var formParts = new List<HttpMultipartFormData>()
                                            {
                                                    new HttpMultipartFormData()
                                                    {
                                                        Name = "projectId",
                                                        ContentType = "text",
                                                        Content = Encoding.UTF8.GetBytes(projectsToUpload[i].Id.ToString())
                                                    },
                                                    new HttpMultipartFormData()
                                                    {
                                                        Name = "schemaId",
                                                        ContentType = "text",
                                                        Content = Encoding.UTF8.GetBytes(projectsSchemas[projectsToUpload[i].Id].Contains(schema.Id) ? schema.Id.ToString() : Guid.Empty.ToString())
                                                    },
                                                    new HttpMultipartFormData()
                                                    {
                                                        Name = "schemaName",
                                                        ContentType = "text",
                                                        Content = Encoding.UTF8.GetBytes(schema.Name)
                                                    },
                                                    new HttpMultipartFormData()
                                                    {
                                                        Name = "replaceIfExists",
                                                        ContentType = "text",
                                                        Content = Encoding.UTF8.GetBytes("TRUE")
                                                    },
                                                    new HttpMultipartFormData()
                                                    {
                                                        Name = "schemaFile",
                                                        ContentType = "file",
                                                        Content = File.ReadAllBytes(string.Format(@"{0}scada\projects\{1}\schemas\{2}.sch", projectsBasePath, projectsToUpload[i].Id, schema.Id))
                                                    }
                                            };

                                            List<string> schemaImagesList = null;
                                            // A project or schema with no image list makes the
                                            // dictionary lookup throw. The catch leaves
                                            // schemaImagesList null, so the form declares zero
                                            // images.
                                            try { schemaImagesList = SchemaConverter.ProjectsSchemasImages[projectsToUpload[i].Id][schema.Id]; }
                                            catch { }
                                            if (schemaImagesList != null)
                                            {
                                                // The declared count uses the same File.Exists test
                                                // as the loop below, so it always equals the number
                                                // of image parts attached. For example, with 3
                                                // listed images and the second missing, the count is
                                                // 2.
                                                formParts.Add(new HttpMultipartFormData()
                                                {
                                                    Name = "schemaImageCount",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes(GetAvailableImagesCount(schemaImagesList, projectsBasePath, projectsToUpload[i].Id).ToString())
                                                });
                                                // Kept apart from j so part names stay contiguous
                                                // when files are missing. In that example the parts
                                                // are schemaImage0 and schemaImage1, not
                                                // schemaImage0 and schemaImage2.
                                                int imageIndex = 0;
                                                for (int j = 0; j < schemaImagesList.Count; j++)
                                                {
                                                    var imagePath = string.Format(@"{0}scada\projects\{1}\schemas\img\{2}", projectsBasePath, projectsToUpload[i].Id, schemaImagesList[j]);
                                                    if (File.Exists(imagePath))
                                                    {
                                                        formParts.Add(new HttpMultipartFormData()
                                                        {
                                                            Name = string.Format("schemaImage{0}", imageIndex),
                                                            Filename = schemaImagesList[j],
                                                            ContentType = "file",
                                                            Content = File.ReadAllBytes(imagePath)
                                                        });
                                                        imageIndex++;
                                                    }
                                                    else
                                                    {
                                                        // A missing image goes only to the Trace listeners,
                                                        // not to WriteToLog, and the schema is still sent
                                                        // without it.
                                                        System.Diagnostics.Trace.TraceError("Missing image file: {0} {1} {2}", projectsToUpload[i].Name, schema.Name, schemaImagesList[j]);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                formParts.Add(new HttpMultipartFormData()
                                                {
                                                    Name = "schemaImageCount",
                                                    ContentType = "text",
                                                    Content = Encoding.UTF8.GetBytes("0")
                                                });
                                            }
                                            WriteToLog(String.Format(" - \"{0}\"", schema.Name));
                                            sw.Stop();
                                            // Saved before the restart so the log can report form
                                            // building and sending as separate durations.
                                            var preparing = sw.Elapsed;
                                            sw.Restart();
                                            var result = scadaClient.SetSchemaAsync(formParts.ToArray(), Encoding.UTF8).Result;
                                            sw.Stop();
                                            WriteToLog(String.Format("  - took {0} [sending]/ {1} [preparing]", sw.Elapsed, preparing));
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure while building or sending one schema is
                                            // logged, and the loop goes on with the next schema of
                                            // the same project.
                                            WriteToLog(String.Format("Exception when uploading project schema: [\"{0}\"][\"{1}\"]\n{2}", projectsToUpload[i].Name, schema.Name, ex.ToString()));
                                        }
                                    }
                                }
                                // Polls only this project once per second while its status has the
                                // Starting flag. The clock is reset here, so each project gets its
                                // own full timeout. The sleep comes before the timeout test, so
                                // with a timeout of 60 the loop gives up after about 61 polls.
                                start = DateTime.UtcNow;
                                stopped = true;
                                do
                                {
                                    projects = scadaClient.DownloadProjectStatsAsync(
                                    new GetProjectStatsRequest()
                                    {
                                        ProjectIds = new Guid[] { projectsToUpload[i].Id },
                                        Credentials = credentials,
                                        Offset = 0,
                                        Count = 1
                                    }
                                    ).Result;
                                    WriteToLog(string.Format("- elapsed: {0:F0} sec", (DateTime.UtcNow - start).TotalSeconds));
                                    // Shows "unknown" when the server returns no stats record for
                                    // the project.
                                    WriteToLog(string.Format(" - \"{0}\": {1}", projectsToUpload[i].Name, projects.Stats != null && projects.Stats.Count > 0 ? projects.Stats[0].StatsRecord.Status.ToString() : "unknown"));
                                    System.Threading.Thread.Sleep(1000);
                                    if ((DateTime.UtcNow - start).TotalSeconds > timeout)
                                    {
                                        stopped = false;
                                        break;
                                    }
                                    // A null Stats would make the while condition throw, so the
                                    // loop exits instead. An empty Stats also ends the loop,
                                    // because Any returns false.
                                    if (projects.Stats == null)
                                    {
                                        break;
                                    }
                                } while (projects.Stats.Any(v => v.StatsRecord.Status.HasFlag(ProjectStatus.Starting)));

                                // A timeout on one project returns at once, so later projects are
                                // not uploaded and the final state check is skipped.
                                if (!stopped)
                                {
                                    WriteToLog(string.Format("Waiting for project \"{0}\" to upload timeout.", projectsToUpload[i].Name));
                                    return false;
                                }
                            }
                            else
                            {
                                WriteToLog(String.Format("Project \"{0}\" doesn't exist on server, skipping...", projectsToUpload[i].Name));
                            }

                        }
                        WriteToLog("Projects uploaded.");
                        WriteToLog("Checking projects state...");

                        // wait for expected project state after restarting
                        start = DateTime.UtcNow;
                        // The clock is reset just above, so the final wait has its own full
                        // timeout, covering all remaining project ids at once.
                        stopped = true;
                        bool restoringStatesCompleted = false;
                        do
                        {

                            projects = scadaClient.DownloadProjectStatsAsync(
                                new GetProjectStatsRequest()
                                {
                                    ProjectIds = projectIds.ToArray(),
                                    Credentials = credentials,
                                    Offset = 0,
                                    Count = projectIds.Count
                                }
                            ).Result;

                            WriteToLog(string.Format("- elapsed: {0:F0} sec", (DateTime.UtcNow - start).TotalSeconds));
                        
                            // When the server returns no stats, the completion flag keeps its
                            // previous false value, so the loop polls again until the timeout.
                            if (projects.Stats != null)
                            {
                                restoringStatesCompleted = true;
                                foreach (var project in projects.Stats)
                                {
                                    WriteToLog(string.Format(" - {0} : {1}", project.ProjectName, project.StatsRecord.Status));

                                    // With a forced start every project must report running.
                                    // Without it, each project's stopped and running flags must
                                    // both match the snapshot taken before the upload. For
                                    // example, a project that was stopped must be stopped again.
                                    if (forceProjectStart && !project.StatsRecord.Status.IsRunning())
                                        restoringStatesCompleted = false;
                                    if (!forceProjectStart && (project.StatsRecord.Status.IsStopped() != projectStates[project.ProjectId].Status.IsStopped() || project.StatsRecord.Status.IsRunning() != projectStates[project.ProjectId].Status.IsRunning()))
                                        restoringStatesCompleted = false;
                                }
                            }

                            System.Threading.Thread.Sleep(1000);
                            // Checked after the sleep, so with a timeout of 0 the loop still makes
                            // one poll before it gives up.
                            if ((DateTime.UtcNow - start).TotalSeconds > timeout)
                            {
                                stopped = false;
                                break;
                            }

                        } while (!restoringStatesCompleted);

                        if (!stopped)
                        {
                            WriteToLog("Waiting for projects state restored timeout.");
                            return false;
                        }

                    }
                }
                else
                {
                    WriteToLog("No projects to upload.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from .Result or .Wait arrive wrapped, so the inner message usually
                // carries the server or I/O error. "empty" is logged when there is none.
                WriteToLog(string.Format("Exception during projects upload: {0}\nDetail: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "empty"));
                WriteToLog("Projects NOT uploaded.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the listed image names whose files exist under the project's schemas\img folder.
        /// An empty list gives 0. Duplicate names that exist are each counted.
        /// </summary>
        static private int GetAvailableImagesCount(List<string> schemaImagesList, string projectsBasePath, Guid projectId)
        {
            int availableCount = 0;
            for (int j = 0; j < schemaImagesList.Count; j++)
            {
                // Must build the same path as the image loop in UploadProjects. Otherwise the
                // declared schemaImageCount and the number of attached parts would differ.
                var imagePath = string.Format(@"{0}scada\projects\{1}\schemas\img\{2}", projectsBasePath, projectId, schemaImagesList[j]);
                if (File.Exists(imagePath))
                {
                    availableCount++;
                }
            }
            return availableCount;
        }
    }
}
