using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol
{
    public class AcknowledgeStorage
    {
        private int m_R_Counter;
        private int m_S_Counter;
        private int m_Last_R_ACK;
        private int m_Last_S_ACK;

        private DateTime m_R_ACK_Timestamp;
        private DateTime m_S_ACK_Timestamp;

        public int R_Counter
        {
            get { return m_R_Counter; }
            set { m_R_Counter = value; }
        }

        public int S_Counter
        {
            get { return m_S_Counter; }
            set { m_S_Counter = value; }
        }

        public int Last_R_ACK
        {
            get { return m_Last_R_ACK; }
            set { m_Last_R_ACK = value; }
        }

        public int Last_S_ACK
        {
            get { return m_Last_S_ACK; }
            set { m_Last_S_ACK = value; }
        }

        public DateTime R_ACK_Timestamp
        {
            get { return m_R_ACK_Timestamp; }
            set { m_R_ACK_Timestamp = value; }
        }

        public DateTime S_ACK_Timestamp
        {
            get { return m_S_ACK_Timestamp; }
            set { m_S_ACK_Timestamp = value; }
        }

        public AcknowledgeStorage()
        {
            Init();
        }

        public void UpdateRSCountersAfterRead(TelegramParser parser)
        {
            if (parser.GetAPDUFormat() == APDU_Format.I)
            {
                Last_S_ACK = parser.GetNr();
                S_ACK_Timestamp = DateTime.UtcNow;
                // The receive count wraps within 0..32767.
                R_Counter = (R_Counter + 1) % 32768;
            }

            if (parser.GetAPDUFormat() == APDU_Format.S)
            {
                Last_S_ACK = parser.GetNr();
                S_ACK_Timestamp = DateTime.UtcNow;
            }
        }

        public void UpdateRSCountersAfterSend(APDU_Format format)
        {
            if (format == APDU_Format.I)
            {
                // The timer starts only when the first unacknowledged frame goes out, so later
                // sends do not push the timeout back.
                if (S_Counter == Last_S_ACK)
                {
                    S_ACK_Timestamp = DateTime.UtcNow;
                }
                S_Counter = (S_Counter + 1) % 32768;
            }

            if (format == APDU_Format.I || format == APDU_Format.S)
            {
                Last_R_ACK = R_Counter;
                R_ACK_Timestamp = DateTime.UtcNow;
            }
        }

        public bool ShouldSendACK(int T2, int W)
        {
            int diffRLast = 0;
            if (R_Counter >= Last_R_ACK)
            {
                diffRLast = R_Counter - Last_R_ACK;
            }
            else
            {
                // Counters wrap at 32768, so the gap is measured across the wrap: Last_R_ACK 32766
                // and R_Counter 1 give 3 unacknowledged frames.
                diffRLast = 32768 - Last_R_ACK + R_Counter;
            }

            // T2 alone triggers an acknowledgement only when at least one received frame is still
            // unacknowledged.
            if ((DateTime.UtcNow.Subtract(R_ACK_Timestamp).TotalSeconds >= T2) && (diffRLast > 0))
            {
                return true;
            }

            // Reaching W unacknowledged frames forces an acknowledgement whatever the time.
            if (diffRLast >= W)
            {
                return true;
            }

            return false;
        }

        public bool CheckIfSendIsInWindowLimit(int K)
        {
            int diffSLast = 0;

            if (S_Counter >= Last_S_ACK)
            {
                diffSLast = S_Counter - Last_S_ACK;
            }
            else
            {
                diffSLast = 32768 - Last_S_ACK + S_Counter;
            }

            // K or more unacknowledged frames means the send window is full.
            if (diffSLast >= K)
            {
                return false;
            }

            return true;
        }

        public bool CheckIfNoResponseTimeoutOccured (int timeLimitInSeconds)
        {
            if (S_Counter != Last_S_ACK)
            {
                if (DateTime.UtcNow.Subtract(S_ACK_Timestamp).TotalSeconds >= timeLimitInSeconds)
                {
                    return true;
                }
            }
            else
            {
                // With nothing outstanding, the timestamp is kept current.
                S_ACK_Timestamp = DateTime.UtcNow;
            }
            return false;
        }

        public void Init()
        {
            m_R_Counter = m_Last_R_ACK = 0;
            m_S_Counter = m_Last_S_ACK = 0;
            m_R_ACK_Timestamp = DateTime.MinValue;
            // MaxValue makes the elapsed time negative, so the no-response timeout cannot fire
            // before a send or read sets a real timestamp. MinValue makes T2 count as already
            // expired.
            m_S_ACK_Timestamp = DateTime.MaxValue;
        }

        public bool CheckFrameLost(TelegramParser parser)
        {
            if (parser.GetNs() > m_R_Counter)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            string displayString = "R = {0} S = {1} | LR = {2} LS = {3} | RT: {4} ST: {5} CT: {6}";
            return string.Format(displayString, R_Counter, S_Counter, m_Last_R_ACK, m_Last_S_ACK,
                m_R_ACK_Timestamp.ToString("HH:mm:ss.ff"), m_S_ACK_Timestamp.ToString("HH:mm:ss.ff"), DateTime.UtcNow.ToString("HH:mm:ss.ff"));
        }
    }
}
