/*
 * Wraps a Page object from the HMI data model as a schema page. LoadFrom deserializes the page,
 * then walks its element tree and collects data-point references from chart series, actions and
 * evaluators, plus image sources, into three internal collections. The query methods only read
 * those collections. Every public member that touches the page or the collections takes
 * m_PageLock; the private walk methods take no lock themselves and run here only inside LoadFrom's
 * lock.
 */
using RALROVO.Core.Persistence.Xml;
using RALROVO.SCADA.Modules.Schemas.Shared.Base;
using RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema;
using RALROVO.SCADA.Modules.Schemas.Shared.Occurrences;
using RALROVO.SharkPLC.IDE.HmiData;
using Page = RALROVO.SharkPLC.IDE.HmiData.Page;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;


namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.IdeSchema
{
    public class IdeSchemaPage : PageBase
    {
        /// <summary>
        /// Starts as an empty Page so that DefaultName and IsItYourRoot work before any load.
        /// LoadFrom replaces it.
        /// </summary>
        private Page m_Page;

        private object m_PageLock;

        /// <summary>
        /// Set only from outside; neither loading nor writing the page touches it, and its
        /// accessors take no lock.
        /// </summary>
        private string m_DataVersion;

        /// <summary>
        /// Maps project id to data-point id to the property names referenced. A data point
        /// referenced without a property still gets an empty set, so it counts as used.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, HashSet<string>>> m_DpPropertyReferences;
        /// <summary>
        /// Maps project id to data-point id to one tuple per reference found: the occurrence type,
        /// the owning element's type name, and the text -1.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>> m_DataOccurences;
        /// <summary>
        /// Image source strings in tree-walk order; a source used twice appears twice.
        /// </summary>
        private List<string> m_Images;

        public IdeSchemaPage()
        {
            m_PageLock = new object();
            m_Page = new Page();


            m_DpPropertyReferences = new Dictionary<Guid, Dictionary<Guid, HashSet<string>>>();
            m_DataOccurences = new Dictionary<Guid, Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>>();

            m_Images = new List<string>();
        }

        #region overrides

        public override Guid Id
        {
            get
            {
                lock (m_PageLock)
                {
                    return m_Page.Id;
                }
            }
            set
            {
                lock (m_PageLock)
                {
                    m_Page.Id = value;
                }
            }
        }

        public override string DefaultName
        {
            get
            {
                lock (m_PageLock)
                {
                    return m_Page.DefaultName;
                }
            }
        }

        public override string DataVersion { get => m_DataVersion; set => m_DataVersion = value; }

        public override Guid TypeId
        {
            get
            {
                lock (m_PageLock)
                {
                    return m_Page.TypeId;
                }
            }
        }

        public override ViewBox ViewBox
        {
            get
            {
                lock (m_PageLock)
                {
                    // Always null, because this page type provides no view box.
                    return null;
                }
            }
        }


        public override bool IsItYourRoot(XElement root)
        {

            // Compares only the local name with the page's DefaultName, so the namespace of the
            // root is not checked.
            if (root.Name.LocalName == DefaultName)
            {
                return true;
            }

            return false;
        }

        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            lock (m_PageLock)
            {
                // Stays null when the project has no references, so callers must check for null
                // rather than for an empty list.
                List<Tuple<Guid, string[]>> result = null;
                if (m_DpPropertyReferences.ContainsKey(projectId))
                {
                    // Each data point becomes a pair of its id and its property names. ToArray
                    // copies the set, so the result can be used after the lock is released.
                    result = m_DpPropertyReferences[projectId].Select(dpr => new Tuple<Guid, string[]>(dpr.Key, dpr.Value.ToArray())).ToList();
                }
                return result;
            }

        }

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            lock (m_PageLock)
            {
                // Reports every indexed data point, including one referenced only through a dp URI
                // with no property.
                foreach (var projReferences in m_DpPropertyReferences)
                {
                    foreach (var dpReferences in projReferences.Value)
                    {
                        result.AddUsedDp(projReferences.Key, dpReferences.Key);
                    }
                }
            }
        }

        public override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            lock (m_PageLock)
            {
                // A data point with an empty property set contributes nothing here, unlike in
                // GetUsedDataPoints.
                foreach (var projReferences in m_DpPropertyReferences)
                {
                    foreach (var dpReferences in projReferences.Value)
                    {
                        foreach (var prop in dpReferences.Value)
                        {
                            result.AddUsedDpProperty(projReferences.Key, dpReferences.Key, prop);
                        }
                    }
                }
            }
        }

        public override void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName)
        {
            lock (m_PageLock)
            {
                // Every occurrence added between SetActualSchemaGuid and ClearActualSchemaGuid is
                // tied to this page's Id and the given name. Reading Id takes the same lock again,
                // which C# lock allows on the same thread.
                dor.SetActualSchemaGuid(Id, schemaName);

                foreach (var projReferences in m_DataOccurences)
                {
                    foreach (var dpReferences in projReferences.Value)
                    {
                        foreach (var oc in dpReferences.Value)
                        {
                            dor.AddDataOccurrence(projReferences.Key, dpReferences.Key, oc.Item1, oc.Item2, oc.Item3);
                        }
                    }
                }
                dor.ClearActualSchemaGuid();
            }
        }

        /// <summary>
        /// Name of images which are common for schema. Class contains this includes as part of static logic resource dependencies.
        /// </summary>
        public override IEnumerable<string> GetImages()
        {
            lock (m_PageLock)
            {
                // Returns a copy, so a later load cannot change an array already handed out.
                return m_Images.ToArray();
            }
        }

        #endregion

        #region reading & writing

        public override void LoadFrom(XDocument xmlDocument)
        {

            lock (m_PageLock)
            {
                RalrovoXmlSerializer serializator = new RalrovoXmlSerializer(xmlDocument);
                // ReadRoot replaces m_Page, then the walk adds to the indexes and the image list
                // as they stand, starting from the page's Content.
                m_Page = serializator.ReadRoot<Page>("http://dev.jalmedor.eu/shark-hmi", DefaultName);

                FillInternalDirectories_NeedToLock(m_Page.Content);
            }

        }

        public override void WriteTo(Stream stream)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer serializator = new RalrovoXmlSerializer(stream);
                // The output has no byte order mark and uses a fresh, empty set of serialization
                // parameters.
                serializator.OmitBOM = true;
                serializator.SerializationParameters = new Core.Persistence.Serialization.SerializationParameters();
                serializator.WriteRoot("http://dev.jalmedor.eu/shark-hmi", DefaultName, m_Page);
            }
        }

        #endregion

        #region private methods

        //Nerieši dedenie zvalastných vlastností od prvkov šablón (predeľ je že šablónový prvok tabuľkujem pomocou odkazu na prototyp 
        // prvok a takisto uľujem uri do help)
        private void FillInternalDirectories_NeedToLock(HmiElement parent)
        {
            // Visits one element and, through Panel children, its whole subtree depth first. Chart
            // series, actions and evaluators feed the data-point indexes, and an Image's non-empty
            // source text is added to m_Images. One element can match several of these checks.
            Chart chart = parent as Chart;
            if (chart != null)
            { 
                //besat kazdu seriu v charte.
                foreach (var serie in chart.SeriesCollection)
                {
                    // Series references go straight to URI resolution, with the chart recorded as
                    // the element that owns them.
                    FillInternalDirectories_ConcreteHmiObject_ResolveUri_NeedToLock(serie.VariableReference, chart);
                }
            }

            //behat kazdu akciu v kazdom elementu (ak je akcia svazana s datapointom tak si ho skopcit do zoznamu)
            if (parent.Actions != null)
            {
                foreach (IAction act in parent.Actions)
                {
                    FillInternalDirectories_ConcreteHmiObject_NeedToLock(act, parent);
                }
            }

            //behat kazdy evaulator v kazdom elemente (ak je evaluator svazany s datapointom tak si ho skopcit do zoznamu)
            if (parent.Evaluators != null)
            {
                foreach (IEvaluator evalu in parent.Evaluators)
                {
                    FillInternalDirectories_ConcreteHmiObject_NeedToLock(evalu, parent);
                }
            }

            //ak je element kompoyitny pre kazdy jeho child zavolat rekurzivne
            if (typeof(Panel).IsAssignableFrom(parent.GetType()))
            {
                Panel parentAsPanel = (Panel)parent;

                if (parentAsPanel.Children != null)
                {
                    foreach (HmiElement child in parentAsPanel.Children)
                    {
                        FillInternalDirectories_NeedToLock(child);
                    }
                }
            }

            if(typeof(Image).IsAssignableFrom(parent.GetType()))
            {
                var src = ((Image)parent).Source;
                if (src != null)
                {
                    string srcToString = src.ToString();
                    if (!string.IsNullOrEmpty(srcToString))
                    {
                        m_Images.Add(srcToString);
                    }
                }
            }

        }

        /// <summary>
        /// Takes the variable reference from a state evaluator, a value evaluator or an on-event
        /// variable action, checked in that order. Any other action or evaluator is skipped.
        /// </summary>
        private void FillInternalDirectories_ConcreteHmiObject_NeedToLock(object hmiObject, HmiElement parent)
        {
            Uri actionConnectionUri = null; //variableReference, z ktorej zistujeme projectID a DataPointID je v danych objektach name,. uri

            StateEvaluatorBase asStateEval = hmiObject as StateEvaluatorBase;
            if (asStateEval != null)
            {
                actionConnectionUri = asStateEval.VariableReference;
            }
            else
            {
                ValueEvaluatorBase asValueEval = hmiObject as ValueEvaluatorBase;
                if (asValueEval != null)
                {
                    actionConnectionUri = asValueEval.VariableReference;
                }
                else
                {
                    IOnEventVariableAction asOnEventAct = hmiObject as IOnEventVariableAction;
                    if (asOnEventAct != null)
                    {
                        actionConnectionUri = asOnEventAct.VariableReference;
                    }
                }
            }

            if (actionConnectionUri != null)
            {
                FillInternalDirectories_ConcreteHmiObject_ResolveUri_NeedToLock(actionConnectionUri, parent);
            }
        }

        /// <summary>
        /// Only absolute, well-formed URIs with the scheme scada are indexed. Host dp needs a
        /// project segment and a data-point segment; host prop also needs a property segment. For
        /// host dp with path /P/D, the segments are '/', 'P/' and 'D', three in all, so indexes 1
        /// and 2 give P and D once the trailing slash is trimmed.
        /// </summary>
        private void FillInternalDirectories_ConcreteHmiObject_ResolveUri_NeedToLock(Uri uri, HmiElement parent)
        {
            if (uri != null && Uri.IsWellFormedUriString(uri.OriginalString, UriKind.Absolute) && uri.Scheme == "scada")
            {
                bool isUsed = false;
                string projId = null;
                string dpId = null;
                string prop = null;

                switch (uri.Host)
                {
                    case "dp":
                        if (uri.Segments.Length > 2)
                        {
                            projId = uri.Segments[1].TrimEnd('/');
                            dpId = uri.Segments[2].TrimEnd('/');
                            isUsed = true;
                        }
                        break;
                    case "prop":
                        if (uri.Segments.Length > 3)
                        {
                            projId = uri.Segments[1].TrimEnd('/');
                            dpId = uri.Segments[2].TrimEnd('/');
                            prop = uri.Segments[3].TrimEnd('/');
                            isUsed = true;
                        }
                        break;
                    default:
                        break;
                }

                if (isUsed)
                {
                    // Each of these throws a FormatException when the segment text is not a GUID,
                    // and the exception propagates out of LoadFrom.
                    Guid pgId = new Guid(projId);
                    Guid dp = new Guid(dpId);

                    // Both levels are created on first use, so a dp URI alone still registers the
                    // data point, with an empty property set.
                    if (!m_DpPropertyReferences.ContainsKey(pgId))
                    {
                        m_DpPropertyReferences.Add(pgId, new Dictionary<Guid, HashSet<string>>());
                    }

                    if (!m_DpPropertyReferences[pgId].ContainsKey(dp))
                    {
                        m_DpPropertyReferences[pgId].Add(dp, new HashSet<string>());
                    }

                    if (!string.IsNullOrEmpty(prop))
                    {
                        m_DpPropertyReferences[pgId][dp].Add(prop);
                    }

                    if(parent != null)
                    {
                        if (!m_DataOccurences.ContainsKey(pgId))
                        {
                            m_DataOccurences.Add(pgId, new Dictionary<Guid, List<Tuple<OccurrenceDataType, string, string>>>());
                        }

                        if (!m_DataOccurences[pgId].ContainsKey(dp))
                        {
                            m_DataOccurences[pgId].Add(dp,new List<Tuple<OccurrenceDataType, string, string>>());
                        }

                        // One tuple is added per reference, so a data point used by three
                        // evaluators of one element gets three entries.
                        m_DataOccurences[pgId][dp].Add(new Tuple<OccurrenceDataType, string, string>(OccurrenceDataType.DataPoint, parent.GetType().Name, "-1"));
                    }
                }
            }
        }

        #endregion
    }
}
