/*
 * Pairs a display label with a duration in seconds and offers a fixed, shared list of presets
 * running from 5 minutes up to 1 month. ToString returns the label, so anything that renders an
 * entry as text shows "15 min" rather than the number of seconds.
 */
namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets.BasicGadgets.AccessoryClasses
{
    public class TouchEditTime
    {
        /// <summary>
        /// Entries run in increasing order of TimeInSec. "1 month" is counted as 30 days: 30 ×
        /// 86400 = 2592000 seconds.
        /// </summary>
        public static TouchEditTime[] Times = new TouchEditTime[] {
            new TouchEditTime("5 min",300),
            new TouchEditTime("10 min",600),
            new TouchEditTime("15 min",900),
            new TouchEditTime("20 min",1200),
            new TouchEditTime("30 min",1800),
            new TouchEditTime("1 hr",3600),
            new TouchEditTime("2 hr",7200),
            new TouchEditTime("4 hr",14400),
            new TouchEditTime("8 hr",28800),
            new TouchEditTime("16 hr",57600),
            new TouchEditTime("1 day",86400),
            new TouchEditTime("2 days",172800),
            new TouchEditTime("3 days",259200),
            new TouchEditTime("4 days",345600),
            new TouchEditTime("5 days",432000),
            new TouchEditTime("6 days",518400),
            new TouchEditTime("7 days",604800),
            new TouchEditTime("1 month",2592000)
            };
        #region Fields

        /// <summary>
        /// Fixed at construction and only reachable through ToString.
        /// </summary>
        private string m_timeDescription;
        private int timeInSec;

        #endregion

        #region Properties

        /// <summary>
        /// Changing TimeInSec does not change the label, so an edited preset keeps its old text.
        /// </summary>
        public int TimeInSec
        {
            get { return timeInSec; }
            set { timeInSec = value; }
        }
        #endregion
        #region ctor

        public TouchEditTime(string timeDescription, int timeInSec)
        {
            this.m_timeDescription = timeDescription;
            this.timeInSec = timeInSec;
        }
        #endregion // ctor

        public override string ToString()
        {
            return m_timeDescription;
        }

    }
}
