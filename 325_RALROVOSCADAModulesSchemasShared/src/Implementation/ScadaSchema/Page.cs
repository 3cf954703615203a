/*
 * Models one page of a SCADA schema and lets callers query and persist it safely from several
 * threads. Page holds the page id, a data-version string and a ViewBox, and hands every data-point
 * query to that view box. Page also writes its values as attributes plus a nested view-box
 * element. ScadaSchemaPage owns one Page and takes a private lock around every member that reaches
 * it. It also loads or saves whole XML documents and collects image file names by walking the view
 * box's control tree.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Modules.Schemas.Shared.Base;
using System.Xml.Linq;
using System.IO;
using RALROVO.Core.Persistence.Xml;
using System.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema
{
    /// <summary>
    /// Page itself takes no locks; when reached through ScadaSchemaPage, every call runs under that
    /// wrapper's lock.
    /// </summary>
    [SerializationGuid ("AA28A99B-23A3-474A-B959-E89FB0FC4D45")]
    public class Page : IRalrovoSerializable, RALROVO.SCADA.Shared.RemoteAccess.IDataVersion
    {
        private Guid m_Id;
        private ViewBox m_ViewBox;
        private string m_DataVersion;
        /// <summary>
        /// Per-project cache of view-box results, created on first use and keyed by project id.
        /// </summary>
        private Dictionary<Guid, List<Tuple<Guid, string[]>>> m_DpPropertyReferences;

        public System.Guid Id
        {
            get
            {
                return m_Id;
            }

            set
            {
                m_Id = value;
            }
        }

        public ViewBox ViewBox
        {
            get
            {
                return m_ViewBox;
            }

            set
            {
                m_ViewBox = value;
            }
        }

        public string DataVersion
        {
            get
            {
                return m_DataVersion;
            }

            set
            {
                m_DataVersion = value;
            }
        }

        /// <summary>
        /// After this constructor, Id is Guid.Empty and ViewBox and DataVersion are null until they
        /// are set or read.
        /// </summary>
        public Page () : base()
        {
        }

        public Page (string dataVersion) : this()
        {
            m_DataVersion = dataVersion;
        }

        public Page (Guid id) : this()
        {
            m_Id = id;
        }

        public Page (Guid id, string dataVersion) : this()
        {
            m_Id = id;
            m_DataVersion = dataVersion;
        }

        /// <summary>
        /// The first call for a project asks the view box and stores its list; later calls for that
        /// project return the same list instance. Changes to the view box after that first call are
        /// not seen, and callers that edit the returned list edit the cache.
        /// </summary>
        public List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject (Guid projectId)
        {
            if (m_DpPropertyReferences == null)
                m_DpPropertyReferences = new Dictionary<Guid, List<Tuple<Guid, string[]>>> ();
            List<Tuple<Guid, string[]>> lst;
            if (!m_DpPropertyReferences.TryGetValue (projectId, out lst))
            {
                // ViewBox must be set (by ReadFrom or the setter) before this runs, or the call
                // throws NullReferenceException.
                lst = m_ViewBox.GetDpPropertyReferencesForProject (projectId);
                m_DpPropertyReferences[projectId] = lst;
            }
            return lst;
        }

        public void GetUsedDataPoints (GetUsedProjectsDataPointsResult result)
        {
            m_ViewBox.GetUsedDataPoints (result);
        }

        internal void GetDpPropertyReferences (AllPropertiesInSchema result)
        {
            m_ViewBox.GetDpPropertyReferences (result);
        }

        /// <summary>
        /// The schema id and name are stored on the occurrence root before the view box fills it,
        /// so the five-argument AddDataOccurrence overload picks them up. They are cleared
        /// afterwards so later additions do not inherit this page.
        /// </summary>
        internal void FillDataOccurrences (Occurrences.DataOccurrencesRoot dor, string schemaName)
        {
            dor.SetActualSchemaGuid (Id, schemaName);
            m_ViewBox.FillDataOccurrences (dor);
            dor.ClearActualSchemaGuid ();
        }

        #region Serialization
        /// <summary>
        /// Serves as the XML root element name, both when saving and when IsItYourRoot checks a
        /// document.
        /// </summary>
        public string DefaultName
        {
            get { return "schemaPage"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        public void ReadFrom (RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            // A missing id attribute gives Guid.Empty. A missing dataVersion gives an empty
            // string, not null.
            m_Id = reader.ReadValueAsAttribute<Guid> ("http://dev.vendor.example/scada/schemas", "id", Guid.Empty);
            m_DataVersion = reader.ReadValueAsAttribute<string> ("http://dev.vendor.example/scada/schemas", "dataVersion", string.Empty);
            m_ViewBox = reader.ReadObject<ViewBox> ("http://dev.vendor.example/scada/schemas", "viewBox");
        }

        public void WriteTo (RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "id", m_Id);
            // A null data version is saved as an empty string, so reading it back yields "" rather
            // than null.
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "dataVersion", m_DataVersion ?? string.Empty, string.Empty);
            // The assembly version and save time are written for information only; ReadFrom does
            // not read them back.
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "assemblyVersion", VersionInfo.GetEntryAssemblyVersion ("ASP.NET generated"));
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "saveTime", DateTime.UtcNow);
            writer.WriteObject ("http://dev.vendor.example/scada/schemas", "viewBox", m_ViewBox);
        }
        #endregion
    }

    public class ScadaSchemaPage : PageBase
    {
        private Page m_Page;
        /// <summary>
        /// Guards the m_Page reference, which LoadFrom can swap for a new instance.
        /// </summary>
        private object m_PageLock;

        public ScadaSchemaPage () : base()
        {
            m_Page = new Page ();
            m_PageLock = new object ();
        }

        public override System.Guid Id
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

        public override string DataVersion
        {
            get
            {
                lock (m_PageLock)
                {
                    return m_Page.DataVersion;
                }
            }

            set
            {
                lock (m_PageLock)
                {
                    m_Page.DataVersion = value;
                }
            }
        }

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
                    return m_Page.ViewBox;
                }
            }
        }

        /// <summary>
        /// Matches on the element's local name only, so a root named schemaPage in any namespace is
        /// accepted.
        /// </summary>
        public override bool IsItYourRoot (XElement root)
        {
            if (root.Name.LocalName == DefaultName)
                return true;
            return false;
        }

        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject (Guid projectId)
        {
            lock (m_PageLock)
            {
                return m_Page.GetDpPropertyReferencesForProject (projectId);
            }
        }

        public override void GetUsedDataPoints (GetUsedProjectsDataPointsResult result)
        {
            lock (m_PageLock)
            {
                m_Page.GetUsedDataPoints (result);
            }
        }

        public override void GetDpPropertyReferences (AllPropertiesInSchema result)
        {
            lock (m_PageLock)
            {
                m_Page.GetDpPropertyReferences (result);
            }
        }

        public override void FillDataOccurrences (Occurrences.DataOccurrencesRoot dor, string schemaName)
        {
            lock (m_PageLock)
            {
                m_Page.FillDataOccurrences (dor, schemaName);
            }
        }

        /// <summary>
        /// Returns the background image first, then picture file names found depth-first in the
        /// control tree. Duplicates are kept, and empty names are skipped.
        /// </summary>
        public override IEnumerable<string> GetImages ()
        {
            lock (m_PageLock)
            {
                List<string> x = new List<string> ();
                if (!string.IsNullOrEmpty (m_Page.ViewBox.BackgroundImage))
                    x.Add (m_Page.ViewBox.BackgroundImage);
                if (m_Page.ViewBox.Graphics != null)
                    x.AddRange (GetImagesFromControl (m_Page.ViewBox.Graphics));
                return x;
            }
        }

        /// <summary>
        /// Recurses through container children and switch state controls and collects picture file
        /// names. Any other control type adds nothing, and a null child list or null state control
        /// is skipped.
        /// </summary>
        private List<string> GetImagesFromControl (Controls.Control control)
        {
            var x = new List<string> ();
            if (control is Controls.Container)
            {
                var container = (Controls.Container)control;
                if (container.Children != null && container.Children.Count () > 0)
                {
                    foreach (var childControl in container.Children)
                    {
                        x.AddRange (GetImagesFromControl (childControl));
                    }
                }
            }
            else if (control is Controls.Switch)
            {
                var switchCtrl = (Controls.Switch)control;
                if (switchCtrl.States != null && switchCtrl.States.Count () > 0)
                {
                    foreach (var stateControl in switchCtrl.States)
                    {
                        if (stateControl.Control != null)
                        {
                            x.AddRange (GetImagesFromControl (stateControl.Control));
                        }
                    }
                }
            }
            else if (control is Controls.Picture)
            {
                var pict = (Controls.Picture)control;
                if (!string.IsNullOrEmpty (pict.FileName)) x.Add (pict.FileName);
            }
            return x;
        }

        /// <summary>
        /// Replaces the whole Page with the one read from the document, which also drops the old
        /// per-project reference cache.
        /// </summary>
        public override void LoadFrom (XDocument xmlDocument)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer reader = new RalrovoXmlSerializer (xmlDocument);
                m_Page = reader.ReadRoot<Page> ("http://dev.vendor.example/scada/schemas", DefaultName);
            }
        }

        public override void WriteTo (Stream stream)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer writer = new RalrovoXmlSerializer (stream);
                // Writes the stream without a byte order mark. Fresh, empty serialization
                // parameters go to the serializer.
                writer.OmitBOM = true;
                writer.SerializationParameters = new Core.Persistence.Serialization.SerializationParameters ();
                writer.WriteRoot ("http://dev.vendor.example/scada/schemas", DefaultName, m_Page);
            }
        }
    }
}
