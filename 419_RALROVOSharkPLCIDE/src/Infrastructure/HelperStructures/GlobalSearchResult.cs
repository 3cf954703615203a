using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures
{
    /// <summary>
    /// Класс, хранящий информацию об одном из найденных совпадений в окне "Глобальный поиск": результат поиска. 
    /// Содержит информацию: о совпадении запроса поиска, месте совпадения (документе, проекте), и т.д.
    /// </summary>
    public class GlobalSearchResult
    {
        /// <summary>
        /// Указывает тип охвата решения или проекта в строке поиска.
        /// </summary>
        public string ScopeTypeText;

        /// <summary>
        /// Указывает путь совпадения: путь к документу, к программному объекту внутри документа.
        /// </summary>
        public string Path;

        /// <summary>
        /// Указывает имя объекта в котором было обнаружено совпадение.
        /// </summary>
        public string SourceObjectName;

        /// <summary>
        /// Указывает тип объекта в котором было обнаружено совпадение.
        /// </summary>
        public string SourceObjectType;

        /// <summary>
        /// Указывает объект в котором было обнаружено совпадение.
        /// </summary>
        public object SourceObject;

        /// <summary>
        /// Указывает документ, вкладку, в которой было обнаружено совпадение.
        /// </summary>
        public Item SourceItem;

        /// <summary>
        /// Являет собой экземпляр класса GlobalSearchResult.
        /// </summary>
        public GlobalSearchResult()
        {
        }
    }
}
