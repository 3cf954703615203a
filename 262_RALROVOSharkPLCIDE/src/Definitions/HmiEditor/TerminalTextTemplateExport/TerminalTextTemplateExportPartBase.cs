using System;
using System.Text;
using System.Xml.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor.TerminalTextTemplateExport
{
    /// <summary>
    /// Serializes a single <see cref="IHmiTextGadget"/> into the terminal text export format.
    /// </summary>
    public abstract class TerminalTextTemplateExportPartBase
        : IHmiTemplateExportPart
    {
        #region namepaces

        /// <summary>
        /// static namespace for xmlns:
        /// </summary>
        protected static readonly XNamespace XmlnsSpace = HmiTextTemplateLcdMenuExporter.XmlnsSpace;

        /// <summary>
        /// static namespace for xmlns:
        /// </summary>
        protected static readonly XNamespace RalrovoHmiSpace = HmiTextTemplateLcdMenuExporter.RalrovoHmiSpace;

        /// <summary>
        /// static namespace for xmlns:
        /// </summary>
        protected static readonly XNamespace RalrovoIdSpace = HmiTextTemplateLcdMenuExporter.RalrovoIdSpace;

        #endregion

        /// <summary>
        /// Generates text output for the gadget <paramref name="targetGadget"/> using the data
        /// provided by <paramref name="parent"/>.
        /// </summary>
        /// <param name="targetGadget">
        /// The gadget to be processed.
        /// </param>
        /// <param name="parent">
        /// The <see cref="TerminalTextTemplateExporter"/> providing information about declared connections,
        /// variables, interface, etc...
        /// </param>
        /// <returns>
        /// The text that represents the serialized gadget.
        /// </returns>
        public abstract StringBuilder ProcessGadget(IHmiTextGadget targetGadget, TerminalTextTemplateExporter parent);

        /// <inheritdoc />
        object IHmiTemplateExportPart.ProcessGadget(IHmiGadget targetGadget, IHmiTemplateExporter parent)
        {
            // The explicit interface entry point only dispatches when both the gadget and the
            // exporter have the text-terminal types; any other pairing yields null instead of
            // throwing, so callers must treat null as "not handled by this part".
            if (targetGadget is IHmiTextGadget && parent is TerminalTextTemplateExporter)
            {
                return ProcessGadget(targetGadget as IHmiTextGadget, parent as TerminalTextTemplateExporter);
            }
            return null;
        }


        #region helpermethods

        /// <summary>
        /// Helper to write variable references into the output
        /// </summary>
        protected virtual bool Write_Connection(StringBuilder builder, IHmiTextGadget targetGadget,
                                                PropertyDefinitionBase<HmiLinkBase> linkProperty,
                                                TerminalTextTemplateExporter parent)
        {
            // Checked before the lookup because the connection query and the unknown-connection
            // registration both go through parent.
            if (parent == null)
                throw new ArgumentNullException("parent");
            HmiLinkBase link = linkProperty.Get(targetGadget);
            int conId;
            ItemReference staticContainer;
            // A null result means the link could not be resolved; staticContainer is still passed
            // on so the exporter can report where the unresolved reference came from.
            if (null == parent.GetConnection(link, out conId, out staticContainer))
            {
                parent.RegisterUnknownConnection(targetGadget, linkProperty, staticContainer);
                // Nothing is written for an unresolved link, so the output then lacks this field;
                // callers can use the false result to react.
                return false;
            }
            Write_Text(builder, conId);
            return true;
        }

        /// <summary>
        /// Helper to write simple non-xml or predefined data
        /// </summary>
        protected virtual void Write_Text(StringBuilder builder, object val)
        {
            if (val == null)
                val = String.Empty;
            // Every value is written with a leading comma, so fields are comma-separated and the
            // first field of a gadget also starts with a comma. A null value becomes an empty
            // field, e.g. ",".
            builder.AppendFormat(",{0}", val.ToString());
        }

        protected virtual void Write_StringValue(StringBuilder builder, IHmiTextGadget gadget, TerminalTextTemplateExporter parent, 
                                                 PropertyDefinitionBase<string> sourceProperty)
        {
            // A missing property definition writes nothing at all, not even an empty field, which
            // shifts any following fields.
            if(sourceProperty == null)
                return;
            var stringValue = sourceProperty.Get(gadget);
            var normalized = parent.NormalizeString(stringValue);
            // An empty field is still written when the normalized text is null, so the field count
            // stays stable.
            Write_Text(builder, normalized ?? String.Empty);
        }

        protected virtual void Write_ValueStatesMapping(StringBuilder builder, IHmiTextGadget gadget, TerminalTextTemplateExporter parent, 
                                                        PropertyDefinitionBase<StateMappings> sourceProperty)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");
            if(sourceProperty == null)
                throw new ArgumentNullException("sourceProperty");
            var stateMapping = sourceProperty.Get(gadget);
            // A null or empty mapping writes nothing; each entry otherwise adds two fields, value
            // then text, e.g. ",1,On,0,Off".
            if(stateMapping == null || stateMapping.Count == 0)
                return;


            foreach (var kvp in stateMapping)
            {
                string normalized = parent.NormalizeString(kvp.Text);
                builder.AppendFormat(",{0}", kvp.Value);
                builder.AppendFormat(",{0}", normalized);
            }
        }

        #endregion
    }
}
