/*
 * Builds property-grid entries and rules for diagram nodes, and routes variable-related properties
 * through the node's variable model. Temporary properties expose parameter settings, the retain
 * flag and the name, and metadata fields give them display names and ordering. The name setter
 * either runs a refactor or renames the node directly, depending on what kind of variable the node
 * declares. The entry generator resolves every selected node to a variable model and stores the
 * wrapped properties in a per-thread set. The two rule generators then check that set to supply
 * rules, either through the variable model or as wrapping rules that swap the undo context.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Plugins;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.BuildEngine.CppBuildModel;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BlockDefinitionModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CmnViews;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.FbdEditor.View;
using RALROVO.SharkPLC.IDE.Plugins;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.DocumentEditor;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.ImageParser.FbdModel;
using System;
using System.Collections.Generic;
using System.Linq;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
  static class PropertyGridRulesFbdProperties
  {
	/// <summary>
	/// The settings getter returns this array for every node, so the list starts and stays empty
	/// unless the array is replaced.
	/// </summary>
	static ParameterSetting[] m_PSettings = new ParameterSetting[0];
	/// <summary>
	/// Parameters Settings.
	/// </summary>
	public static readonly PropertyDefinitionBase<IEnumerable<ParameterSetting>> SettingsProperty = new TemporaryPropertyDefinition<IEnumerable<ParameterSetting>, FbdNode>("FbdEditor.Node.Settings", n => m_PSettings, (n, value) => { }, null);
	/// <summary>
	/// Retain.
	/// </summary>
	public static readonly PropertyDefinitionBase<bool> RetainProperty = new TemporaryPropertyDefinition<bool, FbdNode>("FbdEditor.Node.Settings.Retain",
	  node => node.FieldDef.Persistency == Variable.Persistency.Retain,
	  (node, value) =>
		node.ProcessEqualFields((fd, _value) => { fd.Persistency = _value; }, value
		  ? Variable.Persistency.Retain
		  : Variable.Persistency.Auto), null);
	/// <summary>
	/// Name.
	/// </summary>
	public static readonly PropertyDefinitionBase<string> NameProperty = new TemporaryPropertyDefinition<string, FbdNode>("FbdEditor.Node.Name",
	  node => node.GetDisplayName(),
	  (node, value) => {
		// For a global variable, a name that already has more than one part is used as it is.
		// Otherwise it is qualified with the variable's escaped namespace, so "Speed" in namespace
		// "Motors" becomes "Motors.$Speed$". With an empty namespace the value passes through
		// unchanged.
		if (node.GetIsGlobal())
		{
		  string[] parsed = Compiler.Compiler.ParseName(value);
		  string namespace_ = node.VariableRef.GetNamespaceEscaped();
		  new VariableRefactorChunk()
		  {
			Original = node.VariableRef,
			FullName = parsed.Length > 1 ? value : string.IsNullOrEmpty(namespace_) ? value : $"{namespace_}.${parsed[0]}$"
		  }.InvokeIfCan(RefactorCommands.Refactor);
		}
		else if (node.GetDeclaresLocalOrIo())
		{
		  bool setupName = true;
		  // A count above one means the diagram has another field with this identifier, for
		  // example a block instance and a variable node that share the name.
		  if (FbdEditorCommandImpl.GetFieldNames(node.Graph).Select(s => s.AsIdentifier()).Where(f => f.Equals(node.NameIdentifier)).Count() > 1)
		  {
			bool? warningResult = null;
			FbdNode firstFbdBlock = null;
			// When the edited node is not a block call, the first block call with the same
			// identifier is looked up, and the user is warned before anything is renamed. Any
			// result other than confirmation aborts the edit.
			if (node.Call == null)
			{
			  firstFbdBlock = node.Graph.Nodes.OfType<FbdNode>().Where(n => n.Call != null && n.NameIdentifier.Equals(node.NameIdentifier)).FirstOrDefault();
			  warningResult = MessageBox.Show(SH.Format(GT._("Current schema contains multiple items with name \"{0}\". FUPLA box instance will be renamed prior to variables."), node.NameIdentifier.OptEscapedValue), GT._("Warning"), MessageBoxButton.OK);
			  if (warningResult != true)
				return;
			}
			else
			  firstFbdBlock = node;
			// If a block with the shared name exists, only its identifier changes and the refactor
			// below is skipped.
			if (firstFbdBlock != null)
			{
			  setupName = false;
			  firstFbdBlock.NameIdentifier = value.AsIdentifier(true);
			}
		  }
		  // Renames the local or IO variable through a refactor from its full escaped name in the
		  // project module to the code-unit name plus ".$value$". Nodes that are neither global
		  // nor local or IO just get their identifier set directly.
		  if (setupName)
			new VariableRefactorChunk()
			{
			  Original = LibraryElementReference.Create(node.GetFullNameEscaped(), node.Project.Get(CompilationProperties.ModuleNameProperty)),
			  FullName = $"{node.GetCodeUnitFullNameEscaped()}.${value}$"
			}.InvokeIfCan(RefactorCommands.Refactor);
		}
		else
		  node.NameIdentifier = value.AsIdentifier(true);
	  }, null);
  }

  static class PropertyGridRulesFbdPropertiesMetadata
  {
	/// <summary>
	/// This entry is keyed by a property name string rather than a property definition object.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_InitialValuePropertyMetadata = MetadataDefinition.Create("Temporary.Value.ST", MetadataProperties.DisplayName, GT._("Initial Value"));
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_RetainPropertyMetadata = MetadataDefinition.Create(PropertyGridRulesFbdProperties.RetainProperty, MetadataProperties.DisplayName, GT._("Retain"));
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_SettingsPropertyMetadata = MetadataDefinition.Create(PropertyGridRulesFbdProperties.SettingsProperty, MetadataProperties.DisplayName, GT._("Parameters Settings"));
	/// <summary>
	/// The order of -10 places the name ahead of entries with a higher order, and the hint is set
	/// to an empty string.
	/// </summary>
	[ItemDefinition]
	[Definition(typeof(PropertyDefinitionBase))]
	static readonly MetadataDefinition m_NamePropertyMetadata = MetadataDefinition.Create(PropertyGridRulesFbdProperties.NameProperty,
	  MetadataProperties.DisplayName, GT._("Name"),
	  MetadataProperties.Hint, "",
	  MetadataProperties.PropertyGridOrder, -10);
  }

  class VariableInstancePropertyProxyManagerFbdEditor : PropertyGridRulesProxyManagerBase<VariableModel, FbdNode>
  {
	#region Singleton
	/// <summary>
	/// The instance is created lazily on first access, and creation is thread-safe.
	/// </summary>
	static readonly Lazy<VariableInstancePropertyProxyManagerFbdEditor> m_Current = new Lazy<VariableInstancePropertyProxyManagerFbdEditor>(() => new VariableInstancePropertyProxyManagerFbdEditor(), true);

	/// <summary>
	/// Gets active instance of the service in current application context.
	/// </summary>
	public static VariableInstancePropertyProxyManagerFbdEditor Current { get { return m_Current.Value; } }

	/// <summary>
	/// Default constructor.
	/// </summary>
	public VariableInstancePropertyProxyManagerFbdEditor()
	  : base("VariableInstanceProperties")
	{
	}
	#endregion

	/// <summary>
	/// Walks from the node to its variable model reference, then to the model, then to the
	/// Variable. The model is returned only for global variables or variables whose parent is a
	/// Program. Any null step or other kind of variable yields null, which keeps the node from
	/// being proxied.
	/// </summary>
	protected override VariableModel ResolveTargetImpl(FbdNode source)
	{
	  if (source != null)
	  {
		var variableModelReference = source.GetVariableModel(null);
		if (variableModelReference != null)
		{
		  var variableModel = variableModelReference.Element;
		  if (variableModel != null)
		  {
			var variable = variableModel.Variable as Variable;
			if (variable != null)
			{
			  if( variable.VarKind== Variable.Kind.Global || variable.ParentElement is Program  )
				return variableModel;
			}
		  }
		}
	  }
	  return null;
	}

	/// <summary>
	/// Supplies TranslateDocumentContext so the wrapped rules can swap the variable-browser context
	/// for the edited node.
	/// </summary>
	internal SimplePropertyGridRules CreateWrappingRules<T>( PropertyDefinitionBase<T> prop )
	{
	  return base.CreateWrappingRules(prop, TranslateDocumentContext);
	}

	/// <summary>
	/// Uses the first unwrapped target that is a node with a non-null context and returns the
	/// override's disposable. It returns null when there are no targets or none qualifies.
	/// </summary>
	IDisposable TranslateDocumentContext(object target)
	{
	  object[] targets;
	  if (SimplePropertyGrid.UnwrapTarget(target) is var _targets && _targets != null && _targets.Length > 0)
		targets = _targets;
	  else
		return null;
	  for (var i = 0; i < targets.Length; i++)
	  {
		if (targets[i] is FbdNode fbdNode)
		{
		  if (fbdNode.GetContext() is var context && context != null)
		  {
			return VariableBrowserUndoHelpers.OverrideVariableBrowserContext(context, true);
		  }
		}
	  }
	  return null;
	}
  }

  public static class PropertyGridRulesVariableModelFbdEditor
  {
	/// <summary>
	/// For collected or handled properties, the node is resolved to its variable model and rules
	/// are generated against that model with the manager's generators, keeping the first item of
	/// the result. Nodes that do not resolve get empty rules.
	/// </summary>
	class GeneratorProxyGenerator : SimplePropertyGridRulesGenerator
	{
	  protected override SimplePropertyGridRules GenerateRulesFor<T>( PropertyDefinitionBase<T> prop, object targetSource, object target )
	  {
		if (m_Properties != null && m_Properties.Contains(prop) || VariableInstancePropertyProxyManagerFbdEditor.Current.IsHandled(prop))
		{
		  var svm = VariableInstancePropertyProxyManagerFbdEditor.Current.ResolveTarget(target as FbdNode);
		  if (svm != null)
		  {
			return GenerateRulesFor(VariableInstancePropertyProxyManagerFbdEditor.Current.RulesGenerators, prop,svm, svm).Item1;
		  }
		}
		return EmptyRules<T>();
	  }
	}
	/// <summary>
	/// For a proxy property, the handled check uses its source property. The wrapping rules get
	/// priority -110.
	/// </summary>
	class ProxyWrappingGenerator : SimplePropertyGridRulesGenerator
	{
	  protected override SimplePropertyGridRules GenerateRulesFor<T>( PropertyDefinitionBase<T> prop, object targetSource, object target )
	  {
		if (m_Properties != null && m_Properties.Contains(prop) || VariableInstancePropertyProxyManagerFbdEditor.Current.IsHandled(prop is IProxyProperty p ? p.SourceProperty : prop))
		{
		  var result = VariableInstancePropertyProxyManagerFbdEditor.Current.CreateWrappingRules(prop);
		  result.Priority = -110;
		  return result;
		}
		return EmptyRules<T>();
	  }
	}
	/// <summary>
	/// The entry generator fills this set and both rule generators read it. Because it is per
	/// thread, a lookup only sees entries built earlier on the same thread, and otherwise only
	/// IsHandled decides.
	/// </summary>
	[ThreadStatic]
	static HashSet<PropertyDefinitionBase> m_Properties;

	[ItemDefinition]
	[Definition(typeof(FbdNode))]
	static SimplePropertyGridPart m_GeneratorProxyRules = new GeneratorProxyGenerator();

	[ItemDefinition]
	[Definition(typeof(FbdNode))]
	static SimplePropertyGridPart m_ProxyWrappingRules = new ProxyWrappingGenerator();

	[ItemDefinition]
	[Definition(typeof(FbdNode))]
	static SimplePropertyGridPart m_FbdEditorEntries = SimplePropertyGridEntryGenerator.Create((targetsource, targets) =>
	{
	  // Every target must be a node that resolves to a variable model. The first target that does
	  // not resolve stops the loop, and empty properties are returned.
	  if (targets.Length > 0 && targets[0] is FbdNode)
	  {
		var areAllValid = true;
		var targetModels = new VariableModel[targets.Length];
		for (var i = 0; i < targets.Length; i++)
		{
		  if (targets[i] is FbdNode node)
			targetModels[i] = VariableInstancePropertyProxyManagerFbdEditor.Current.ResolveTarget(node);
		  if (targetModels[i] == null)
		  {
			areAllValid = false;
			break;
		  }
		}
		if (areAllValid)
		{
		  // The same set is cleared and reused on each call, so a previously returned result is
		  // overwritten by the next call on this thread.
		  if (m_Properties == null)
			m_Properties = new HashSet<PropertyDefinitionBase>();
		  else
			m_Properties.Clear();
		  foreach (var entryGenerator in VariableInstancePropertyProxyManagerFbdEditor.Current.EntryGenerators)
		  {
			// Entries are generated for the variable models and then wrapped by the manager, so
			// the grid shows proxy properties on the nodes.
			m_Properties.AddRange(entryGenerator.GenerateEntriesFor(targetsource, targetModels).Select(VariableInstancePropertyProxyManagerFbdEditor.Current.WrapProperty));
		  }
		  return m_Properties;
		}
	  }
	  return VariablePropertyManager.EmptyProperties;
	});
  }
}
