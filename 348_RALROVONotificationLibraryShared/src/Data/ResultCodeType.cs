namespace RALROVO.NotificationLibrary.Shared.Data
{
    /// <summary>
    /// Codes are numbered with gaps: 0 to 4, then 10, then 100. Keep the numbers when adding
    /// members, because stored or sent values depend on them.
    /// </summary>
    public enum ResultCodeType
    {
        /// <summary>
        /// Действие прошло успешно
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Уже существует
        /// </summary>
        AlreadyExists = 1,

        /// <summary>
        /// Не существует
        /// </summary>
        NotExists = 2,

        /// <summary>
        /// Ошибка входных данных
        /// </summary>
        Validation = 3,

        /// <summary>
        /// Библиотека не проиниализирована вызовом Initialize(....)
        /// </summary>
        NotInitialized = 4,

        /// <summary>
        /// Некорретные данные, однако ранее сохранены объекты считаются верными и не затранут
        /// </summary>
        ValidationButValidObjectsRunning = 10,

        /// <summary>
        /// Ошибка выполнения действия
        /// </summary>
        Error = 100
    }
}
