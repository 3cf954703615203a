/*
 * Declares two context-menu entries, Show Preview and Export Definition, under the CM_Specific
 * path. Each is bound to the SolutionItemCommandsHmi command of the same name and gated by
 * MenuPredicates.AllTerminal. The entries live in static fields, so the empty constructor plays no
 * part in them.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Diagnostics.CodeAnalysis;


using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Definitions.Menu
{
    public class ContextMenuItem
    {
        public ContextMenuItem()
        {

        }
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_ShowPreview_MenuItem
            = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "02 Show Preview"), null,
                              SolutionItemCommandsHmi.ShowPreview,GT._("Show Preview"), null,"",
                              MenuPredicates.AllTerminal);


        /// <summary>
        /// Same path root, null arguments, empty string and predicate as Show Preview; only the
        /// key, command and label differ.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_ExportDefinition_MenuItem
            = MenuPart.Define(MenuPath.Create(BaseMenuPaths.CM_Specific, "03 Export Definition"), null,
                              SolutionItemCommandsHmi.ExportDefinition, GT._("Export Definition"), null,"",
                              MenuPredicates.AllTerminal);

    }
}
