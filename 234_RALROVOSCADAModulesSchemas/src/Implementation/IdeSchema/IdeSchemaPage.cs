/*
 * Wraps an HMI Page read with RalrovoXmlSerializer and answers schema queries from caches built at
 * load time. LoadFrom deserializes the page and walks its element tree, turning every scada:
 * variable reference on actions and evaluators into per-project, per-data-point entries. It also
 * collects image sources along the way. The query methods read those caches and copy their
 * contents into caller-supplied collectors. Everything except DataVersion is accessed under
 * m_PageLock, and the private walk methods rely on their caller already holding it.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Modules.Schemas.Base;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.SCADA.Shared;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Panel = RALROVO.SharkPLC.IDE.HmiData.Panel;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;
using IEvaluator = RALROVO.SharkPLC.IDE.HmiData.IEvaluator;
using IEvaluateOnEvent = RALROVO.SharkPLC.IDE.HmiData.IEvaluateOnEvent;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.IdeSchema
{
    public class IdeSchemaPage : PageBase
    {
        /// <summary>
        /// Starts as an empty Page, whose DefaultName is what IsItYourRoot compares against;
        /// LoadFrom replaces it with the deserialized page.
        /// </summary>
        Page m_Page;
        object m_PageLock;
        string m_DataVersion;
        /// <summary>
        /// Project id to data point id to referenced property names; a data point reached only
        /// through a "dp" URI is present with an empty set.
        /// </summary>
        Dictionary<Guid, Dictionary<Guid, HashSet<string>>> m_DpPropertyReferences;
        /// <summary>
        /// Project id to data point id to one (type, element type name, id) tuple per reference;
        /// duplicates are kept, unlike the property sets.
        /// </summary>
        Dictionary<Guid, Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>> m_DataOccurences;
        /// <summary>
        /// Image source strings in tree-walk order; the same source can appear more than once.
        /// </summary>
        List<string> m_Images;
        public IdeSchemaPage()
        {
            m_PageLock = new object();
            m_Page = new Page();
            m_DpPropertyReferences = new Dictionary<Guid, Dictionary<Guid, HashSet<string>>>();
            m_DataOccurences = new Dictionary<Guid, Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>>();
            m_Images = new List<string>();
        }
        public override Guid Id
        {
            get
            {
                lock (m_PageLock)
                {
                    return this.m_Page.Id;
                }
            }
        }

        public override string DefaultName
        {
            get
            {
                lock(m_PageLock)
                {
                    return this.m_Page.DefaultName;
                }
            }
        }

        public override string DataVersion
        {
            get { return m_DataVersion; }
            set { m_DataVersion = value; }
        }

        public override Guid TypeId
        {
            get 
            {
                lock (m_PageLock)
                {
                    return this.m_Page.TypeId;
                }
            }
        }

        /// <summary>
        /// Compares only the local name, so the root's namespace plays no part in recognition.
        /// </summary>
        public override bool IsItYourRoot(XElement root)
        {
            if (root.Name.LocalName == this.DefaultName)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when the project has no references; the property
        /// arrays are copies, so callers may hold them outside the lock.
        /// </summary>
        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            lock (m_PageLock)
            {
                List<Tuple<Guid, string[]>> result = null;
                if (m_DpPropertyReferences.ContainsKey(projectId))
                {
                    result = (from dpr in m_DpPropertyReferences[projectId]
                              select new Tuple<Guid, string[]>(dpr.Key, dpr.Value.ToArray())).ToList();
                }
                return result;
            }
        }

        /// <summary>
        /// Reports every known data point, including ones with no referenced property.
        /// </summary>
        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            lock (m_PageLock)
            {
                foreach (KeyValuePair<Guid, Dictionary<Guid, HashSet<string>>> pd in this.m_DpPropertyReferences)
                {
                    foreach (KeyValuePair<Guid, HashSet<string>> dp in pd.Value)
                        result.AddUsedDp(pd.Key, dp.Key);
                }
            }
        }
        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            lock (m_PageLock)
            {
                foreach (KeyValuePair<Guid, Dictionary<Guid, HashSet<string>>> pd in this.m_DpPropertyReferences)
                {
                    foreach (KeyValuePair<Guid, HashSet<string>> dp in pd.Value)
                    {
                        foreach (string prop in dp.Value)
                            result.AddUsedDpProperty(pd.Key, dp.Key, prop);
                    }
                }
            }
        }
        /// <summary>
        /// The schema id is set as context before any occurrence is added, because
        /// AddDataOccurrence receives only the data point id and not the project id.
        /// </summary>
        internal override void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName)
        {
            lock (m_PageLock)
            {
                dor.SetActualSchemaGuid(this.Id, schemaName);
                foreach (var pd in this.m_DataOccurences)
                {
                    foreach (var dp in pd.Value)
                    {
                        foreach (var occurrence in dp.Value)
                        {
                            dor.AddDataOccurrence(dp.Key, occurrence.Item1, occurrence.Item2, occurrence.Item3);
                        }
                    }
                }
                dor.ClearActualSchemaGuid();
            }
        }
        /// <summary>
        /// Copies into an array so callers can enumerate after the lock is released.
        /// </summary>
        public override IEnumerable<string> GetImages()
        {
            lock (m_PageLock)
            {
                return m_Images.ToArray();
            }
        }
        public override void LoadFrom(XDocument xmlDocument)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer xser = new RalrovoXmlSerializer(xmlDocument, null);
                this.m_Page = xser.ReadRoot<Page>("http://dev.vendor.example/shark-hmi", this.DefaultName);
                // The caches are filled only here, so the query methods return nothing until a
                // page has been loaded.
                FillInternalDirectories_NeedToLock(this.m_Page.Content);
            }
        }

        public override void WriteTo(System.IO.Stream stream)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer xser = new RalrovoXmlSerializer(stream, null);
                xser.SerializationParameters = new SerializationParameters();
                xser.WriteRoot("http://dev.vendor.example/shark-hmi", this.DefaultName, this.m_Page);
            }
        }

        /// <summary>
        /// Depth-first walk: an element's actions and evaluators are handled first, then the
        /// children of a Panel recursively, then the source of an Image; IsAssignableFrom also
        /// matches subclasses of both types.
        /// </summary>
        private void FillInternalDirectories_NeedToLock(HmiElement parent)
        {
            if (parent.Actions != null)
            {
                foreach (var action in parent.Actions)
                {
                    FillInternalDirectories_ConcreteHmiObject_NeedToLock(action, parent);
                }
            }
            if (parent.Evaluators != null)
            {
                foreach (IEvaluator evaluator in parent.Evaluators)
                {
                    FillInternalDirectories_ConcreteHmiObject_NeedToLock(evaluator, parent);
                }
            }
            if (typeof(Panel).IsAssignableFrom(parent.GetType()))
            {
                Panel panel = (Panel)parent;
                if (panel.Children != null)
                {
                    foreach (HmiElement element in panel.Children)
                        FillInternalDirectories_NeedToLock(element);
                }
            }
            if (typeof(Image).IsAssignableFrom(parent.GetType()))
            {
                Uri imageSrc = ((Image) parent).Source;
                if (imageSrc != null)
                {
                    string imageSrcAsString = imageSrc.ToString();
                    if (!String.IsNullOrEmpty(imageSrcAsString))
                        this.m_Images.Add(imageSrcAsString);
                }
            }
        }
        /// <summary>
        /// Only ValueEvaluatorBase and IOnEventVariableAction objects carry a VariableReference;
        /// any other action or evaluator is skipped, and ValueEvaluatorBase is checked first.
        /// </summary>
        private void FillInternalDirectories_ConcreteHmiObject_NeedToLock(Object hmiObject, HmiElement parent)
        {
            Uri uri = null;
            if (typeof(ValueEvaluatorBase).IsAssignableFrom(hmiObject.GetType()))
                uri = ((ValueEvaluatorBase)hmiObject).VariableReference;
            else if (typeof(IOnEventVariableAction).IsAssignableFrom(hmiObject.GetType()))
                uri = ((IOnEventVariableAction)hmiObject).VariableReference;
            if (uri != null)
                FillInternalDirectories_ConcreteHmiObject_ResolveUri_NeedToLock(uri, parent);
        }
        private void FillInternalDirectories_ConcreteHmiObject_ResolveUri_NeedToLock(Uri uri, HmiElement parent)
        {
            if (uri != null && uri.Scheme == "scada")
            {
                bool addToReferences = false;
                string projectIdString = null;
                string dataPointIdString = null;
                string propertyNameString = null;
                switch (uri.Host)
                {
                    case "dp":
                        if (uri.Segments.Length > 2)
                        {
                            projectIdString = uri.Segments[1].TrimEnd('/');
                            dataPointIdString = uri.Segments[2].TrimEnd('/');
                            addToReferences = true;
                        }
                        break;
                    case "prop":
                        if (uri.Segments.Length > 3)
                        {
                            projectIdString = uri.Segments[1].TrimEnd('/');
                            dataPointIdString = uri.Segments[2].TrimEnd('/');
                            propertyNameString = uri.Segments[3].TrimEnd('/');
                            addToReferences = true;
                        }
                        break;
                }
                if (addToReferences)
                {
                    // new Guid throws FormatException when a segment is not a GUID, and the
                    // exception leaves LoadFrom and LoadPage.
                    Guid projectId = new Guid(projectIdString);
                    Guid dataPointId = new Guid(dataPointIdString);
                    if (!m_DpPropertyReferences.ContainsKey(projectId))
                        m_DpPropertyReferences.Add(projectId, new Dictionary<Guid, HashSet<string>>());
                    if (!m_DpPropertyReferences[projectId].ContainsKey(dataPointId))
                        m_DpPropertyReferences[projectId].Add(dataPointId, new HashSet<string>());
                    // For a "dp" URI the property name stays null, so only the data point key is
                    // registered.
                    if (!string.IsNullOrEmpty(propertyNameString))
                        m_DpPropertyReferences[projectId][dataPointId].Add(propertyNameString);
                    if (parent != null)
                    {
                        if (!this.m_DataOccurences.ContainsKey(projectId))
                            m_DataOccurences.Add(projectId, new Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>());
                        if (!m_DataOccurences[projectId].ContainsKey(dataPointId))
                            m_DataOccurences[projectId].Add(dataPointId, new List<Tuple<OccurrenceDataType, string, string>>());
                        // Records the element's runtime type name and the fixed id "-1" as the
                        // place where the data point occurs.
                        m_DataOccurences[projectId][dataPointId].Add(new Tuple<OccurrenceDataType, string, string>(OccurrenceDataType.DataPoint, parent.GetType().Name, "-1"));
                    }
                }
            }
        }
    }
}
