using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Dsc
{
    /// <summary>
    /// Driver parameters class
    /// </summary>
    public class DscDriverParameters : IDriverParameters
    {
        #region Public properties

		public int PollTimeout
		{
			get { return m_PollTimeout; }
			set { m_PollTimeout = value; }
		}

        #endregion

        #region Private fields
		private int m_PollTimeout;

        #endregion

        public DscDriverParameters()
            : base()
        {
            // This is in milliseconds and is compared against the time since the status request
            // was sent.
            m_PollTimeout = 5000;
        }
    }
}
