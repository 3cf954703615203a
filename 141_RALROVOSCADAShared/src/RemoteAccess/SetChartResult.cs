/*
 * Result holding a set of strings that callers fill with Add and that ReadFrom and WriteTo carry
 * as an "existFiles" list of "f" items under the charts namespace. The HashSet drops repeats, so
 * adding "a" twice keeps one entry.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("AC3673DA-05F5-47C0-B6BF-E67AD68C637F")]
    [DataContract(Name = "setChartResult")]
    public class SetChartResult : IRalrovoSerializable
    {
        private HashSet<string> m_ExistFiles;

        public SetChartResult()
        {
            m_ExistFiles = new HashSet<string>();
        }

        public void Add(string item)
        {
            m_ExistFiles.Add(item);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "setChartResult"; }
        }

        public void ReadFrom(IReader reader)
        {
            IList<string> existFile = reader.ReadListOfValues<string>("http://schemas.example/scada/charts", "existFiles", "f");
            if (existFile != null)
            {
                // A missing list leaves the current set as it is. A present list replaces the set,
                // which discards anything added earlier with Add.
                m_ExistFiles = new HashSet<string>(existFile);
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer)
        {
            if ( m_ExistFiles != null )
            {
                writer.WriteListOfValues<string>( "http://schemas.example/scada/charts", "existFiles", "f", m_ExistFiles );
            }
        }

        #endregion
    }
}
