using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    /// <summary>
    /// Popisek k propertě typu AlarmPointValue.
    /// </summary>
    internal class AlarmPointRt2CommunicationValuePropertyDescription : DPPropertyDescription
    {
        #region Create

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public AlarmPointRt2CommunicationValuePropertyDescription()
            : base("AlarmPoint RT 2 Comm Variable")
        {
        }
        #endregion

        /// <summary>
        /// Zdali je vlastnost akční.
        /// </summary>
        public override bool IsActionProperty
        {
            get { return false; }
        }

        /// <summary>
        /// Vytvoreni nove instance property.
        /// 
        /// Toto je spojeni designtime z runtimem. Z designtimu nam k dispozici jsou 
        /// parametry pridavani properties z stromu, jako DatovyBod, DataProvider a viz PropertyAdderParams.
        /// Ze scadien jsou pak predavana tato data do tohoto rozhrani.
        /// Jejich pocet a typ je odlisny podle toho odkud se property vytvari.
        /// O tom zda bude mit logicky smysl jsem se nestaral a je to spise cesta jak rychle propojit DesginStudio s RUNTIMem.
        /// </summary>
        /// <param name="creationParameters"></param>
        /// <returns></returns>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // creationParameters[0] must be the name string and [1] the DataPoint. Any other shape
            // throws a cast or index exception.
            return new AlarmPointRt2CommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}
