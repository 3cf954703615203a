/*
 * Defines the common surface of a schema page, whatever its XML format: identity, data-point and
 * property references, data occurrences, image names, and loading from and writing to XML.
 * LoadPage reads a stream into an XDocument and lets each concrete page type check the root
 * element. It then loads the document into the first type that accepts it. Callers work with the
 * returned page through these abstract members only.
 */
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.IdeSchema;

using System;
using System.Xml.Linq;
using System.IO;

using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SCADA.Modules.Schemas.Shared.Base;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Base
{
    public abstract class PageBase
    {
        #region abstract members

        public abstract Guid Id { get; set; }

        public abstract string DefaultName { get; }

        public abstract string DataVersion { get; set; }

        public abstract Guid TypeId { get; }

        public abstract Implementation.ScadaSchema.ViewBox ViewBox { get; }

        /// <summary>
        /// Should inspect only the root element, because LoadPage calls it on a freshly
        /// constructed, empty page before calling LoadFrom.
        /// </summary>
        public abstract bool IsItYourRoot(XElement root);

        public abstract List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId);
        public abstract void GetUsedDataPoints(GetUsedProjectsDataPointsResult result);
        public abstract void GetDpPropertyReferences(AllPropertiesInSchema result);
        public abstract void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName);
        public abstract IEnumerable<string> GetImages();

        /// <summary>The names of the images the page shows (the module's image clean-up keeps them).</summary>
        public Task<IEnumerable<string>> RetrieveSchemaImageNamesAsync(IServerEnvironment serverEnvironment, ServerCredentials credentials)
        {
            // Ignores both arguments and completes at once with whatever GetImages returns.
            return Task.FromResult(GetImages());
        }
        public abstract void LoadFrom(XDocument xmlDocument);
        public abstract void WriteTo(Stream stream);
        #endregion
        public static PageBase LoadPage(Stream stream, ILogger logger)
        {
            try
            {
                XDocument xmlDoc = XDocument.Load(stream);

                if (xmlDoc.Root == null)
                {
                    throw new Exception("XmlDocument was not loaded, Root is null");
                }

                PageBase resultPage = null;
                bool isLoaded = false;
                // The lambda reads the captured resultPage variable, so each reassignment below
                // changes which page type is tested.
                Func<bool> AttemptToLoad = () =>
                {
                    if (resultPage.IsItYourRoot(xmlDoc.Root))
                    {
                        resultPage.LoadFrom(xmlDoc);
                        return true;
                    }
                    return false;
                };

                // The SCADA format is tried first, so if both types accept a root, the document
                // loads as a ScadaSchemaPage.
                resultPage = new ScadaSchemaPage();
                isLoaded = AttemptToLoad();

                if (!isLoaded)
                {
                    resultPage = new IdeSchemaPage();
                    isLoaded = AttemptToLoad();
                }

                if (isLoaded)
                {
                    return resultPage;
                }

                throw new Exception("XmlDocument was not loaded, DocumentElement was not recognized.");


            }
            catch (Exception e)
            {
                // Any failure, including XML parse errors and an unrecognized root, is logged when
                // a logger is given. It is then rethrown with its original stack trace.
                if (logger != null)
                    logger.LogError("Schema could not be loead. Error: {0}", e.ToString());

                throw;
            }



        }
    }
}
