namespace RALROVO.AlvoTix.CommServer.ModbusParser
{
    /// <summary>
    /// Converts between runtime values and the 16-bit Modbus representation; each direction should
    /// be the inverse of the other.
    /// </summary>
    public abstract class ModbusTransformation
    {
        /// <summary>
        /// Transers the value from the AlvoTix to the MODBUS format
        /// </summary>
        /// <param name="val">  value to be transferred  </param>
        /// <returns>the transformed value</returns>
        public abstract double TransferFromAlvoTixToModbus(double val);

        /// <summary>
        /// Transers the value from the MODBUS to the AlvoTix format
        /// </summary>
        /// <param name="val">  value to be transferred  </param>
        /// <returns>the transformed value</returns>
        public abstract double TransferFromModbusToAlvoTix(double val);
    }
    

    public class ModbusLinearTransformation : ModbusTransformation
    {
        private double mK;
        private double mQ;

        public double K
        {
            get
            {
                return mK;
            }
            set
            {
                mK = value;
            }
        }
        public double Q
        {
            get
            {
                return mQ;
            }
            set
            {
                mQ = value;
            }
        }

        public ModbusLinearTransformation(double k, double q)
        {
            mK = k;
            mQ = q;
        }

        /// <summary>
        /// For example, k = 2 and q = 10 turn a runtime 5.0 into 20. The caller truncates the
        /// result to 16 bits.
        /// </summary>
        public override double TransferFromAlvoTixToModbus(double val)
        {
            return (mK) * val + mQ;
        }

        /// <summary>
        /// Inverse of the forward mapping; k must be nonzero.
        /// </summary>
        public override double TransferFromModbusToAlvoTix(double val)
        {
            return (val - mQ) / mK;
        }
    }   
}
