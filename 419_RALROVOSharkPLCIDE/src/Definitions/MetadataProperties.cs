using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions {
	/// <summary>
	/// Contains all property definitions related to metadata.
	/// </summary>
	public static class MetadataProperties {
		/// <summary>
		/// This delegate returns true if the target is an item of the specified type id.
		/// </summary>
		private static readonly Func<object, object, bool> m_IsOfType =
			(target, typeid) => typeid is string && target.IsItem<object>((string) typeid);

		/// <summary>
		/// This delegate returns true if the target property is a property with name that starts with the specified type id,
		/// which is supposed to be a property name.
		/// </summary>
		private static readonly Func<object, object, bool> m_SimilarProperty =
			(target, typeid) => target is PropertyDefinitionBase && typeid is string && ((PropertyDefinitionBase) target).Name.StartsWith((string) typeid);

		/// <summary>
		/// Specifies the display name of an item. This is mainly used for the tree view.
		/// If this property is defined for a certain type it overrides the name proeprty on that item.
		/// In case the property definition is defined during design time (<see cref="MetadataDefinition" />) the
		/// actual value can additionally be type dependent.
		/// If this is not defined on an item the name property of an item is used instead.
		/// Having this metadata property the actual name property of an item is only used for reference purposes, which makes
		/// it possible to even use spaces inside an item name.
		/// </summary>
		public static readonly PropertyDefinitionBase<string> DisplayName = MetadataBaseProperties.DisplayName;

		/// <summary>
		/// Retrieves the display name of an item from the metadata of its type, falling back to the item name.
		/// Configuration items show their item name unless their parent is a deploy item.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		public static readonly PropertyDefinitionBase<string> m_DisplayName = PropertyDefinitions.OverrideGet(DisplayName, x =>
		{
			// Configuration items are handled before the general fallback because their display
			// depends on where they sit in the tree, not only on their type.
			if (x.IsItem<object>("configuration"))
			{
				// Outside a deploy item a configuration shows its plain item name, so type
				// metadata never renames it there. The cast assumes every item reaching this
				// getter is an Item with a parent.
				if (!((Item) x).Parent.IsItem<ApplicationModel.Data.TreeModel>("deploy"))
				{
					// The item name is returned even when a display name is defined for the
					// configuration type.
					return ItemProperties.NameProperty.Get(x);
				}

				// Under a deploy item the type metadata is used, falling back to the item name
				// when no display name is defined for the type.
				return x.GetValue(DisplayName, m_IsOfType) ?? ItemProperties.NameProperty.Get(x);
			}

			// The type-dependent display name wins when present; otherwise the item name is used,
			// so ordinary items always get some text.
			return x.GetValue(DisplayName, m_IsOfType) ?? ItemProperties.NameProperty.Get(x);
		});

		/// <summary>
		/// Specifies a function, which generates the display name of an item dynamically depending on the object.
		/// This is an alternative to the <see cref="DisplayName" />.
		/// </summary>
		public static readonly PropertyDefinitionBase<Func<object, string>> DisplayNameGenerator =
			MetadataBaseProperties.DisplayNameGenerator;

		/// <summary>
		/// Specifies a hint string to the user. This is displayed in the property view if the item is selected.
		/// The field can either contain a string or an IReadOnlyDispatcher to dynamically retrieve the hint string.
		/// This is useful when the property is relative to the actual selection in some way (eg. when selecting a method).
		/// </summary>
		public static readonly PropertyDefinitionBase<string> Hint = MetadataBaseProperties.Hint;

		/// <summary>
		/// Specifies that the item should be ignored for the user interface.
		/// This only effects the <see cref="RALROVO.SharkPLC.Editor.Views.TreeView.TreeViewPart" />.
		/// The item will still be displayed in the property view if it is selected.
		/// If an item is hidden because its parent is hidden, the items children will also be hidden.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> HideInGui = MetadataBaseProperties.HideInGui;

		/// <summary>
		/// Specifies the level, the item is displayed in the property view as a type name.
		/// This is a value increased by one is displayed as a property name of the item, instead of its type.
		/// All values lower than 1 are displayed as normal. If the value is increased by 2, 3 ...
		/// the property name is displayed at level 2, 3 ....
		/// </summary>
		public static readonly PropertyDefinitionBase<int> PropertyGridOrder = MetadataBaseProperties.PropertyGridOrder;

		/// <summary>
		/// This property signals the item should be hidden in the <see cref="RALROVO.SharkPLC.Editor.Views.PropertyView.PropertyViewPart" />.
		/// Despite that alle children of this item are also implicitly hidden in the property grid. The items itself
		/// are still shown in the property view if the parent of the item is selected.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> HideInPropertyGrid = MetadataBaseProperties.HideInPropertyGrid;

		/// <summary>
		/// Specifies that this item should be skipped in the property grid. This hides all parent properties.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> SkipInPropertyGrid = MetadataBaseProperties.SkipInPropertyGrid;

		/// <summary>
		/// When set to true, the item within the <see cref="RALROVO.SharkPLC.Editor.Views.PropertyView.PropertyViewPart" /> cannot be
		/// modified by the user, but can only be displayed.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> ReadOnlyInPropertyGrid = MetadataBaseProperties.ReadOnlyInPropertyGrid;

		/// <summary>
		/// The first icon used for representing the item visually within the user interface.
		/// Most of the time this icon is used within the <see cref="RALROVO.SharkPLC.Editor.Views.TreeView.TreeViewPart" />.
		/// The icon can either be a reference to a resource image or any other instance that will be displayed as an image.
		/// </summary>
		public static readonly PropertyDefinitionBase<object> Icon0 = MetadataBaseProperties.Icon0;

		/// <summary>
		/// Retrieves the first icon of an item from the metadata of its type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly PropertyDefinitionBase<object> m_ItemIcon0 = PropertyDefinitions.OverrideGet(Icon0,
			x => x.GetValue(Icon0, m_IsOfType));

		/// <summary>
		/// The second icon used for representing the item visually within the user interface.
		/// This icon is for example used by the <see cref="RALROVO.SharkPLC.Editor.Views.TreeView.TreeElementGoToDialog" />.
		/// The icon can either be a reference to a resource image or any other instance, as long as the right icon retriever is
		/// registered.
		/// </summary>
		public static readonly PropertyDefinitionBase<object> Icon1 = MetadataBaseProperties.Icon1;

		/// <summary>
		/// Retrieves the second icon of an item from the metadata of its type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly PropertyDefinitionBase<object> m_ItemIcon1 = PropertyDefinitions.OverrideGet(Icon1,
			x => x.GetValue(Icon1, m_IsOfType));

		/// <summary>
		/// When this property is set to true, the expanded state of the property view is initially collapsed.
		/// The value is only used initially.
		/// For global purpose, defining this metadata property on an <see cref="RALROVO.SharkPLC.Editor.Common.InputDictionary" />
		/// is also supported.
		/// The items are processed recursively.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> PropertyGridGroupInitiallyCollapsed =
			MetadataBaseProperties.PropertyGridGroupInitiallyCollapsed;

		/// <summary>
		/// Items can specify a path, where they are supposed to be displayed within the property view control.
		/// The path is basically a list of strings, generated with an <see cref="RALROVO.SharkPLC.Editor.Common.PathInstructions" />.
		/// When this property is not defined for an item the item is displayed within the default group within the property view.
		/// If this property is not available on a item, it is looked up in the parents of the item.
		/// For global reasons the property is also lookuped at <see cref="RALROVO.SharkPLC.Editor.Common.InputDictionary" />. The
		/// items are processed recursively.
		/// </summary>
		public static readonly SimplePropertyDefinition<PropertyPath> PropertyGridGroupPath = MetadataBaseProperties.PropertyGridGroupPath;

		/// <summary>
		/// This property is used to sort properties which are part of one category.
		/// The order how items are sorted is instable.
		/// If no order value is specified the items are sorted implicitly by name instead.
		/// </summary>
		public static readonly SimplePropertyDefinition<int> PropertyGridGroupOrder = MetadataBaseProperties.PropertyGridGroupOrder;

		/// <summary>
		/// This property can only be used together with <see cref="PropertyGridGroupPath" />, which triggers the creation
		/// of a new node within the property grid. By setting the value of this property the name of this property is
		/// overridden.
		/// </summary>
		public static readonly SimplePropertyDefinition<string> PropertyGridGroupName = MetadataBaseProperties.PropertyGridGroupName;

		/// <summary>
		/// Specifies a sequence of types (in shorted form, as <see cref="CodeObject.ShortName" />) which are available for the property.
		/// If the user changes the type of the property value, it looks up the configured type container to determine the
		/// types it can select from. Therefore a list of selectable type in shorted form can be defined using this property.
		/// This property supports <see cref="InputDictionary" />.
		/// </summary>
		public static readonly PropertyDefinitionBase<IEnumerable<string>> AvailableTypeIds = MetadataBaseProperties.AvailableTypeIds;

		/// <summary>
		/// Declares the content of a property writable when in prototype mode.
		/// </summary>
		public static readonly PropertyDefinitionBase<bool> IsWritableWhenPrototyped = MetadataBaseProperties.IsWritableWhenPrototyped;

		/// <summary>
		/// Hide the property when prototype mode is not actually enabled.
		/// </summary>
		public static readonly PropertyDefinitionBase<bool> IsHiddenWhenPrototyped = MetadataBaseProperties.IsHiddenWhenPrototyped;

		/// <summary>
		/// Declares a property definition writable while remote debugging.
		/// The value is also looked up for property definitions whose name starts with the given property name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		public static readonly PropertyDefinitionBase<bool> IsWritableDuringRemoteDebug = PropertyDefinitions
			.DefineSimple("Metadata.IsWritableDuringRemoteDebug", false,
				x => x.GetValue(IsWritableDuringRemoteDebug) || x.GetValue(IsWritableDuringRemoteDebug, m_SimilarProperty),
				PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This metadata is a property definition for an item signals the file extesion the item is supposed to be stored in.
		/// Whether the value is optional depends on the context/use case.
		/// For normal items (<see cref="Item" />) the property is optional, since every document has its own file
		/// extension.
		/// However when the document serializer writes a dependency between the items, the value is mandatory, since
		/// a document might have any file extension.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		public static readonly PropertyDefinitionBase<string> DocumentFileExtension = PropertyDefinitions.DefineSimple("Metadata.DocumentExtension", (string) null,
			x => x.GetValue(DocumentFileExtension, m_IsOfType),
			PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This interesting property signal that an item can be used as child of a task.
		/// Therefore when a task wants to show a configuration item of that task this item can be shown as
		/// standalone item.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		public static readonly PropertyDefinitionBase<StandalonePartMetadata[]> StandaloneParts = PropertyDefinitions.DefineSimple("Metadata.StandaloneParts", (StandalonePartMetadata[]) null,
			x => x.GetAllValues(StandaloneParts, m_IsOfType).SelectMany(arr => arr).ToArray(),
			PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This metadata specifies, that a certain record property is not a part the real xml file.
		/// This can also be used for content. The property is then not serialized in the part. Instead the instance or the content
		/// will then be imported or exported.
		/// </summary>
		public static readonly PropertyDefinitionBase<bool> DontExportProperty = MetadataBaseProperties.DontExportProperty;

		/// <summary>
		/// When this metadata property is defined on record property definition, where the record or the content itself is guaranteed to be non-null,
		/// this can be used to export an instance through the part a property is defined for.
		/// Which means, the record itself is not passed to the output, but its instantiated part.
		/// That is necessary to prevent cyclic dependencies.
		/// </summary>
		public static readonly PropertyDefinitionBase<bool> ExportThroughInstanceProperty = MetadataBaseProperties.ExportThroughInstanceProperty;

		/// <summary>
		/// Specifies the weight of an item to be determined to be a dominant item.
		/// </summary>
		public static readonly SimplePropertyDefinition<int> WeightProperty = MetadataBaseProperties.WeightProperty;

		/// <summary>
		/// The item specifies the default value for item weight.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly PropertyDefinitionBase<int> m_WeightProperty = PropertyDefinitions.Override(WeightProperty, 0,
			x => x.GetValue(WeightProperty, m_IsOfType));

		/// <summary>
		/// When this property is set to true, the respective item can also be edited within the property view.
		/// Values assigned to this property are also inherited by child items.
		/// </summary>
		public static readonly SimplePropertyDefinition<bool> EditableInPropertyGrid = MetadataBaseProperties.EditableInPropertyGrid;

		/// <summary>
		/// This property is used to determine the commad categories an <see cref="RALROVO.SharkPLC.Editor.Commands.CommandHandler" />
		/// belongs to.
		/// This is used by the <see cref="RALROVO.SharkPLC.Editor.Commands.CommandManager" /> to determine whether two
		/// commands block each other.
		/// </summary>
		public static readonly SimplePropertyDefinition<IEnumerable<string>> CommandCategories = MetadataBaseProperties.CommandCategories;

		/// <summary>
		/// This property is used to define the command collisions: the command categories that a command as categorized by
		/// <see cref="CommandCategories" /> are blocked from executing by other categories.
		/// This permits the program to block a certain command category from executing because another command from a different
		/// category is executing.
		/// </summary>
		public static readonly SimplePropertyDefinition<IEnumerable<string>> CommandConflictingCategories = MetadataBaseProperties.CommandConflictingCategories;

		/// <summary>
		/// This complex property definition combines multiple filters assigned to a type.
		/// This is used by the <see cref="RALROVO.SharkPLC.Editor.Filter.FilterManager" /> to determine the work objects of
		/// a <see cref="RALROVO.SharkPLC.Editor.Filter.ContentFilter" />.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		public static readonly SimplePropertyDefinition<IEnumerable<FilterBase>> Filter = new SimplePropertyDefinition<IEnumerable<FilterBase>>(
			"Metadata.Filter", null, x => x.GetAllValues(Filter).SelectMany(arr => arr).ToArray(),
			flags: PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This complex property definition combines multiple sort contents assigned to a type.
		/// This is used by the <see cref="RALROVO.SharkPLC.Editor.Sort.SortManager" /> to determine the work objects of
		/// a <see cref="RALROVO.SharkPLC.Editor.Sort.ContentSort" />.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		public static readonly SimplePropertyDefinition<IEnumerable<SortBase>> Sort = new SimplePropertyDefinition<IEnumerable<SortBase>>(
			"Metadata.Sort", null, x => x.GetAllValues(Sort).SelectMany(arr => arr).ToArray(),
			flags: PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This property definition is used to combine result string generators.
		/// These generators describe how a general result string for a task can be generated.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		public static readonly PropertyDefinitionBase<TaskResultTranslations> ResultStringGenerator = PropertyDefinitions.DefineSimple("Metadata.ResultStringGenerator", (TaskResultTranslations) null,
			x => TaskResultTranslations.Combine(x.GetAllValues(ResultStringGenerator)),
			PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// This property contains all key strings, which are valid to use in child tree paths.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		public static readonly SimplePropertyDefinition<HashSet<string>> ValidChildKeys = new SimplePropertyDefinition<HashSet<string>>(
			"Metadata.Rules.ValidChildKeys", null, x => new HashSet<string>(x.GetAllValues(ValidChildKeys, m_IsOfType).SelectMany(arr => arr)),
			flags: PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// Defines the help path to which is used when the user requests for a condesc help or the context menu item showing help is available.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		public static readonly SimplePropertyDefinition<string> HelpPath = new SimplePropertyDefinition<string>(
			"Metadata.HelpPath", null, x => x.GetValue(HelpPath),
			flags: PropertyFlags.NoEditorNoEvents);

		/// <summary>
		/// Retrieves the help path of an item from the metadata of its type.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		private static readonly PropertyDefinitionBase<string> m_HelpPath = PropertyDefinitions.OverrideGet(HelpPath,
			x => x.GetValue(HelpPath, m_IsOfType));

		/// <summary>
		/// Retrieves the help path of a resolved reference from the library metadata of the referenced element,
		/// or of the type of a referenced variable.
		/// A trailing part separator (';') is removed. If the path contains no part separator, the full name of the
		/// element without version is appended, with '.' replaced by '\'.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(DeferredReference))]
		private static readonly PropertyDefinitionBase<string> HelpPath_libref = new GetPropertyDefinition<string>(HelpPath, x =>
		{
			// The definition is registered for DeferredReference only, so the cast is expected to
			// succeed; any other target would make the next line throw.
			var deferredRef = x as DeferredReference;

			// Unresolved references have no element to read library metadata from, so they get no
			// help path.
			if (deferredRef.IsResolved)
			{
				// By default the help comes from the referenced element itself.
				var type = deferredRef.Element;

				// For a variable the help of its declared type is shown instead of help for the
				// variable, since the library metadata is looked up per type.
				if (deferredRef.Element is RALROVO.SharkPLC.Compiler.STLib.Variable)
				{
					// A variable whose type is not set ends up with a null type here, which the
					// next check turns into no help path.
					type = ((RALROVO.SharkPLC.Compiler.STLib.Variable) deferredRef.Element).Type;
				}

				// Without a type there is nothing to look up in the library, so null is returned
				// rather than calling members on it.
				if (type == null)
				{
					return null;
				}

				// The library may have no metadata for this type, in which case the
				// null-conditional below yields a null help path.
				var metadata = LibraryManager.Current.TryGetMetadataFor(type.GetRef());
				var helpPath = metadata?.Get(LibraryModel.MetadataProperties.HelpPath);

				// An empty help path counts as no help path, which also keeps Last() below from
				// throwing on an empty string.
				if (helpPath == "")
				{
					helpPath = null;
				}

				// Only a real path is normalised; null passes through unchanged and means no help
				// is available.
				if (helpPath != null)
				{
					// Trimming comes first so that a separator followed by whitespace is still
					// seen as the trailing character.
					helpPath = helpPath.Trim();
					// Only one trailing ';' is removed. Example: "lib.chm;" becomes "lib.chm". A
					// path that is only whitespace trims to empty, and Last() would then throw.
					helpPath = helpPath.Last() == ';' ? helpPath.Substring(0, helpPath.Length - 1) : helpPath;

					// auto-complete the path.
					if (!helpPath.Contains(';'))
					{
						// Example: "lib.chm" for a type named A.B.C becomes "lib.chm;A\B\C". A
						// path that already names a part is kept as given.
						helpPath += ";" + type.GetFullNameNoVersion().Replace('.', '\\');
					}
				}

				// This is null when no metadata or help path was found.
				return helpPath;
			}

			// Reached only for references that are not resolved.
			return null;
		});

		/// <summary>
		/// This delegate returns the order to be displayed in the property view when <see cref="PropertyGridOrder" /> is not defined
		/// on an item.
		/// The delegate can return a negative value.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Item))]
		public static readonly PropertyDefinitionBase<Func<object, int>> PropertyGridOrderGenerator = MetadataBaseProperties.PropertyGridOrderGenerator;
	}
}
