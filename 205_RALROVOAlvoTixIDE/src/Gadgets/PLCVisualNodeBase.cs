using System.Xml;

using Northwoods.Go;

using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Node counterpart of PLCVisualObjectBase, with the same print or screen look, parent schema
    /// and grid rules.
    /// </summary>
    public abstract class PLCVisualNodeBase : GoNode, IPLCVisualBase
    {
        /// <summary>
        /// Same value as the other bases, so a handler sees one code for a visual state change
        /// whatever the object kind.
        /// </summary>
        public const int ChangedVisualState = 11000;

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
                // Null when the node is not in a document or the document is not a schema
                // document.
                return this.Document as PLCSchemaDocument;
            }
        }

        #endregion

        /// <summary>
        /// Сетка
        /// </summary>
        public virtual Grid ActualGrid
        {
            get
            {
                // Null when the node has no parent schema document.
                Grid grid = null;
                PLCSchemaDocument doc = ParentSchemaDocument;
                if (doc != null)
                    grid = doc.ActualGrid;

                return grid;
            }
        }
    }
}
