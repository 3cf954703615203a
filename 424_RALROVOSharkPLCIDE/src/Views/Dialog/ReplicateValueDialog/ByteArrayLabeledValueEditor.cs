/*
 * Provides one value editor for a byte-array section, showing the parent's Data either as a typed
 * value of T or as a binary or hexadecimal string. The Custom editor converts Data to and from T
 * through the parent's ByteOrder. The Binary and Hexadecimal editors go through a cached
 * ByteDisplayWrapper built from Data. Every editor subscribes to the parent's Data, IsEditable and
 * ByteOrder changes and refreshes its value when one fires.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
	using System;
	using System.Text;

	using RALROVO.ApplicationModel;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
	using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
	using RALROVO.SharkPLC.IDE.Views;

	internal sealed class ByteArrayLabeledValueEditor<T>
		: ILabeledEditor, IDisposable
	{
		private BlockSectionDetailsView m_Parent;
		private ByteFormat m_DisplayFormat;
		private Int32 m_BitSize;
		/// <summary>
		/// Cached wrapper for the Binary and Hexadecimal formats; null means it is rebuilt from
		/// Data on the next read.
		/// </summary>
		private ByteDisplayWrapper m_DisplayValueWrapper;
		public ByteArrayLabeledValueEditor(
			BlockSectionDetailsView parent,
			ByteFormat displayFormat,
			Int32 bitSize)
		{
			m_Parent = parent;
			m_DisplayFormat = displayFormat;
			m_BitSize = bitSize;

			switch (m_DisplayFormat)
			{
				case ByteFormat.Custom:

					this.Label = RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources.Strings.Value;
					this.Editor = this.GenerateSingle(
						parent: m_Parent,
						propertyName: "Temporary.ByteArrayLabeledEditor.Value",
						getter: target => target.Data.IsEmpty ? default(T) : ConversionUtils.ValueFromBytes<T>(ConversionUtils.ReorderBytesInverse(target.Data, target.ByteOrder)),
						setter: (target, value) =>
						{
							// Inverse of the getter: the value's bytes are reordered in place by
							// ByteOrder and assigned to Data, whose change notification refreshes
							// the other editors.
							var  rawValue = ConversionUtils.GetBytesDynamic(value);

							ConversionUtils.Reorder(rawValue.Span, target.ByteOrder);
							target.Data = rawValue;
						},
						defaultValue: default(T),
						PropertyFlags.IsEditable,
						new SimplePropertyGridRules<T>()
						{
							View = new EditablePropertyViewWrapper<T>(
								view: new SimplePropertyView<T>()
							),
							WriteabilityPredicate = _ => m_Parent.IsEditable,
							Sensitivity = (obj, action) => m_Parent.AddPropertyChangedHandler(_ => action(), nameof(m_Parent.Data), nameof(m_Parent.IsEditable), nameof(m_Parent.ByteOrder)),
							SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
						},
						new CommonWrappingRules<T>());
					break;
				case ByteFormat.Binary:
				case ByteFormat.Hexadecimal:
					this.Label = (m_DisplayFormat == ByteFormat.Binary)
						? RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources.Strings.BinaryValue
						: RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources.Strings.HexadecimalValue;

					this.Editor = this.GenerateSingle<ByteArrayLabeledValueEditor<T>, BlockSectionDetailsView, ByteDisplayWrapper>(
						parent: m_Parent,
						propertyName: "Temporary.ByteArrayLabeledEditor.Value",
						getter: _ => this.Wrapper,
						setter: (_, value) => this.Wrapper = value,
						defaultValue: default(ByteDisplayWrapper),
						PropertyFlags.IsEditable,
						new SimplePropertyGridRules<ByteDisplayWrapper>()
						{
							View = new EditablePropertyViewWrapper<ByteDisplayWrapper>(
								view: new SimplePropertyView<ByteDisplayWrapper>()
							),
							WriteabilityPredicate = _ => m_Parent.IsEditable,
							Sensitivity = (obj, action) => m_Parent.AddPropertyChangedHandler((target, propName) =>
							{
								// Data and ByteOrder changes drop the cached wrapper so the
								// refresh rebuilds it, while an IsEditable change keeps it.
								if (propName == nameof(m_Parent.Data) || propName == nameof(m_Parent.ByteOrder))
									m_DisplayValueWrapper = null;
								action();
							}, nameof(m_Parent.Data), nameof(m_Parent.IsEditable), nameof(m_Parent.ByteOrder)),
							SensitivityRefreshAction = SensitivityRefreshAction.RefreshValue,
						},
						new CommonWrappingRules<ByteDisplayWrapper>());
					break;
			}

			return;
		}
		public ByteDisplayWrapper Wrapper
		{
			get
			{
				// Built lazily, and empty Data shows a zero placeholder sized to the type.
				if (m_DisplayValueWrapper is null)
					m_DisplayValueWrapper = new ByteDisplayWrapper() {
						ByteFormat = m_DisplayFormat,
						ValueProperty = m_Parent.Data.IsEmpty
							? GetPlaceholderText()
							: ConversionUtils.ToFormattedString(m_DisplayFormat, m_Parent.Data),
					};

				return m_DisplayValueWrapper;
			}
			set
			{
				m_DisplayValueWrapper = value;
				// Null only clears the cache. Otherwise the string is parsed into Data, and a
				// resulting Data change clears the cache again so the next read reformats it.
				if (value is  null)
					return;

				m_Parent.Data = ConversionUtils.FromFormattedString(m_DisplayFormat, m_DisplayValueWrapper.ValueProperty);
			}
		}
		private String GetPlaceholderText()
		{
			switch (m_DisplayFormat)
			{
				case ByteFormat.Binary:
					// One zero per bit with a space every 8, so 16 bits gives "00000000 00000000".
					var bitSize = m_BitSize;
					var strBits = new StringBuilder();
					for (var i = 0; i < bitSize; i++)
					{
						if (i > 0 && i % 8 == 0)
							strBits.Append(' ');
						strBits.Append('0');
					}
					return strBits.ToString();
				case ByteFormat.Hexadecimal:
					// One zero per 4 bits with a space every 2 digits, so 32 bits gives "00 00 00
					// 00".
					var hexSize = m_BitSize / 4;
					var strHex = new StringBuilder();
					for (var i = 0; i < hexSize; i++)
					{
						if (i > 0 && i % 2 == 0)
							strHex.Append(' ');
						strHex.Append('0');
					}
					return strHex.ToString();
				default: throw new Exception($"Invalid {nameof(ByteFormat)}:`{m_DisplayFormat}`");
			}
		}
		// ILabeledEditor members ---------------------------------------------
		public String Label { get; private set; }
		public IViewModel Editor { get; private set; }
		// IDisposable members ------------------------------------------------
		public void Dispose()
		{
			for (var loop = true; loop;)
			{
				// Checks both typed views: T for the Custom format, ByteDisplayWrapper for the
				// string formats.
				if (this.Editor is AggregablePropertyView<T> typedEditor)
					typedEditor.ResetRulesAndTarget();
				else if (this.Editor is AggregablePropertyView<ByteDisplayWrapper> displayEditor)
					displayEditor.ResetRulesAndTarget();

				loop = false;
			}

			return;
		}
	}
}
