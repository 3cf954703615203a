namespace RALROVO.Core.Rest.Validation
{
    /// <summary>
    /// Rozhrani pro validovatelne objekty.
    /// </summary>
    public interface IRalrovoValidatable
    {
        /// <summary>
        /// Registruje validacni pravidla pro dany typ (dle jeho vnitrnich vlastnosti)
        /// </summary>
        /// <param name="ctx">Validacni kontext</param>
        void RegisterValidators(RalrovoValidationContext ctx);

        /// <summary>
        /// Provede validaci dle registrovanych pravidel. Celkova validace probihne i na dalsich objektech typu <see cref="IRalrovoValidatable"/>, 
        /// ktere jsou vlastnostmi tohoto objektu.
        /// </summary>
        /// <param name="ctx">Validacni kontext</param>
        void Validate(RalrovoValidationContext ctx);
    }
}
