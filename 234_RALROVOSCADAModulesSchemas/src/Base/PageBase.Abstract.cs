/*
 * Defines the abstract model of a schema page and a factory that turns an XML stream into a
 * concrete page. LoadPage parses the stream once and then offers the document root to a
 * ScadaSchemaPage and, if that one declines, to an IdeSchemaPage. Each candidate first decides
 * through IsItYourRoot and only then loads through LoadFrom. Subclasses answer data-point,
 * occurrence and image queries from what they loaded. Any load error is traced and rethrown to the
 * caller.
 */
using RALROVO.SCADA.Modules.Schemas.Implementation.IdeSchema;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema;
using RALROVO.SCADA.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Base
{
    public abstract class PageBase
    {
        public PageBase()
        {
        }
        public abstract Guid Id { get; }
        public abstract string DefaultName { get; }
        public abstract string DataVersion { get; set; }
        public abstract Guid TypeId { get; }
        
        public abstract bool IsItYourRoot(XElement root);
        public abstract List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId);
        public abstract void GetUsedDataPoints(GetUsedProjectsDataPointsResult result);
        internal abstract void GetDpPropertyReferences(AllPropertiesInSchema result);
        internal abstract void FillDataOccurrences(Occurrences.DataOccurrencesRoot dor, string schemaName);
        public abstract IEnumerable<string> GetImages();
        public abstract void LoadFrom(XDocument xmlDocument);
        public abstract void WriteTo(Stream stream);

        /// <summary>
        /// Returns the first implementation whose IsItYourRoot accepts the root, trying
        /// ScadaSchemaPage before IdeSchemaPage, so a root accepted by both always loads as a scada
        /// page.
        /// </summary>
        public static PageBase LoadPage(Stream stream)
        {
            try
            {
                XDocument xmlDoc = XDocument.Load(stream);
                if (xmlDoc.Root == null) throw new Exception("XmlDocument was not loaded, Root is null");
                PageBase resultPage = null;
                // The closure captures the variable resultPage rather than its value, so the same
                // delegate tests and loads whichever candidate was assigned just before each call.
                var loadPageXml = new Func<bool>(() =>
                {
                    if (resultPage.IsItYourRoot(xmlDoc.Root))
                    {
                        resultPage.LoadFrom(xmlDoc);
                        return true;
                    }
                    return false;
                });
                resultPage = new ScadaSchemaPage();
                bool isLoaded = loadPageXml();
                if (!isLoaded)
                {
                    resultPage = new IdeSchemaPage();
                    isLoaded = loadPageXml();
                }
                if (isLoaded) return resultPage;
                throw new Exception("XmlDocument was not loaded, DocumentElement was not recognized.");
            }
            catch (Exception ex)
            {
                // The exception text is traced, and the bare throw then rethrows the same
                // exception with its original stack trace.
                ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Schema could not be loead. Error: {0}", ex);
                throw;
            }
        }
    }
}
