/*
 * Presents one byte-array block section of an address view as a bindable value of type T. It shows
 * the value as binary or hexadecimal text, or, in Custom format, as a typed value in a generated
 * property-grid editor. It reads the wrapped ByteArraySectionView's Value and ValueToWrite byte
 * buffers, undoing or applying the row's byte order around each conversion to or from T. A change
 * handler registered in the constructor forwards the row's Value, ValueToWrite and
 * IsWriteProcessed changes as this object's own notifications. The editor is built lazily on the
 * first read of ValueEditor, and Dispose resets it and releases the row subscription.
 */
using System;
using System.Text;
using System.Buffers;
using RALROVO.Core.Extensions;
using RALROVO.Core.Platforms;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;


namespace RALROVO.SharkPLC.IDE.Views.AddressViewEditor.BlockSections
{
    /// <summary>
    /// T is the type the section's bytes decode to when the format is neither Binary nor
    /// Hexadecimal; one instance wraps one row and must be disposed to drop its subscription to
    /// that row.
    /// </summary>
    public class ByteArraySectionValueView<T> : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Cached text wrapper for the Binary/Hexadecimal editor; null means the next Wrapper read
        /// rebuilds it from the current strings, which the editor's Sensitivity handler forces
        /// whenever the row's ValueToWrite changes.
        /// </summary>
        private ByteDisplayWrapper m_DisplayWrapper;
        private ByteArraySectionView m_RowView;
        /// <summary>
        /// Created in the constructor but evaluated only on the first ValueEditor read; the format
        /// chosen at construction decides which grid it builds.
        /// </summary>
        private Lazy<IViewModel> m_ValueEditor;



        /// <summary>
        /// Row change subscription created in the constructor and released in Dispose.
        /// </summary>
        private IDisposable m_ValueChangeSubscription;
        private ByteFormat m_ByteDisplayFormat;
        private Type m_TargetType;




        /// <summary>
        /// Read-only text of the value last read from the device, rendered in the display format.
        /// </summary>
        public string Value
        {
            get
            {
                switch (m_ByteDisplayFormat)
                {
                    case ByteFormat.Binary:
                        return m_RowView.Value.ToBinaryString();
                    case ByteFormat.Hexadecimal:
                        return m_RowView.Value.ToHexadecimalString();
                    // Custom and any other format first undo the row's byte order, then decode the
                    // bytes as T with default(Endianness) and format the result with ToString.
                    default:
                        return ConversionUtils.ValueFromBytes<T>(m_RowView.Value.ReorderBytesInverse(m_RowView.ByteOrder), default(Endianness)).ToString();
                }
            }
        }

        public string ValueToWrite
        {
            get
            {
                switch (m_ByteDisplayFormat)
                {
                    case ByteFormat.Binary:
                        return ConversionUtils.ToBinaryString(m_RowView.ValueToWrite);
                    case ByteFormat.Hexadecimal:
                        return ConversionUtils.ToHexadecimalString(m_RowView.ValueToWrite);

                    default:
                        return ConversionUtils.ValueFromBytes<T>(m_RowView.ValueToWrite.ReorderBytesInverse(m_RowView.ByteOrder), default(Endianness)).ToString();
                }
            }
            // Parses only Binary and Hexadecimal text; in any other format the row is left
            // unchanged, and Custom edits instead reach the row through the typed editor.
            set
            {
                switch (m_ByteDisplayFormat)
                {
                    case ByteFormat.Binary:
                        m_RowView.ValueToWrite = value.FromBinaryString();
                        break;
                    case ByteFormat.Hexadecimal:
                        m_RowView.ValueToWrite = value.FromHexadecimalString();
                        break;
                }
            }
        }

        /// <summary>
        /// Bit width of the section's parent type, which sets the length of the placeholder text.
        /// </summary>
        public int BitSize
        {
            get
            {
                return m_RowView.WrappedItem.Parent.TypeBitSize;
            }
        }

        public ByteFormat DisplayFormat
        {
            get
            {
                return m_ByteDisplayFormat;
            }
        }

        public IViewModel ValueEditor
        {
            get
            {
                return m_ValueEditor?.Value;
            }
        }

        /// <summary>
        /// True while a write is pending, that is while the row's ValueToWrite buffer holds at
        /// least one byte.
        /// </summary>
        public bool HasChange
        {
            get
            {
                return !m_RowView.ValueToWrite.IsEmpty;
            }
        }

        public ModbusFunctionCodeEnum Function
        {
            get
            {
                return m_RowView.Function;
            }
        }

        /// <summary>
        /// The getter caches a wrapper seeded with the pending-write text, falling back to the read
        /// value and then to zero placeholder text when the earlier strings are null. The setter
        /// stores the wrapper and pushes its text through ValueToWrite, so a null wrapper passes
        /// null there.
        /// </summary>
        public ByteDisplayWrapper Wrapper
        {
            get
            {
                if (m_DisplayWrapper == null)
                {
                    m_DisplayWrapper = new ByteDisplayWrapper()
                    {
                        ValueProperty = this.ValueToWrite ?? this.Value ?? GetPlaceholderText(),
                        ByteFormat = m_ByteDisplayFormat
                    };
                }

                return m_DisplayWrapper;
            }
            set
            {
                m_DisplayWrapper = value;
                this.ValueToWrite = m_DisplayWrapper?.ValueProperty;
            }
        }


        /// <summary>
        /// The format defaults to Custom, which selects the typed editor; any other format selects
        /// the text-wrapper editor.
        /// </summary>
        public ByteArraySectionValueView(ByteArraySectionView rowView, ByteFormat format = ByteFormat.Custom)
        {
            m_TargetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            m_RowView = rowView;
            m_ByteDisplayFormat = format;

            // Only the three named row properties are observed; both ValueToWrite and
            // IsWriteProcessed re-raise HasChange so bindings re-read it.
            m_ValueChangeSubscription = m_RowView.AddPropertyChangedHandler(
                (view, propName) =>
                {
                    if (propName == nameof(ByteArraySectionView.Value))
                    {
                        this.RaisePropertyChanged(nameof(this.Value));
                    }
                    else if (propName == nameof(ByteArraySectionView.ValueToWrite))
                    {
                        this.RaisePropertyChanged(nameof(this.ValueToWrite));
                        this.RaisePropertyChanged(nameof(this.HasChange));
                    }
                    else if (propName == nameof(ByteArraySectionView.IsWriteProcessed))
                    {
                        this.RaisePropertyChanged(nameof(this.HasChange));
                    }
                },
                nameof(ByteArraySectionView.Value),
                nameof(ByteArraySectionView.ValueToWrite),
                nameof(ByteArraySectionView.IsWriteProcessed));

            if (m_ByteDisplayFormat == ByteFormat.Custom )
            {
                m_ValueEditor = new Lazy<IViewModel>(
                    () =>
                    {
                        // Typed editor bound directly to the row, so its get and set lambdas
                        // receive the ByteArraySectionView.
                        return SimplePropertyGrid.GenerateSingle(
                            m_RowView,
                            m_RowView,
                        $"Temporary.ByteArray.{nameof(ByteArraySectionView.ValueToWrite)}",
                            target =>
                            {
                                // Shows the pending write when there is one, else the read value,
                                // else default(T) when no bytes have been read yet.
                                if (target.ValueToWrite.IsEmpty)
                                {
                                    if (!target.Value.IsEmpty)
                                    {
                                        return ConversionUtils.ValueFromBytes<T>(target.Value.ReorderBytesInverse(target.ByteOrder), default(Endianness));
                                    }
                                    else
                                    {
                                        return default(T);
                                    }
                                }
                                else
                                {
                                    return ConversionUtils.ValueFromBytes<T>(target.ValueToWrite.ReorderBytesInverse(target.ByteOrder), default(Endianness));
                                }
                            },
                            (target, value) =>
                            {
                                // Inverse of the getter: encode with default(Endianness), reorder
                                // in place to the row's byte order, then store the bytes as the
                                // pending write.
                                var valueBytes = ConversionUtils.GetBytesDynamic(value, default(Endianness));
                                valueBytes.Span.Reorder(m_RowView.ByteOrder);
                                target.ValueToWrite = (Memory<byte>)valueBytes;
                                
                            },
                            default(T),
                            PropertyFlags.Editable | PropertyFlags.AutoEvent,
                            new SimplePropertyGridRules[]
                            {
                                new SimplePropertyGridRules<T>
                                {
                                    View = new ResetPropertyViewWrapper<T>(
                                        new EditablePropertyViewWrapper<T>(
                                            new SimplePropertyView<T>()),
                                            resetAction: obj =>
                                            {
                                                if (obj is ByteArraySectionView sectionView)
                                                {
                                                    // Reset discards the pending write.
                                                    sectionView.ValueToWrite = null;
                                                }
                                            },
                                        autoChangeEvent: true),
                                    WriteabilityPredicate = target =>
                                    {
                                        // Editable only for register write functions; any other
                                        // function or target type makes the field read-only.
                                        if (target is BlockSectionView bsv)
                                        {
                                            switch (bsv.Function)
                                            {
                                                case ModbusFunctionCodeEnum.WriteSingleRegister:
                                                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                                                    return true;
                                                default:
                                                    return false;
                                            }
                                        }

                                        return false;
                                    }
                                    
                                },
                                new CommonWrappingRules<T>()
                            });
                    });
            }
            else
            {
                m_ValueEditor = new Lazy<IViewModel>(
                   () =>
                   {
                       // Text editor bound to this object rather than the row, so its value is the
                       // Wrapper and its predicate tests for ByteArraySectionValueView<T>.
                       return SimplePropertyGrid.GenerateSingle(
                           this,
                           this,
                             $"Temporary.ByteArraySection.{nameof(Value)}",
                            target =>
                            {
                                return this.Wrapper;
                            },
                             (target, value) =>
                             {
                                 this.Wrapper = value;


                             },
                            null,
                           PropertyFlags.Editable | PropertyFlags.AutoEvent,
                            new SimplePropertyGridRules[]
                            {
                            new SimplePropertyGridRules<ByteDisplayWrapper>
                            {
                                View = new ResetPropertyViewWrapper<ByteDisplayWrapper>(
                                    new EditablePropertyViewWrapper<ByteDisplayWrapper>(
                                        new SimplePropertyView<ByteDisplayWrapper>()),
                                        resetAction: t=>
                                        {
                                            // Reset clears the pending write through the Wrapper
                                            // setter.
                                            Wrapper = null;
                                        },
                                        autoChangeEvent: true),
                                Sensitivity=(obj,action) =>  m_RowView.AddPropertyChangedHandler(
                                     (view, propName) =>
                                     {
                                         // Dropping the cached wrapper before action() makes the
                                         // grid's next Wrapper read rebuild it from the new
                                         // ValueToWrite text.
                                         m_DisplayWrapper = null;
                                         action();
                                     },
                                     nameof(ByteArraySectionView.ValueToWrite)),
                                WriteabilityPredicate = t=> 
                                {
                                    if (t is ByteArraySectionValueView<T> bv)
                                    {
                                        switch (bv.Function)
                                        {
                                            case ModbusFunctionCodeEnum.WriteSingleRegister:
                                            case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                                                return true;
                                            default:
                                                return false;
                                        }
                                    }

                                    return false;

                                }

                            },
                            new CommonWrappingRules<ByteDisplayWrapper>()
                            });
                   });
            }

        }

        public void Dispose()
        {
            // Reading ValueEditor here creates the editor if it was never opened; only an
            // AggregablePropertyView<T> result has its rules and target reset.
            if ((this.ValueEditor as AggregablePropertyView<T>) is AggregablePropertyView<T> apv)
            {
                apv.ResetRulesAndTarget();
            }
            m_ValueChangeSubscription?.Dispose();
        }

        /// <summary>
        /// Zero text sized to BitSize and grouped per byte. For Binary, BitSize 16 gives sixteen
        /// zeros split after every eighth, 00000000 00000000. For Hexadecimal, 16 / 4 gives 4
        /// digits in pairs, 00 00. Any other format throws.
        /// </summary>
        public string GetPlaceholderText()
        {
            switch (m_ByteDisplayFormat)
            {
                case ByteFormat.Binary:
                    var builder = new StringBuilder();
                    for (var i = 0; i < this.BitSize; i++)
                    {
                        if (i > 0 && i % 8 == 0)
                        {
                            builder.Append(' ');
                        }

                        builder.Append('0');
                    }

                    return builder.ToString();
                case ByteFormat.Hexadecimal:
                    // Integer division, so a BitSize that is not a multiple of 4 drops the
                    // leftover bits from the placeholder.
                    var hexCharCount = this.BitSize / 4;

                    var builder2 = new StringBuilder();
                    for (var i = 0; i < hexCharCount; i++)
                    {
                        if (i > 0 && i % 2 == 0)
                        {
                            builder2.Append(' ');
                        }

                        builder2.Append('0');
                    }

                    return builder2.ToString();
                default:
                    throw new Exception($"Invalid {nameof(ByteFormat)}:`{m_ByteDisplayFormat}`");
            }
        }
    }
}
