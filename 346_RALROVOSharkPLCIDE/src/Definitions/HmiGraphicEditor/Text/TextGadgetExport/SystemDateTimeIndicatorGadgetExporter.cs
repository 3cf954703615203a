/*
 * Exports a read-only date/time gadget for a text menu, bound to a clock variable. The constructor
 * chooses the clock link once. It uses the device clock link singleton unless the entry belongs to
 * a Fixed template; in that case it uses the gadget's own SystemDateTimeConnection property. The
 * chosen link is kept in m_ConnectionVariable, which both GetHmiData and LinkedVariables read, so
 * the exported gadget's connection reference and the reported linked variables stay in step.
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
    public class SystemDateTimeIndicatorGadgetExporter : TextGadgetExporterBase, ILinkedVariables
    {
        /// <summary>
        /// Backing variable for <see cref="SystemDateTimeIndicatorGadgetExporter" />.
        /// </summary>
        private LinkedVariable m_ConnectionVariable;

        #region [ctor]

        /// <summary>
        /// Creates instance of <see cref="SystemDateTimeIndicatorGadgetExporter" />
        /// </summary>
        /// <param name="entry">Menu entry</param>
        /// <param name="exportHandler">Export handler</param>
        public SystemDateTimeIndicatorGadgetExporter(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler)
            : base(entry, exportHandler)
        {
            HmiLinkBase connectionVariablePath;
            // A missing parent template is treated like a non-Fixed one, so only a Fixed template
            // lets the user-configured connection take effect.
            if (entry.ParentTemplate == null || entry.ParentTemplate.TemplateType != HmiTemplateType.Fixed)
            {
                connectionVariablePath = DeviceRTCLink.Instance;
            }
            else
            {
                connectionVariablePath = HmiTextGadgetProperties.SystemDateTimeConnection.Get(Gadget);
            }
            // The gadget property can yield null; then no variable is created and the exported
            // gadget carries no connection reference.
            if (connectionVariablePath != null)
            {
                m_ConnectionVariable = new LinkedVariable(HmiTextGadgetProperties.SystemDateTimeConnection, connectionVariablePath);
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
            // Marks the gadget as display-only; the setter exporter builds the same gadget with
            // true here.
            result.Editable = false;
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
                // Yields zero or one variable, matching whether GetHmiData set a connection
                // reference.
                if (m_ConnectionVariable != null)
                {
                    yield return m_ConnectionVariable;
                }
            }
        }
        #endregion [ILinkedVariables Members]

    }
}
