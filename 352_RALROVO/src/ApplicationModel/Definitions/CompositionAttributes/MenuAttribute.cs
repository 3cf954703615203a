using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    /// <summary>
    /// Exports a menu part definition for the menu MenuType names; the base module adds it to
    /// the main, context or ribbon menu.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class MenuAttribute : ExportAttribute
    {
        public MenuAttribute()
            : base(typeof(MenuPartDefinition))
        {
        }

        public MenuAttribute(MenuType menuType)
            : this()
        {
            MenuType = menuType;
        }

        public MenuType MenuType { get; set; }
    }
}
