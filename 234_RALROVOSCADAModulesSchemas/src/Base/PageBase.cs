/*
 * Defines the base page type that schema pages derive from. Every member is virtual and returns a
 * neutral default (empty Guid, empty string, false, empty list) or does nothing, so a subclass
 * overrides only what it supports. Callers can query identity, data point references and used
 * images, load from XML and save to a stream through this one type without knowing the concrete
 * page.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using RALROVO.SCADA.Modules.Schemas.Occurrences;
using RALROVO.Core.Persistence.Serialization;
using System.IO;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Modules.Schemas.Base
{
    public class PageBase : IDataVersion
    {
        public virtual Guid Id { 
            get { return Guid.Empty; }
        }

        public virtual string DefaultName
        {
            get { return string.Empty; }
        }

        public virtual string DataVersion 
        {
            get
            {
                return string.Empty;
            }
            // The setter discards the value, so DataVersion stays empty unless a subclass
            // overrides both accessors.
            set
            {
            }
        }

        public virtual Guid TypeId
        {
            get { return Guid.Empty; }
        }

        public virtual bool IsItYourRoot(XElement root)
        {
            return false;
        }

        public virtual List<Tuple<Guid, string[]>> GetDpPropertyReferencesForProject(Guid projectId)
        {
            return new List<Tuple<Guid, string[]>>();
        }

        public virtual void GetUsedDataPoints(GetUsedProjectsDataPointsResult result)
        {
        }

        internal virtual void GetDpPropertyReferences(AllPropertiesInSchema result)
        {
        }

        internal virtual void FillDataOccurrences(DataOccurrencesRoot dor, string schemaName)
        {
        }

        public virtual IEnumerable<string> GetImages()
        {
            return new List<string>();
        }

        public virtual void LoadFrom(XDocument xmlDocument)
        {
        }

        public virtual void WriteTo(Stream stream)
        {
        }
    }
}
