namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Реализация простого, "истинного" результата фильтра данных <see cref="DataFilter"/>.
    /// Обычно, его используют в случае отсутствия набора значимых результатов работы фильтра <see cref="DataFilter"/>.
    /// <para>
    /// See <see cref="ISuitabilityResult"/> for more information.
    /// </para>
    /// </summary>
    public struct SimpleTrueSuitabilityResult : ISuitabilityResult
    {
        /// <summary>
        /// Ссылочный идентификатор (ссылка на возможный идентификатор <see cref="DataFilter"/>).
        /// </summary>
        public int? ReferenceId { get; private set; }

        /// <summary>
        /// Конструктор типа.
        /// </summary>
        /// <param name="referenceId">Ссылочный идентификатор (ссылка на возможный идентификатор <see cref="DataFilter"/>).
        /// </param>
        public SimpleTrueSuitabilityResult(int? referenceId)
        {
            // A null referenceId leaves the result without a filter id, and FilteredDataPoints.Add
            // then records no reference for it.
            ReferenceId = referenceId;
        }
    } 
}
