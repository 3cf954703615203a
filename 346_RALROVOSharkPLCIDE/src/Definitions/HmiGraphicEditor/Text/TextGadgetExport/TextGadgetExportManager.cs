using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{

    /// <summary>
    /// Provides text gadget exporter creation
    /// </summary>
    public class TextGadgetExportManager
    {
        /// <summary>
        /// Lazy with thread safety gives one shared manager, composed on first use of Current.
        /// </summary>
        private static readonly Lazy<TextGadgetExportManager> m_Current = new Lazy<TextGadgetExportManager>(() => { return new TextGadgetExportManager(); }, true);

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <value>The current.</value>
        public static TextGadgetExportManager Current
        {
            get
            {
                return m_Current.Value;
            }
        }

        [ImportMany]
        private Lazy<TextGadgetExportRegistration>[] m_GadgetExporters;

        #region [ctor]

        /// <summary>
        /// Prevents a default instance of the <see cref="TextGadgetExportManager"/> class from being created. 
        /// </summary>
        private TextGadgetExportManager()
        {
            // MEF fills the exporter registrations here; TryCreateExporter depends on this having
            // run.
            GlobalContext.Container.ComposeParts(this);
        }
        #endregion [ctor]

        /// <summary>
        /// Tries to create exporter for the specified menu entry
        /// </summary>
        /// <param name="entry">The menu entry for which the UI element should be generated</param>
        /// <param name="exportHandler">The export handler.</param>
        /// <param name="exporter">Export info instance containing the generated UI elements, if succeeded, else <b>null</b></param>
        /// <returns><b>True</b> if export succeeded, else <b>false</b></returns>
        public bool TryCreateExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler, out TextGadgetExporterBase exporter)
        {
            exporter = null;

            if (entry == null)
            {
                return false;
            }
            var textGadget = entry.Gadget;
            if (textGadget == null)
            {
                return false;
            }
            var gadgetType = textGadget.GetType();
            foreach (var registration in m_GadgetExporters)
            {
                // Matching is on the exact runtime type, so a subclass of a registered gadget type
                // finds no exporter.
                if (gadgetType.Equals(registration.Value.GadgetType))
                {
                    // The first matching registration wins. The exporter type must have a
                    // constructor taking the entry and the handler; if the created object is not a
                    // TextGadgetExporterBase, exporter is null while the method still returns
                    // true.
                    exporter = Activator.CreateInstance(registration.Value.ExporterType, new object[] { entry, exportHandler }) as TextGadgetExporterBase;
                    return true;
                }
            }

            // False covers a null entry, a null gadget and an unregistered gadget type alike.
            return false;
        }
    }
}
