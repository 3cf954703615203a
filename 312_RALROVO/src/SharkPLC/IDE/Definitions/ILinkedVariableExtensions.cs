/*
 * Null-tolerant helpers over ILinkedVariable: one reads the path preview of its HMI link, and the
 * other hands out its offset data and reports whether that data is usable.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class ILinkedVariableExtensions
    {
        public static string GetVariablePath(this ILinkedVariable linkedVariable)
        {
            if (linkedVariable == null)
                return null;

            var link = linkedVariable.HmiLinkBase;

            if (link == null)
                return null;

            return link.PathPreview;
        }

        /// <summary>
        /// Returns true only when offset data exists and IsCorrect is set. offsetData still
        /// receives whatever the variable holds, including an incorrect instance.
        /// </summary>
        public static bool GetOffsetDataSafe(this ILinkedVariable linkedVariable, out HmiOffsetData offsetData)
        {
            if (linkedVariable == null)
            {
                offsetData = null;
                return false;
            }
            else
            {
                offsetData = linkedVariable.OffsetData;
                return offsetData != null && offsetData.IsCorrect;
            }
        }

    }
}
