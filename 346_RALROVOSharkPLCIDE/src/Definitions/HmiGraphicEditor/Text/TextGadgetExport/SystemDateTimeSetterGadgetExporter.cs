/*
 * Exports an editable date/time gadget for a text menu, so the clock value can be set from the
 * display. Construction picks the link exactly as the indicator exporter does: the device clock
 * link singleton for entries without a Fixed parent template, otherwise the gadget's
 * SystemDateTimeConnection property. The resulting LinkedVariable is built with an extra true
 * argument that the indicator does not pass. GetHmiData and LinkedVariables share it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel.Gadgets;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{

    /// <summary>
    /// Exports <see cref="DateTime" /> gadget
    /// </summary>
    public class SystemDateTimeSetterGadgetExporter : TextGadgetExporterBase, ILinkedVariables
    {
        /// <summary>
        /// Backing variable for <see cref="SystemDateTimeSetterGadgetExporter" />.
        /// </summary>
        private LinkedVariable m_ConnectionVariable;

        #region [ctor]

        /// <summary>
        /// Creates instance of <see cref="SystemDateTimeSetterGadgetExporter" />
        /// </summary>
        /// <param name="entry">Menu entry</param>
        /// <param name="exportHandler">Export handler</param>
        public SystemDateTimeSetterGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler)
            : base(entry, exportHandler)
        {
            HmiLinkBase connectionPath;
            // A null parent template falls into the first branch, so an entry without a template
            // always binds to the device clock link.
            if (entry.ParentTemplate == null || entry.ParentTemplate.TemplateType != HmiTemplateType.Fixed)
            {
                connectionPath = DeviceRTCLink.Instance;
            }
            else
            {
                connectionPath = HmiTextGadgetProperties.SystemDateTimeConnection.Get(Gadget);
            }
            // When a Fixed template's gadget has no connection configured, m_ConnectionVariable
            // stays null and no reference is exported.
            if (connectionPath != null)
            {
                m_ConnectionVariable = new LinkedVariable(HmiTextGadgetProperties.SystemDateTimeConnection, connectionPath, true);
            }
        }
        #endregion [ctor]

        /// <summary>
        /// Gets the a generated HMI data item.
        /// </summary>
        /// <returns>A generated HMi data item</returns>
        public override LcdMenuGadget GetHmiData()
        {
            HmiData.MenuModel.Gadgets.DateTime result = new HmiData.MenuModel.Gadgets.DateTime();
            if (m_ConnectionVariable != null)
            {
                result.ConnectionReference = m_ConnectionVariable.Uri;
            }
            // True lets the display edit the value; apart from this flag, the output is the same
            // as the indicator exporter's.
            result.Editable = true;
            return result;
        }
        #region [ILinkedVariables Members]

        /// <summary>
        /// Gets the linked variables.
        /// </summary>
        /// <value>The linked variables.</value>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                // Empty sequence when no link was resolved in the constructor.
                if (m_ConnectionVariable != null)
                {
                    yield return m_ConnectionVariable;
                }
            }
        }
        #endregion [ILinkedVariables Members]

    }
}
