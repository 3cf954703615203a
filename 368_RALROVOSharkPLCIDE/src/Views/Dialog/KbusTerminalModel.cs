/*
 * View models let the dialog bind to detected terminals and their matching prototypes.
 * KbusTerminalsView wraps a KbusTerminals model and keeps an array of prototype views. That array
 * is rebuilt from the model's list each time FillCompatiblePrototypes runs. Import and
 * SelectedPrototype changes are mirrored onto the model. KbusCompatiblePrototypeView reads the
 * display name, version and status from the wrapped item's properties on every get.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public class KbusCompatiblePrototypeView
	{
		private Item m_WrappedItem;

		public string ModelDisplayName => DevicePrototypeProperties.ModelDisplayNameProperty.Get(m_WrappedItem);

		public CodeVersion Version => DevicePrototypeProperties.PrototypeVersionIdProperty.Get(m_WrappedItem);

		public LibraryElementStatus Status => DevicePrototypeProperties.StatusProperty.Get(m_WrappedItem);

		public Item WrappedItem
		{
			get
			{
				return m_WrappedItem;
			}
			set
			{
				m_WrappedItem = value;
			}
		}

		public KbusCompatiblePrototypeView(Item compatiblePrototype)
		{
			m_WrappedItem = compatiblePrototype;
		}
	}

	public class KbusTerminalsView : ModelViewModel<KbusTerminals>
	{
		private bool m_Import;

		private KbusCompatiblePrototypeView m_SelectedPrototype;

		private IEnumerable<KbusCompatiblePrototypeView> m_CompatiblePrototypesView = new KbusCompatiblePrototypeView[0];

		public bool Import
		{
			get
			{
				return m_Import;
			}
			set
			{
				// The stored value is forced to false when nothing is compatible; setting true on
				// a terminal with an empty list leaves false on both the view and the model.
				DoPropertyChange(ref m_Import, "Import", value && CanBeImported);
				base.WrappedItem.Import = value && CanBeImported;
			}
		}

		/// <summary>
		/// A null prototype list counts as empty.
		/// </summary>
		public bool CanBeImported => (WrappedItem.CompatiblePrototypes ?? Enumerable.Empty<Item>()).Any();

		public uint Position => WrappedItem.Position;

		public string TypeName
		{
			get
			{
				string text = WrappedItem.Type.PartNumberString;

				if (IncorrectAssignment)
				{
					// Appends the project's part number, or the "None" text when the project has
					// no type, after the detected part number.
					text += " " + SH.Format(GT._("(Solution: {0})"), WrappedItem.TypeAssignedInProject != null ? WrappedItem.TypeAssignedInProject.PartNumberString : GT._("None"));
				}

				return text;
			}
		}

		public bool IncorrectAssignment => WrappedItem.IncorrectAssignment;

		public IEnumerable<KbusCompatiblePrototypeView> CompatiblePrototypes => m_CompatiblePrototypesView;

		public KbusCompatiblePrototypeView SelectedPrototype
		{
			get
			{
				return m_SelectedPrototype;
			}
			set
			{
				m_SelectedPrototype = value;
				// A null selection clears the model's selection too.
				WrappedItem.SelectedPrototype = m_SelectedPrototype?.WrappedItem;
				RaisePropertyChanged("SelectedPrototype");
			}
		}

		public KbusTerminalsView(KbusTerminals terminal)
			: base("", terminal)
		{
			terminal.FillCompatiblePrototypes(true);
			m_CompatiblePrototypesView = (terminal.CompatiblePrototypes ?? Enumerable.Empty<Item>()).Select((Item x) => new KbusCompatiblePrototypeView(x)).ToArray();
			// The selection is matched by reference; the model's getter falls back to its last
			// compatible prototype when none was chosen.
			m_SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault((KbusCompatiblePrototypeView x) => x.WrappedItem == terminal.SelectedPrototype);
		}

		public void FillCompatiblePrototypes(bool useOnlyReleaseStatus)
		{
			if (WrappedItem != null)
			{
				WrappedItem.FillCompatiblePrototypes(useOnlyReleaseStatus);
				m_CompatiblePrototypesView = (WrappedItem.CompatiblePrototypes ?? Enumerable.Empty<Item>()).Select((Item x) => new KbusCompatiblePrototypeView(x)).ToArray();
				RaisePropertyChanged("CompatiblePrototypes");
				// Goes through the property setter so the model is updated as well; if the old
				// prototype is missing from the new list, null is written, and the model later
				// falls back to its last prototype.
				SelectedPrototype = m_CompatiblePrototypesView.FirstOrDefault((KbusCompatiblePrototypeView x) => x.WrappedItem == WrappedItem.SelectedPrototype);
				RaisePropertyChanged("CanBeImported");
				// Import is cleared when the new filter leaves no compatible prototype.
				if (!CanBeImported)
				{
					Import = false;
				}
			}
		}
	}
}
