/*
 * Describes a list of stored values: its name, a duration, the runtime id and the project name
 * that DataManipulation writes as record keys. It is serializable, and its values are set only
 * through the constructor.
 */
using System;
using RALROVO.AlvoTix.Engine.TorsaRix;

using RALROVO.AlvoTix.DataAccess;
using System.Resources;

namespace RALROVO.AlvoTix.Engine.TorsaRixAccess
{
    /// <summary>
    /// Class stores info about name/id and project name of stored records
    /// </summary>
    [Serializable]
    public class ValueItemListDescription
    {
        /// <summary>
        /// Protected, so derived classes can set the duration and name themselves; the two private
        /// fields can only come from the constructor.
        /// </summary>
        protected System.TimeSpan mDuration;
        protected string mName;
        private string m_AlvoTixRtId;
        private string m_ProjectName;

        public string ProjectName
        {
            get { return m_ProjectName; }
        }

        public string AlvoTixRtId
        {
            get { return m_AlvoTixRtId; }
        }

        public System.TimeSpan Duration
        {
            get { return mDuration; }
        }
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Stores the arguments as given, with no checks; a null projectName is handled later when
        /// the record keys are built.
        /// </summary>
        public ValueItemListDescription(System.TimeSpan duration, string name, string alvoTixRtId, string projectName)
        {
            mDuration = duration;
            mName = name;
            m_ProjectName = projectName;
            m_AlvoTixRtId = alvoTixRtId;
        }
    }
}
