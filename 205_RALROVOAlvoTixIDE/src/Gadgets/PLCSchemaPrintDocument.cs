using System.Windows.Forms;
using System.Drawing.Printing;

using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Print wrapper for one schema; the constructor stores nothing, so Document and LayoutInfo
    /// always return null here.
    /// </summary>
    class PLCSchemaPrintDocument : ISchemaPrintDocument
    {
        #region Интерфейс ISchemaPrintDocument

        private PLCSchemaDocument m_Document = null;
        public PLCSchemaDocument Document
        {
            get { return m_Document; }
        }

        private PLCSchemaPrintLayoutData m_LayoutInfo = null;
        public PLCSchemaPrintLayoutData LayoutInfo
        {
            get { return m_LayoutInfo; }
        }

        public PLCSchemaPrintDocument(PLCSchemaDocument doc)
        {
        }

        #endregion
    }
}
