/*
 * Holds fixed variable tables for three device kinds. Each VarItem gives a value's name, its
 * offset and length, a factor K and, for Kuhner entries, a type string. Code reads the tables
 * through the static arrays of VarDefinition, and ToString lets list controls show the name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Strike.Editor
{
    public class VarItem
    {
        private string m_Name = null;
        public string Name
        {
            set { m_Name = value; }
            get { return m_Name; }
        }

        private int m_Offset = 0;
        public int Offset
        {
            set { m_Offset = value; }
            get { return m_Offset; }
        }

        private int m_Length = 0;
        public int Length
        {
            set { m_Length = value; }
            get { return m_Length; }
        }

        /// <summary>
        /// The factor defaults to 1 when a constructor does not supply one.
        /// </summary>
        private double m_K = 1;
        public double K
        {
            set { m_K = value; }
            get { return m_K; }
        }

        private string m_KuhnerVarType = null;
        public string KuhnerVarType
        {
            set { m_KuhnerVarType = value; }
            get { return m_KuhnerVarType; }
        }

        /// <summary>
        /// Each longer constructor chains to the shorter one and sets one more field. This one
        /// leaves the type string empty rather than null.
        /// </summary>
        public VarItem(string name, int offset, int length)
        {
            Name = name;
            Offset = offset;
            Length = length;
            K = 1;
            KuhnerVarType = string.Empty;
        }
        public VarItem(string name, int offset, int length, double k)
            : this(name, offset, length)
        {
            K = k;
        }
        public VarItem(string name, int offset, int length, double k, string kuhnerVarType)
            : this(name, offset, length, k)
        {
            m_KuhnerVarType = kuhnerVarType;
        }
        public override string ToString()
        {
            return Name;
        }
    }
    internal class VarDefinition
    {
        /// <summary>
        /// Static readonly fixes only the array reference. The elements and their properties can
        /// still be changed. Strike entries are 4 long and follow each other: 7 + 4 = 11, 11 + 4 =
        /// 15 and so on.
        /// </summary>
        public static readonly VarItem[] StrikeItems =
        {
            #region Strike
            new VarItem("Bath", 7, 4),
            new VarItem("Fumes", 11, 4),
            new VarItem("Rpm", 15, 4),
            new VarItem("Vacuum", 19, 4),
            #endregion
        };
        /// <summary>
        /// ClimaCell entries are 2 long and skip offsets 5 and 6. Only the temperatures carry the
        /// factor 0.01.
        /// </summary>
        public static readonly VarItem[] ClimaCellItems =
        {
            #region ClimaCell
            new VarItem("Temperature SET", 1, 2, 0.01),
            new VarItem("Temperature ACT", 3, 2, 0.01),
            new VarItem("Humidity SET", 7, 2),
            new VarItem("Humidity ACT", 9, 2),
            #endregion
        };
        /// <summary>
        /// Temperature and Rpm entries reuse offsets 4 and 8. They are told apart only by their
        /// type string, so an offset alone does not identify a Kuhner variable.
        /// </summary>
        public static readonly VarItem[] KuhnerItems =
        {
            #region Kuhner
            new VarItem("Temperature SET", 4, 4, 0.02, "s1az"),
            new VarItem("Temperature ACT", 8, 4, 0.02, "s1az"),
            new VarItem("Rpm SET", 4, 4, 0.1, "s1cz"),
            new VarItem("Rpm ACT", 8, 4, 0.1, "s1cz"),
            #endregion
        };
    }
}
