using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures
{
    /// <summary>
    /// Класс структура, описывающая параметры глобального поиска в окне "Глобальный поиск". Содержит информацию:
    /// о запросе поиска, месте поиска, параметрах поиска.
    /// </summary>
    public class GlobalSearchInfo
    {
        /// <summary>
        /// Указывает запрос поиска.
        /// </summary>
        public string Text;

        /// <summary>
        /// Указывает место поиска.
        /// </summary>
        public ScopeType Scope;

        /// <summary>
        /// Указывает, учитывать ли регистр букв при поиске.
        /// </summary>
        public bool MatchCase;

        /// <summary>
        /// Указывает, учитывать ли совпадения, ограниченные одним словом при поиске.
        /// </summary>
        public bool WholeWord;

        /// <summary>
        /// Являет собой экземпляр класса GlobalSearchInfo.
        /// </summary>
        public GlobalSearchInfo()
        {
        }

        /// <summary>
        /// Область распространения поиска.
        /// </summary>
        public enum ScopeType
        {
            /// <summary>
            /// Указывает, что поиск должен производиться во всём решении.
            /// </summary>
            Solution,

            /// <summary>
            /// Указывает, что поиск должен производиться в открытом проекте.
            /// </summary>
            CurrentProject
        }

        /// <summary>
        /// Unlike the fields above, this field and IsBackgroundSearch carry no meaning stated here.
        /// They are only plain settings passed along with the search.
        /// </summary>
        public string RegularExpression;

        public bool IsBackgroundSearch;
    }
}
