/*
 * Collects the Piranha slave setup: module types keyed by a ushort, timers and modules.
 * PiranhaTimer is a plain interval and offset pair plus two flags. Clear empties the three
 * collections but keeps the same instances, so references held elsewhere stay valid and see the
 * emptied contents.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    public class ModulesConfiguration
    {
        /// <summary>
        /// SortedList keeps the types ordered by key and throws on Add of a duplicate key.
        /// </summary>
        public SortedList<ushort, SlaveModuleType> Types = new SortedList<ushort, SlaveModuleType>();
        public List<PiranhaTimer> Timers = new List<PiranhaTimer>();
        public List<PiranhaModule> Modules = new List<PiranhaModule>();


        public void Clear()
        {
            Types.Clear();
            Timers.Clear();
            Modules.Clear();
        }
    }


    /////////////////////////////////////////////////////////////////////////
    //
    //
    public class PiranhaTimer
    {
        private TimeSpan m_Interval;
        public bool GroupRequest;
        public bool Synchro;
        private TimeSpan m_Offset;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public TimeSpan Interval
        {
            get
            {
                return this.m_Interval;
            }
            set
            {
                this.m_Interval = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public TimeSpan Offset
        {
            get
            {
                return this.m_Offset;
            }
            set
            {
                this.m_Offset = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PiranhaTimer()
        {   
            // A new timer starts with zero interval and offset and both flags off; the property
            // setters store any TimeSpan as given, negative included.
            this.m_Interval = TimeSpan.FromMilliseconds(0);
            this.m_Offset = TimeSpan.FromMilliseconds(0);

            GroupRequest = false;
            Synchro = false;
        }
    }
}
