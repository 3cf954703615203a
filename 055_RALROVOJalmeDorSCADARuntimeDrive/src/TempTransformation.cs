/*
 * Converts between device temperature codes and values for one valve: k (1-8) comes from the top
 * three bits of the offset byte and q from the low five bits. Forward is (code + q) * k; reverse
 * is value / k - q.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Etatherm
{
    struct TempTransformation
    {
        int m_K;
        int m_Q;

        public TempTransformation(int k, int q)
        {
            m_K = k;
            m_Q = q;
        }

        /// <summary>
        /// 0x43 gives q 3 and k 3, so code 10 maps to 39 and back.
        /// </summary>
        public static TempTransformation Parse(byte shift)
        {
            int q = shift & 0x1F;
            if (q >= 0x20)
            {
                q -= 0x40;
            }
            int k = (shift >> 5) + 1;
            return new TempTransformation(k, q);
        }

        public double DirectTransform(double value)
        {
            return (value + m_Q) * m_K;
        }

        public double ReverseTransfrom(double value)
        {
            if (m_K == 0)
            {
                return 0.0;
            }
            return (value / m_K) - m_Q;
        }
    }
}
