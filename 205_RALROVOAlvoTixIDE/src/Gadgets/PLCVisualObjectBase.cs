using System.Xml;

using Northwoods.Go;

using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Common base for diagram objects: XML persistence, print or screen look, owning schema and
    /// grid.
    /// </summary>
    public abstract class PLCVisualObjectBase : GoObject, IPLCVisualBase
    {
        /// <summary>
        /// Этот флаг м.б. установлен только, когда будет осуществлен вывод на печать
        /// </summary>
        protected bool Printing = false;

        #region Визуальный объект

        public abstract void SaveToXML(XmlWriter p_xml_writer);
        public abstract void LoadFromXML(XmlReader reader, double fileVersion);
        /// <summary>
        /// Takes the object off its layer or group, as the wires do.
        /// </summary>
        public virtual void RemoveFromDocument()
        {
            this.Remove();
        }

        #endregion

        /// <summary>
        /// Визуальные атрибуты, которые используются для формирования внешнего вида объекта
        /// </summary>
        public PLCSchemaVisualAttributes ActualSchemaVisualAttributes
        {
            get
            {
                PLCSchemaVisualAttributes attribs = null;
                // Print and screen look come from separate user settings, chosen by the Printing
                // flag.
                if (Printing)
                    attribs = MainForm.UserSettings.FUPLAPrintVisualAttributes;
                else
                    attribs = MainForm.UserSettings.FUPLAVisualAttributes;

                return attribs;
            }
        }

        /// <summary>
        /// Схема, являющаяся родительской для объекта
        /// </summary>
        public PLCSchemaDocument ParentSchemaDocument
        {
            get
            {
                // Null when the object is not in a document or the document is not a schema
                // document.
                return this.Document as PLCSchemaDocument;
            }
        }

        /// <summary>
        /// Change code for visual state; here it is a mutable static, while the other bases use a
        /// constant of the same value.
        /// </summary>
        public static int ChangedVisualState = 11000;

        /// <summary>
        /// Сетка
        /// </summary>
        public virtual Grid ActualGrid
        {
            get
            {
                // Null when the object has no parent schema document.
                Grid grid = null;
                PLCSchemaDocument doc = ParentSchemaDocument;
                if (doc != null)
                    grid = doc.ActualGrid;

                return grid;
            }
        }
    }
}
