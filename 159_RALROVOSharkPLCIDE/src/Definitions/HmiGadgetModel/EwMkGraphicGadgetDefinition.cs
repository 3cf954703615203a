/*
 * Adds to a graphic gadget definition a conversion delegate that turns an editor gadget and its
 * display-template export parameters into an EmbeddedWizard MK gadget.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGadgetModel
{
    public class EwMkGraphicGadgetDefinition : HmiGraphicGadgetDefinition
    {
        /// <summary>
        /// Set once in the constructor; the private setter lets callers invoke the delegate but not
        /// replace it.
        /// </summary>
        public Func<GadgetBase, EwMkDisplayTemplateExportParameters, RALROVO.HmiData.EmbeddedWizard.MK.GadgetBase> EwMkExport { get; private set; }

	    public EwMkGraphicGadgetDefinition(string name, string category, Uri icon, string typeId, Type type,
                                           Func<GadgetBase, EwMkDisplayTemplateExportParameters, RALROVO.HmiData.EmbeddedWizard.MK.GadgetBase> ewMkExport)
            : base(name, category, icon, typeId, type)
        {
            EwMkExport = ewMkExport;
        }
    }
}
