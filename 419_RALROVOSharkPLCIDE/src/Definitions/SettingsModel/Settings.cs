/*
 * Holds the IDE's user settings. The culture name lives in its own field, while every other
 * setting is stored through a SolutionSettingsProperties definition on this instance and announced
 * by its wrapper property. Update copies another Settings object into this one by walking all
 * registered property definitions. ReadFrom and WriteTo persist only the culture name, as an
 * attribute, and fall back to the default culture when the attribute is absent.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.SettingsModel
{
	[SerializationGuid("4E577719-F4D0-4359-A7B9-2944EB0C13F6")]
	public class Settings : PropertyChangedNotifierBase, IRalrovoSerializable
	{
		public const string XML_NAMESPACE = "http://dev.jalmedor.eu/SharkIDE";
		public const string XML_ATTRIBUTE_cultureName = "cultureName";
		public const string XML_ATTRIBUTE_solutionLocation = "solutionLocation";
		public const string XML_NODE_settings = "settings";
		/// <summary>
		/// Used both by the constructor and as the fallback in ReadFrom when the culture attribute
		/// is missing.
		/// </summary>
		public static readonly string DEFAULTVALUE_cultureName = "en-US";

		private string m_CultureName;

		public string CultureName
		{
			get { return m_CultureName; }
			// Unlike the other settings this one is kept in a field, so Update assigns it directly
			// rather than through its definition loop.
			set { DoPropertyChange(ref m_CultureName, "CultureName", value); }
		}

		public bool EnableFilteringInSolutionExplorer
		{
			get { return SolutionSettingsProperties.EnableFilteringInSolutionExplorer.Get(this); }
			// Each wrapper writes through its property definition and then raises PropertyChanged
			// on every set, with the wrapper's own property name.
			set { SolutionSettingsProperties.EnableFilteringInSolutionExplorer.Set(this, value); RaisePropertyChanged("EnableFilteringInSolutionExplorer"); }
		}

		public bool SaveLayoutOnExit
		{
			get { return SolutionSettingsProperties.SaveLayoutOnExit.Get(this); }
			set { SolutionSettingsProperties.SaveLayoutOnExit.Set(this, value); RaisePropertyChanged("SaveLayoutOnExit"); }
		}

		public bool ShowDebugValuesInStEditor
		{
			get { return SolutionSettingsProperties.ShowDebugValuesInStEditor.Get(this); }
			set { SolutionSettingsProperties.ShowDebugValuesInStEditor.Set(this, value); RaisePropertyChanged("ShowDebugValuesInStEditor"); }
		}

		public bool ForceCaseInCompletionData
		{
			get { return SolutionSettingsProperties.ForceCaseInCompletionDataInStEditor.Get(this); }
			// The definition is ForceCaseInCompletionDataInStEditor, but the notification uses
			// this property's own name, ForceCaseInCompletionData.
			set { SolutionSettingsProperties.ForceCaseInCompletionDataInStEditor.Set(this, value); RaisePropertyChanged("ForceCaseInCompletionData"); }
		}

		public string ColorThemeName
		{
			get { return SolutionSettingsProperties.ColorThemeName.Get(this); }
			set { SolutionSettingsProperties.ColorThemeName.Set(this, value); RaisePropertyChanged("ColorThemeName"); }
		}

		public int HmiGraphicEditorMoveStep
		{
			get { return SolutionSettingsProperties.HmiGraphicEditorMoveStep.Get(this); }
			set { SolutionSettingsProperties.HmiGraphicEditorMoveStep.Set(this, value); RaisePropertyChanged("HmiGraphicEditorMoveStep"); }
		}

		public bool DeployBuildDialogExpanded
		{
			get { return SolutionSettingsProperties.DeployBuildDialogExpanded.Get(this); }
			set { SolutionSettingsProperties.DeployBuildDialogExpanded.Set(this, value); RaisePropertyChanged("DeployBuildDialogExpanded"); }
		}

		public bool UserCommitContainFilters
		{
			get { return SolutionSettingsProperties.UserCommitContainFilters.Get(this); }
			set { SolutionSettingsProperties.UserCommitContainFilters.Set(this, value); RaisePropertyChanged("UserCommitContainFilters"); }
		}

		public bool PropertyGridCategoryAutoExpansion
		{
			get { return SolutionSettingsProperties.PropertyGridCategoryAutoExpansion.Get(this); }
			set { SolutionSettingsProperties.PropertyGridCategoryAutoExpansion.Set(this, value); RaisePropertyChanged("PropertyGridCategoryAutoExpansion"); }
		}


		/// <summary>
		/// Copies settings from another instance: the culture name always, then each registered
		/// property that is copyable, writable and defined for the source.
		/// </summary>
		public void Update(Settings settings)
		{
			CultureName = settings.CultureName;
			
			foreach (PropertyDefinitionBase prop in DefinitionManager.Current.Properties)
			{
				if (!prop.IsCopyable || prop.IsReadonly || !prop.IsDefinedFor(settings))
					continue;

				// A property is copied unless both sides still hold its default. If the source is
				// at default and this one holds a changed value, the default is copied back; if
				// both are at default, nothing is done.
				if (!prop.HasDefaultValue(settings) || !prop.HasDefaultValue(this))
				{
					// The last solution location is never overwritten by Update, even when the two
					// values differ.
					if (prop.Equals(SolutionSettingsProperties.LastSolutionLocation))
						continue;

					object value = prop.Get(settings);
					// Values implementing ICloneable are passed through Clone() before being set,
					// instead of handing this object the source's own instance.
					var cloneable = value as System.ICloneable;
					value = (cloneable != null) ? cloneable.Clone() : value;
					prop.Set(this, value);
				}
			}
		}

		public Settings()
		{
			InitializeDefaultValues();
		}

		private void InitializeDefaultValues()
		{
			CultureName = DEFAULTVALUE_cultureName;
		}

		#region IRalrovoSerializable Members

		public string DefaultName
		{
			get { return XML_NODE_settings; }
		}

		/// <summary>
		/// Only the culture name is read; the definition-backed settings are not restored here.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			CultureName = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_cultureName, DEFAULTVALUE_cultureName);
		}

		public System.Guid TypeId
		{
			// The lookup uses GetType(), so for a subclass it reads the subclass's attribute
			// rather than this class's.
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_cultureName, CultureName);
		}

		#endregion
	}
}
