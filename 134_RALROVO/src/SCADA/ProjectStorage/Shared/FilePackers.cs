using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace RALROVO.SCADA.ProjectStorage.Shared
{
    #region General enums

    /// <summary>
    /// Type of packer, that process the file for transfering with "Pull" protocol (for read operations)
    /// Файлы запаковываются одним из возможных способов перед передачей методом Pull,
    /// метод запаковки определяется клиентом при пераче параметров метода Read
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FilePacker
    {
        /// <summary>
        /// Do not compress or verify the file
        /// Сжатие отсутствует, действий с файлом не производится
        /// </summary>
        None = 0,

        /// <summary>
        /// This packer is used when the server passes the file to the client, the server will be compress and hash the file, and the client will unpack it
        /// Пакер вызывается сервером, файл компрессируется и хэшируется, посылается клиенту, клиент его декомпрессирует
        /// </summary>
        Server,

        /// <summary>
        /// This packer is used when the client passes the file to the server, the client will be compress and hash the file, and the server will unpack it
        /// Пакер вызывается клиентом, файл компрессируется и хэшируется и посылается на сервер. сервер его декомпрессирует После распакови архива идет проверка hashes (сравнение двух хэшей файла)
        /// </summary>
        Client
    }

    /// <summary>
    /// Method of compression
    /// Метод компрессии файла
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FilePackerAlg
    {
        /// <summary>
        /// Do not compress the file
        /// Сжатия файла не производится
        /// </summary>
        None = 0,

        /// <summary>
        /// Deflate compression
        /// Компрессия Deflate
        /// </summary>
        Deflate,

        /// <summary>
        /// GZip compression
        /// Компрессия GZip
        /// </summary>
        GZip,
    }
    #endregion

    #region Work with files

    /// <summary>
    /// Type of file operation
    /// Вид операции с файлом
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileOperationType
    {
        /// <summary>
        /// Add or update file
        /// Добавление (обновление) файла
        /// </summary>
        Add = 0,

        /// <summary>
        /// Delete file
        /// Удаление файла
        /// </summary>
        Delete,

        /// <summary>
        /// Delete file permanently
        /// Удаление файла окончательное
        /// </summary>
        Vacuum,

        /// <summary>
        /// Rename file
        /// Переименование файла
        /// </summary>
        Rename,

        /// <summary>
        /// Recover file
        /// Восстановление файла
        /// </summary>
        Recover
    }
    #endregion
}
