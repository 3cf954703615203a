using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Base;
using System.ServiceModel.Channels;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    /// <summary>
    /// Description der Inkrement-/Dekrement-Aktionsproperty (Eingang zu inkrementieren/dekration -&gt; Verhalten ist Schalter-Aktion ähnlich
    /// optional wenn was am AnalogRamp POU angehängt ist)
    /// </summary>
    public class IncDecActionPropertyDescription : Shared.Plugins.DPProperties.DPPropertyDescription
    {

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="IncDecActionPropertyDescription"/>.
        /// </summary>
        public IncDecActionPropertyDescription()
            : base("Analog inc/dec")
        {
        }

        #region Overrides of DPPropertyDescription

        /// <summary>
        /// Gibt zurück, ob die beschriebenen Eigenschaft eine reguläre Funktionseigenschaft (true) oder eine
        /// Bedienungseigenschaft (false) ist.
        /// </summary>
        public override bool IsActionProperty
        {
            // Always true, so this description classifies the property as an action property.
            get
            {
                // Fixed value. The description never changes its classification.
                return true;
            }
        }

        /// <summary>
        /// Erzeugt eine neue Instanz der Property. Die Creation-Parameter sind wie im Konstruktor dieser
        /// Prperty besschrieben.
        /// </summary>
        /// <param name="creationParameters">Explizite Erzeugungsparameter (ausschließlich eines vonnöten: das Datenpunkt-Hostobjekt
        /// dieser Eigenschaft).</param>
        /// <returns></returns>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Despite the parameter text, two entries are required: index 0 is the name (string)
            // and index 1 is the data point. Fewer entries throw IndexOutOfRangeException, and
            // wrong types throw InvalidCastException. The difference and target names get the
            // defaults "Inc" and "Output".
            return new IncDecActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }

        #endregion
    }
}
