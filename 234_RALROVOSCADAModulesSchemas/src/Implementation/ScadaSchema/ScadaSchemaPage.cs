/*
 * Implements the schema page type on top of a wrapped Page. Every member takes the same lock and
 * forwards to that Page, so each call works on a single Page instance even while LoadFrom replaces
 * it. LoadFrom swaps in a newly deserialized Page, and WriteTo serializes the current one to a
 * stream; both use the root element named by Page.DefaultName. GetImages collects the background
 * image and every picture file name found by walking the control tree.
 */
using RALROVO.Core.Persistence.Xml;
using System;
using System.Xml.Linq;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using System.Linq;
using RALROVO.SCADA.Modules.Schemas.Base;
using System.IO;
using RALROVO.Core.License;
using RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema
{
    public class ScadaSchemaPage : PageBase
    {
        private Page m_Page;
        private object m_PageLock;

        /// <summary>
        /// Starts with an empty Page that has no ViewBox, so the data point queries and GetImages
        /// need a prior LoadFrom.
        /// </summary>
        public ScadaSchemaPage()
        {
            m_Page = new Page();
            m_PageLock = new object();
        }

        public override Guid Id
        {
            get
            {
                lock (m_PageLock)
                {
                    return m_Page.Id;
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

        /// <summary>
        /// Matches by local name only, ignoring the XML namespace; with the Page wrapped here, that
        /// name is "schemaPage".
        /// </summary>
        public override bool IsItYourRoot(XElement root)
        {
            return root.Name.LocalName == DefaultName;
        }

        public override List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            lock (m_PageLock)
            {
                return m_Page.GetDpPropertyReferencesForProject(projectId);
            }
        }

        public override void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
            lock (m_PageLock)
            {
                m_Page.GetUsedDataPoints(result);
            }
        }

        internal override void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
            lock (m_PageLock)
            {
                m_Page.GetDpPropertyReferences(result);
            }
        }

        internal override void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName)
        {
            lock (m_PageLock)
            {
                m_Page.FillDataOccurrences(dor, schemaName);
            }
        }

        /// <summary>
        /// Lists the background image first, then pictures in tree order; names are not
        /// de-duplicated, so a file used twice appears twice.
        /// </summary>
        public override IEnumerable<string> GetImages()
        {
            lock (m_PageLock)
            {
                List<string> result = new List<string>();

                if (!string.IsNullOrEmpty(m_Page.ViewBox.BackgroundImage))
                {
                    result.Add(m_Page.ViewBox.BackgroundImage);
                }

                // A page without graphics yields only the background image, or an empty list if
                // there is none.
                if (m_Page.ViewBox.Graphics != null)
                {
                    result.AddRange(GetImagesFromControl(m_Page.ViewBox.Graphics));
                }

                return result;
            }
        }

        public override void LoadFrom(XDocument xmlDocument)
        {
            lock (m_PageLock)
            {
                // The root is read with the same namespace and DefaultName that WriteTo writes, so
                // a stream saved here loads back; the previous Page is replaced.
                RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(xmlDocument);
                m_Page = serializer.ReadRoot<Page>("http://dev.jalmedor.eu/scada/schemas", DefaultName);
            }
        }

        public override void WriteTo(Stream stream)
        {
            lock (m_PageLock)
            {
                RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(stream);

                // Each save uses a fresh default set of serialization parameters.
                serializer.SerializationParameters = new RALROVO.Core.Persistence.Serialization.SerializationParameters();

                serializer.WriteRoot("http://dev.jalmedor.eu/scada/schemas", DefaultName, m_Page);
            }
        }

        /// <summary>
        /// Walks the tree recursively: containers recurse into each child, switches recurse into
        /// the control of each state, and pictures contribute a non-empty file name; any other
        /// control adds nothing. The checks run in that order, so a control matching Container is
        /// never also handled as a Switch or Picture.
        /// </summary>
        private List<string> GetImagesFromControl(Controls.Control control)
        {
            List<string> result = new List<string>();

            // control container
            if (control is Container)
            {
                Container c = (Container)control;

                if (c.Children != null && c.Children.Count() > 0)
                {
                    foreach (Controls.Control child in c.Children)
                    {
                        result.AddRange(GetImagesFromControl(child));
                    }
                }
            }
            // control switch
            else if (control is Switch)
            {
                Switch s = (Switch)control;
                if (s.States != null && s.States.Count() > 0)
                {
                    foreach (Controls.SwitchState state in s.States)
                    {
                        if (state.Control != null)
                        {
                            result.AddRange(GetImagesFromControl(state.Control));
                        }                        
                    }
                }
            }
            // control picture
            else if (control is Controls.Picture)
            {
                Controls.Picture p = (Controls.Picture)control;
                if (!string.IsNullOrEmpty(p.FileName))
                {
                    result.Add(p.FileName);
                }
            }

            return result;
        }
    }
}
