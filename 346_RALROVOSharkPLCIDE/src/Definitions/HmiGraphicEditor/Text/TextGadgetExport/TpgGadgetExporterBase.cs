/*
 * Base for text gadgets that watch a process value through the gadget's Link property. The
 * constructor turns that one link path into a family of linked variables. These are the main
 * variable, arrays of value, output and default-value links derived by HmiExportConstants, and an
 * optional exceptions link. They are stored in protected fields so derived exporters can read
 * them, and the LinkedVariables property hands them out in a fixed order. Derived classes supply
 * GetHmiData and may override LinkedVariables.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport
{
    /// <summary>
    /// Base exporter for all gadgets that observes process values
    /// </summary>
    public abstract class TpgGadgetExporterBase : TextGadgetExporterBase, ILinkedVariables
    {
        #region [ctor]

        /// <summary>
        /// Backing variable for <see cref="LinkedVariables"/> property.
        /// </summary>
        protected LinkedVariable m_TpgVariable;

        /// <summary>
        /// Backing variable for <see cref="LinkedVariables"/> property.
        /// </summary>
        protected LinkedVariable m_ExceptionsVariable;

        /// <summary>
        /// Backing variable for <see cref="LinkedVariables"/> property.
        /// </summary>
        protected LinkedVariable[] m_TpgValueVariable;

        /// <summary>
        /// Backing variable for <see cref="LinkedVariables"/> property.
        /// </summary>
        protected LinkedVariable[] m_OutVariable;

        /// <summary>
        /// Backing variable for <see cref="LinkedVariables"/> property.
        /// </summary>
        protected LinkedVariable[] m_DefaultValueVariable;

        /// <summary>
        /// Creates instance of <see cref="TpgGadgetExporterBase"/>
        /// </summary>
        /// <param name="entry">Menu entry</param>
        /// <param name="exportHandler">Export handler</param>
        public TpgGadgetExporterBase(HmiTextMenuEntry entry, ITextGadgetExportHandler exportHandler)
            : base(entry, exportHandler)
        {
            var gadget = this.Gadget;
            var variablePath = HmiTextGadgetProperties.Link.Get(gadget);
            // Without a Link, every field stays null and LinkedVariables yields nothing, so
            // derived code reading these fields should expect null.
            if (variablePath != null)
            {
                // Only the main variable is built without the true flag that each derived link
                // below passes.
                m_TpgVariable = new LinkedVariable(HmiTextGadgetProperties.Link, variablePath);
                m_TpgValueVariable = HmiExportConstants.CreateTpgValueVariableLinks(variablePath).Select(l => new LinkedVariable(HmiTextGadgetProperties.TpgValueLinkProperty, l, true)).ToArray();
                // The exceptions path is checked for null before use, unlike the derived link
                // arrays.
                var exceptionPath = HmiExportConstants.CreateTpgExceptionsVariablePath(variablePath);
                if (exceptionPath != null)
                {
                    m_ExceptionsVariable = new LinkedVariable(HmiTextGadgetProperties.TpgExceptionsLinkProperty, exceptionPath, true);
                }
                m_OutVariable = HmiExportConstants.CreateTpgOutVariableLinks(variablePath).Select(l => new LinkedVariable(HmiTextGadgetProperties.TpgOutputLinkProperty, l, true)).ToArray();
                m_DefaultValueVariable = HmiExportConstants.CreateTpgDefaultValueVariableLinks(variablePath).Select(l => new LinkedVariable(HmiTextGadgetProperties.TpgDefaultValueLinkProperty, l, true)).ToArray();
            }
        }
        #endregion [ctor]

        #region [ILinkedVariables Members]

        /// <summary>
        /// Gets the linked variables.
        /// </summary>
        /// <value>The linked variables.</value>
        public virtual IEnumerable<LinkedVariable> LinkedVariables
        {
            // Order is main variable, value links, exceptions link, output links, default-value
            // links. Each null field is skipped, so a gadget with no exceptions path still yields
            // the other groups back to back.
            get
            {
                if (m_TpgVariable != null)
                {
                    yield return m_TpgVariable;
                }
                if (m_TpgValueVariable != null)
                {
                    foreach (var item in m_TpgValueVariable)
                    {
                        yield return item;
                    }
                }
                // The exceptions link sits between the value and output groups, not at the end.
                if (m_ExceptionsVariable != null)
                {
                    yield return m_ExceptionsVariable;
                }
                if (m_OutVariable != null)
                {
                    foreach (var item in m_OutVariable)
                    {
                        yield return item;
                    }
                }
                if (m_DefaultValueVariable != null)
                {
                    foreach (var item in m_DefaultValueVariable)
                    {
                        yield return item;
                    }
                }
            }
        }
        #endregion [ILinkedVariables Members]
    }
}
