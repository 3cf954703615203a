using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class IconIdStateMappingView: StateMappingViewBase<IconIdStateMapping>
	{
		/// <summary>
		/// Starts with no icon; GetStateMapping turns a missing icon into Id 0.
		/// </summary>
		private IconInfo? m_SelectedIconInfo = null!;

		public IconInfo? SelectedIconInfo
		{
			get => m_SelectedIconInfo;
			set => DoPropertyChange(ref m_SelectedIconInfo, nameof(SelectedIconInfo), value);
		}

		/// <summary>
		/// Reads the catalogue on every access, so the choices always follow IconManager.Current.
		/// </summary>
		public IEnumerable<IconInfo> IconInfos => IconManager.Current.IconInfos;

		/// <summary>
		///     Initialize a new instance of <see cref="IconIdStateMappingView" />
		/// </summary>
		public IconIdStateMappingView()
		{
		}

		/// <summary>
		///     Initializes this <see cref="IconIdStateMappingView" />
		///     from a <see cref="IconIdStateMapping" />
		/// </summary>
		/// <param name="stateMapping">
		///     the <see cref="IconIdStateMapping" />
		/// </param>
		/// <param name="mappingType">
		///     the <see cref="StateMappingType" /> of this <see cref="IconIdStateMappingView" />
		/// </param>
		/// <param name="orderIndex">
		///     the order index of this <see cref="IconIdStateMappingView" />
		/// </param>
		/// <param name="isUnknownValueVisible">
		///     whether the unknown state is visible
		/// </param>
		public override void InitializeView(IconIdStateMapping stateMapping, StateMappingType mappingType,
			int orderIndex = 0, bool isUnknownValueVisible = true)
		{
			// The base is initialised first so Value, mapping type and order index exist before
			// the icon is read.
			base.InitializeView(stateMapping, mappingType, orderIndex, isUnknownValueVisible);

			// With a null mapping no handler is added and no icon is chosen.
			if (stateMapping is null)
				return;

			// DisplayValue is re-raised whenever SelectedIconInfo changes, so the shown text stays
			// in step with the chosen icon.
			m_Subscriptions.Add(this.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(DisplayValue)),
				nameof(SelectedIconInfo)));

			// Set after the handler is added, so the first assignment already raises DisplayValue.
			SelectedIconInfo = IconManager.Current.GetIconInfo(stateMapping.IconId);
		}

		/// <summary>
		///     Gets a <see cref="IconIdStateMapping" /> from this <see cref="IconIdStateMappingView" />
		/// </summary>
		public override IconIdStateMapping GetStateMapping()
		{
			// A missing icon is written as IconId 0.
			return new IconIdStateMapping()
			{
				Value = Value,
				IconId = (uint)(SelectedIconInfo?.Id ?? 0),
				IsDefaultState = IsDefaultState,
			};
		}

		/// <summary>
		///     Creates a string representation of this <see cref="IconIdStateMappingView" />
		/// </summary>
		/// <returns>
		///     a string representation of this <see cref="IconIdStateMappingView" />
		/// </returns>
		public override string ToString()
		{
			return SH.Format("{0} → '{1}'", GetStateId(), SelectedIconInfo?.Name);
		}
	}
}
