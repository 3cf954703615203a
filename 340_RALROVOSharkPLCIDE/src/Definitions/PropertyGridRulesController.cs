/*
 * Adds a property-grid rule for controller items. The ItemDefinition and Definition attributes tie
 * the static field to the controller item type, and SimplePropertyGridPart.CreateHide builds a
 * part from a predicate over each controller and property.
 */
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.PropertyGridOld;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Settings;
using RALROVO.SharkPLC.IDE.View.PropertyGrid;
using RALROVO.SharkPLC.IDE.View.PropertyGrid.EditorControl;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	using ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.SharkPLC.Compiler.C3DBG;
    using PropertyGrid = SharkPLC.IDE.View.PropertyGrid;
    using Controls = SharkPLC.IDE.Controls;

    static class PropertyGridRulesController
	{
        //Hide the persistent variable id map of a controller
        [ItemDefinition]
        [Definition(CmxNames.Item.Controller)]
        static SimplePropertyGridPart m_ConnectionTypeRules = SimplePropertyGridPart.CreateHide((controller, property) =>
            property == CompilationProperties.PersistentVariableIdMapProperty);
    }
}
