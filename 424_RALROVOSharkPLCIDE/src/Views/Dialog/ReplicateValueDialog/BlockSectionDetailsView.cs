/*
 * Builds the view model for one block section of the replicate-value dialog. The constructor
 * copies the section's value into local fields and then builds a list of labeled editors that read
 * and write those fields. A coil section gets a starting-element row and a true/false editor. A
 * byte-array section gets the starting-element row, a byte-order editor and one value editor per
 * display format. Editors listen to this object's property changes, so setting Data, ByteOrder or
 * IsEditable refreshes them.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using RALROVO.ApplicationModel;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions;
	using RALROVO.SharkPLC.IDE.Definitions.Hw;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
	using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
	using RALROVO.SharkPLC.IDE.Views;
	using RALROVO.Core.Gettext;

	internal sealed class BlockSectionDetailsView:
		ViewModelBase
	{
		// Fields -------------------------------------------------------------
		private Int32 m_ByteOrder;
		private Boolean m_CoilValue;
		/// <summary>
		/// Working copy of the section's bytes; the value editors read and write this, not the
		/// section itself.
		/// </summary>
		private Memory<Byte> m_Data;
		/// <summary>
		/// False when the parent dialog was in progress at construction; every editor's
		/// writeability predicate reads it, and changing it fires their sensitivity handlers.
		/// </summary>
		private Boolean m_IsEditable;
		// Constructors -------------------------------------------------------
		internal BlockSectionDetailsView(
			ReplicateValueDialog parent,
			BlockSection section)
		{
			// The body runs once. CopyValue must come before InitializeEditors because the coil
			// editor takes m_CoilValue as its default value.
			for (bool loop = false; !loop;)
			{
				this.Section = section;

				m_ByteOrder = section.Parent.ByteOrder;
				m_IsEditable = !parent.InProgress;
				this.CopyValue();

				this.InitializeEditors();

				break;
			}

			return;
		}
		// Properties ---------------------------------------------------------
		public BlockSection Section { get; private set; } = default(BlockSection);
		public Int32 ByteOrder
		{
			get => m_ByteOrder;
			set => this.ChangeProperty(ref m_ByteOrder, value);
		}
		public Boolean CoilValue
		{
			get => m_CoilValue;
			set => this.ChangeProperty(ref m_CoilValue, value);
		}
		public Memory<Byte> Data
		{
			get => m_Data;
			set => this.ChangeProperty(ref m_Data, value);
		}
		public Boolean IsEditable
		{
			get => m_IsEditable;
			set => this.ChangeProperty(ref m_IsEditable, value);
		}
		public Int32 StartingElement => Section.StartingElement;
		public List<ILabeledEditor> Editors { get; private set; }
		// Private methods ----------------------------------------------------
		private void CopyValue()
		{
			for (bool loop = false; !loop;)
			{
				switch (this.Section)
				{
					// A coil with no value is shown as false.
					case CoilSection coils: m_CoilValue = coils.Value.GetValueOrDefault(); break;
					// An empty value is stored as null, which converts to an empty Memory, so the
					// value editors see IsEmpty and show a default or placeholder.
					case ByteArraySection arrays: m_Data = arrays.Value.IsEmpty ? null : arrays.Value.ToArray(); break;
				}

				break;
			}

			return;
		}
		private void InitializeEditors()
		{
			for (bool loop = false; !loop;)
			{
				switch (this.Section)
				{
					case CoilSection _:
						// The Boolean editor offers exactly true and false and is writable only
						// while IsEditable holds.
						Editors = new List<ILabeledEditor>()
						{
							new LabeledDisplayWrapper()
							{
								StartingElement = this.StartingElement,
							},
							new SimpleLabeledEditor()
							{
								Label = GT._("Value"),
								Editor = this.GenerateSingle(
									parent: this,
									propertyName: "Temporary.BlockSectionDetailsView.CoilValue",
									getter:target => target.CoilValue,
									setter: (target, val) => target.CoilValue = val,
									defaultValue: m_CoilValue,
									PropertyFlags.IsEditable,
									new SimplePropertyGridRules<Boolean>()
									{
										OptionGenerator = _ => new Boolean[] { true, false },
										View = new EditablePropertyViewWrapper<Boolean>(
											view: new EnumeratedPropertyViewWrapper<Boolean>(
												view: new SimplePropertyView<Boolean>()
											)
										),
										WriteabilityPredicate = _ => this.IsEditable,
										Sensitivity = (obj, action) => this.AddPropertyChangedHandler(_ => action(), nameof(this.IsEditable)),
									},
									new CommonWrappingRules<Boolean>()),
							},
						};
						break;
					case ByteArraySection _:
						Editors = new List<ILabeledEditor>()
						{
							new LabeledDisplayWrapper()
							{
								StartingElement = this.StartingElement,
							},
						};
						// The byte-order editor is added before the value editors, so it precedes
						// them in the list.
						this.AddByteOrderEditor();
						// Binary display is offered only up to two bytes. For example, a 2-byte
						// type gets Custom, Binary and Hexadecimal editors, while a 4-byte type
						// gets only Custom and Hexadecimal.
						if (Section.Parent.TypeByteSize > 2)
							this.AddValueEditors(ByteFormat.Custom, ByteFormat.Hexadecimal);
						else
							this.AddValueEditors(ByteFormat.Custom, ByteFormat.Binary, ByteFormat.Hexadecimal);
						break;
					// Any section that is neither a coil nor a byte-array section is rejected
					// here.
					default: throw new ArgumentException($"Invalid type: {this.Section.GetType().FullName}");
				}

				break;
			}

			return;
		}
		private void AddValueEditors(
			params ByteFormat[] formats)
		{
			var type = ConversionUtils.GetClrType(this.Section.Parent.Type);
			// Closes the generic editor over the CLR type of the section's data type, so each
			// value editor is typed to it.
			var editorType = typeof(ByteArrayLabeledValueEditor<>).MakeGenericType(type);
			var bitSize = this.Section.Parent.TypeBitSize;

			foreach (var displayFormat in formats)
			{
				// Activator uses the editor's public constructor taking this view, the format and
				// the bit size.
				var editor = Activator.CreateInstance(editorType, this, displayFormat, bitSize) as ILabeledEditor;
				if (editor != null)
					this.Editors.Add(editor);
				else
					throw new Exception($"Failed to create custom editor for type: `{type.FullName}` (format: `{displayFormat}`)");
			}

			return;
		}
		private void AddByteOrderEditor()
		{
			// Expected positions 1 to the type's byte size, e.g. 1,2,3,4 for a 4-byte type.
			var expectedOrderedSequence = Enumerable.Range(1, (Int32)this.Section.Parent.TypeByteSize);
			this.Editors.Add(new SimpleLabeledEditor
			{
				Label = MetadataProperties.DisplayName.Get(ModbusDataPointParameters.ByteOrderProperty),
				Editor = this.GenerateSingle(
					parent: this,
					propertyName: "Temporary.BlockSectionDetailsView.CoilValue",
					getter:target => target.ByteOrder,
					setter: (target, val) => target.ByteOrder = val,
					defaultValue: default(Int32),
					PropertyFlags.IsEditable,
					new SimplePropertyGridRules<Int32>()
					{
						View = new ValidatedPropertyViewWrapper<Int32>(
							view: new EditablePropertyViewWrapper<Int32>(
								view: new SimplePropertyView<Int32>()
							)
						),
						// Note: Checks that the order is complete and continuous (no doubles and such).
						Validation = (target,value) =>
						{
							// Each decimal digit is one byte position, and the sorted digits must
							// match the expected sequence. For a 4-byte type, 4321 or 2143 pass,
							// while 1123 or 123 return a validation error.
							var orderedSequence = value.ToString()
								.Select(c => Int32.Parse(Char.ToString(c)))
								.OrderBy(i => i);

							return expectedOrderedSequence.SequenceEqual(orderedSequence)
								? null
								: new RALROVO.ApplicationModel.View.ValidationException(RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources.Strings.IncorrectByteOrderFormat);
						},
						WriteabilityPredicate = _ => this.IsEditable,
						Sensitivity = (obj, action) => this.AddPropertyChangedHandler(_ => action(), nameof(this.IsEditable)),
					},
					new CommonWrappingRules<Int32>()),
				DisposeCallback = (editor) =>
				{
					if (editor is AggregablePropertyView<Int32> aggregable)
						aggregable.ResetRulesAndTarget();
				}
			});

			return;
		}
		// Public methods -----------------------------------------------------
		public void Dispose()
		{
			// Only editors implementing IDisposable are disposed; the starting-element row is not
			// one.
			foreach (var disposable in this.Editors.OfType<IDisposable>())
				disposable.Dispose();

			return;
		}
	}
}
