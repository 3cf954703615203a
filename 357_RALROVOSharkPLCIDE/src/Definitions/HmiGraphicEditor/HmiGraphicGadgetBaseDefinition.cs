using System;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Definition of a graphic gadget type as the toolbox (gadget explorer) shows it and the editor
    /// creates it: name, toolbox group, icon, the type id its <see cref="GadgetBase"/> instances
    /// carry, and the view type that draws it.
    /// </summary>
    public class HmiGraphicGadgetBaseDefinition : IHmiGraphicGadgetDefinition, IHmiGadgetExplorerItem
    {
        public HmiGraphicGadgetBaseDefinition(string name, string category, Uri icon, string typeId, Type type)
        {
            Name = name;
            Category = category;
            Icon = icon;
            TypeId = typeId;
            Type = type;
        }

        public string Name { get; }

        public string Category { get; }

        public Uri Icon { get; }

        public string TypeId { get; }

        public Type Type { get; }
    }
}
