using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using System.Globalization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("B847C14E-F030-4096-BF3B-220452E20057")]
    public class ResourceReference : IRalrovoSerializable
    {
        Uri m_Uri;

        /// <summary>
        /// metoda pro vygenerovani spravne ResourceRef pro listu GraphLine pro odkazovani dp v porjektu
        /// </summary>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static ResourceReference CreateFromDp(Shared.Data.DataPoint dp)
        {
            //pokud neni zadan dp nebo parentproject pro dp
            if (dp == null)
            {
                throw new ArgumentNullException("dp");
            }

            if (dp.ParentProject == null)
            {
                throw new ArgumentNullException("dp.ParentProject");
            }

            string uri = string.Format(CultureInfo.InvariantCulture, "scada://dp/{0}/{1}", dp.ParentProject.Id, dp.Id);

            return new ResourceReference(uri);
        }


        /// <summary>
        /// metoda pro vygenerovani spravne ResourceRef pro odkazovani dp a jeho propertyna v porjektu od schemat masteru
        /// stejna jako CreateFromDp pouze vytvari odkaz na dp a zadanou property
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static ResourceReference CreateFromDpProperty(DPProperty prop)
        {
            //pokud neni zadan dp nebo parentproject pro dp
            if (prop == null)
            {
                throw new ArgumentNullException("prop");
            }

            if (prop.ParentDataPoint == null)
            {
                throw new ArgumentNullException("prop.ParentDataPoint");
            }

            if (prop.ParentDataPoint.ParentProject == null)
            {
                throw new ArgumentNullException("prop.ParentDataPoint.ParentProject");
            }

            // The property name is placed in the path exactly as given, with no escaping.
            string uri = string.Format(CultureInfo.InvariantCulture, "scada://prop/{0}/{1}/{2}", prop.ParentDataPoint.ParentProject.Id, prop.ParentDataPoint.Id, prop.Name);

            return new ResourceReference(uri);
        }

        /// <summary>
        /// Obsahuje adresu odkazovaneho dp nebo jeho property
        /// </summary>
        public Uri Uri
        {
            get { return m_Uri; }
        }

        /// <summary>
        /// Vytvoření reference s prázdnou adresou
        /// </summary>
        public ResourceReference()
        {
        }

        /// <summary>
        /// vytvoření reference k uri
        /// </summary>
        /// <param name="uri">Abs adresa</param>
        public ResourceReference(String uri)
        {
            // A null or empty string leaves m_Uri null, and every getter then returns its empty
            // value. Any other string must be an absolute URI, or the Uri constructor throws.
            if (uri != null && uri != string.Empty && uri.Length > 0)
            {
                m_Uri = new Uri(uri);
            }
        }

        /// <summary>
        /// pokud odkaz miri na property dp v zadanem projektu, vraci id datoveho bodu (dp) a nazev jeho vlastnosti (property), jinak vraci null
        /// </summary>
        /// <param name="projectId">Id projektu</param>
        /// <returns></returns>
        public virtual List<System.Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            //odkaz na property
            if (m_Uri != null && m_Uri.Scheme == "scada" && m_Uri.Host == "prop"
                        && m_Uri.Segments.Length > 3 && m_Uri.Segments[1] == projectId.ToString() + "/")
            {
                List<Tuple<Guid, string[]>> DpId_propNames = new List<Tuple<Guid, string[]>>();

                // Only one tuple is ever returned. Segment 3 is the last one, so it has no
                // trailing slash to trim.
                DpId_propNames.Add(new Tuple<Guid, string[]>(new Guid(m_Uri.Segments[2].TrimEnd(new char[] { '/' })), new[] { m_Uri.Segments[3] }));

                return DpId_propNames;
            }

            return null;
        }

        /// <summary>
        /// vraci ResourceReference.Uri.Segment[3], pokud je zadan odkaz na dp property
        /// </summary>
        /// <returns></returns>
        public virtual string GetReferencedPropertyName()
        {
            //odkaz na property
            if (m_Uri != null && m_Uri.Scheme == "scada" && m_Uri.Host == "prop" && m_Uri.Segments.Length > 3)
            {
                return m_Uri.Segments[3];
            }

            return String.Empty;
        }

        /// <summary>
        /// vraci ResourceReference.Uri.Segments[2], pokud je odkaz na dp
        /// </summary>
        /// <returns></returns>
        public virtual Guid GetReferencedDpId()
        {
            if (m_Uri != null && m_Uri.Scheme == "scada" && (m_Uri.Host == "prop" || m_Uri.Host == "dp"))
            {
                // Segment 2 must be a Guid once the slash is trimmed, or the Guid constructor
                // throws FormatException.
                if (m_Uri.Segments.Length > 2)
                {
                    return new Guid(m_Uri.Segments[2].TrimEnd(new char[] { '/' }));
                }
            }

            return Guid.Empty;
        }

        public virtual Guid GetReferencedProjectId()
        {
            if (m_Uri != null && m_Uri.Scheme == "scada" && (m_Uri.Host == "prop" || m_Uri.Host == "dp"))
            {
                if (m_Uri.Segments.Length > 1)
                {
                    return new Guid(m_Uri.Segments[1].TrimEnd(new char[] { '/' }));
                }
            }

            return Guid.Empty;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "resRef"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            string uri = reader.ReadValueAsAttribute<string>("http://dev.example/scada/schemas", "uri", string.Empty);
            // An empty or missing attribute gives a null Uri. The empty default in WriteTo keeps
            // that case the same through a save and load.
            m_Uri = string.IsNullOrEmpty(uri) ? null : new Uri(uri);
        }

        public void WriteTo(IWriter writer)
        {
            if (m_Uri != null)
            {
                writer.WriteValueAsAttribute<string>("http://dev.example/scada/schemas", "uri", m_Uri.AbsoluteUri, string.Empty);
            }
        }

        #endregion


        public override string ToString()
        {
            return m_Uri != null ? m_Uri.ToString() : string.Empty;
        }
    }
}
