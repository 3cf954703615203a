/*
 * Presents one coil block section as a bindable single-bit value. It shows the bit as "0"/"1" text
 * or, in Custom format, as a nullable bool picked from a true/false list in a generated
 * property-grid editor. Reads come from the wrapped CoilSectionView's Value, and pending writes go
 * to its ValueToWrite, where null means nothing read or nothing pending. A handler registered in
 * the constructor re-raises the row's Value, ValueToWrite and IsWriteProcessed changes as this
 * object's own notifications, and Dispose releases it after resetting the editor.
 */
using System;
using RALROVO.Core.Extensions;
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
    /// Wraps one coil row; must be disposed to drop its subscription to that row.
    /// </summary>
    public class CoilSectionValueView : ViewModelBase, IDisposable
    {
        private CoilSectionView m_RowView;
        private Lazy<IViewModel> m_ValueEditor;



        private IDisposable m_ValueChangeSubscription;
        private ByteFormat m_ByteDisplayFormat;




        /// <summary>
        /// In Custom format the text is the nullable bool's ToString, "True" or "False"; otherwise
        /// it is "0" or "1". Null when the row has no read value.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_ByteDisplayFormat == ByteFormat.Custom)
                {
                    if (m_RowView.Value.HasValue)
                    {
                        return (m_RowView.Value.ToString());
                    }
                    else
                    {
                        return null;
                    }

                }

                if (m_RowView.Value.HasValue)
                {
                    if (!(m_RowView.Value.Value))
                    {
                        return ("0");
                    }
                    else
                    {
                        return ("1");
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same mapping as Value, applied to the pending write.
        /// </summary>
        public string ValueToWrite
        {
            get
            {
                if (m_ByteDisplayFormat == ByteFormat.Custom)
                {
                    if (m_RowView.ValueToWrite.HasValue)
                    {
                        return (m_RowView.ValueToWrite.ToString());
                    }
                    else
                    {
                        return null;
                    }

                }

                if (m_RowView.ValueToWrite.HasValue)
                {
                    if (!(m_RowView.ValueToWrite.Value))
                    {
                        return ("0");
                    }
                    else
                    {
                        return ("1");
                    }
                }
                else
                {
                    return null;
                }
            }
            // Custom format ignores text edits, because there the typed editor writes the row
            // directly. Otherwise null clears the pending write, "1" queues true, and any other
            // differing text queues false, so "0" and "abc" both write false.
            set
            {
                if (m_ByteDisplayFormat == ByteFormat.Custom)
                {
                    return;
                }

                // Text equal to the read value queues no write and clears any pending one.
                if (value == this.Value)
                {
                    m_RowView.ValueToWrite = null;
                    return;
                }

                if (value == null)
                {
                    m_RowView.ValueToWrite = null;
                    return;
                }
                m_RowView.ValueToWrite = value == "1";
            }
        }

        /// <summary>
        /// A coil is always a single bit.
        /// </summary>
        public int BitSize
        {
            get
            {
                return 1;
            }
        }

        public ByteFormat DisplayFormat
        {
            get
            {
                return m_ByteDisplayFormat;
            }
        }

        /// <summary>
        /// A write is pending while the row's nullable ValueToWrite is set.
        /// </summary>
        public bool HasChange
        {
            get
            {
                return m_RowView.ValueToWrite != null;
            }
        }

        public IViewModel ValueEditor
        {
            get
            {
                return m_ValueEditor?.Value;
            }
        }



        public CoilSectionValueView(CoilSectionView rowView, ByteFormat? format = null)
        {

            m_RowView = rowView;
            // A null format is stored as Custom.
            m_ByteDisplayFormat = format ?? ByteFormat.Custom;

            m_ValueChangeSubscription = m_RowView.AddPropertyChangedHandler(
                (view, propName) =>
                {
                    if (propName == nameof(CoilSectionView.Value))
                    {
                        this.RaisePropertyChanged(nameof(this.Value));
                    }
                    else if (propName == nameof(CoilSectionView.ValueToWrite))
                    {
                        this.RaisePropertyChanged(nameof(this.ValueToWrite));
                        this.RaisePropertyChanged(nameof(this.HasChange));
                    }
                    else if (propName == nameof(CoilSectionView.IsWriteProcessed))
                    {
                        this.RaisePropertyChanged(nameof(this.HasChange));
                    }
                },
                nameof(CoilSectionView.Value),
                nameof(CoilSectionView.ValueToWrite),
                nameof(CoilSectionView.IsWriteProcessed));

            // Tests the argument, not the stored format, so the editor is built only when Custom
            // is passed explicitly; with a null argument ValueEditor stays null.
            if (format == ByteFormat.Custom)
            {
                m_ValueEditor = new Lazy<IViewModel>(
                () =>
                {
                    return SimplePropertyGrid.GenerateSingle(
                        this.m_RowView,
                        this.m_RowView,
                       $"Temporary.Coil.{nameof(CoilSectionView.ValueToWrite)}",
                        target =>
                        {
                            // Shows the pending write when set, else the last read value.
                            return target.ValueToWrite ?? target.Value;
                        },
                        (target, value) =>
                        {
                            target.ValueToWrite = value;
                        },
                        null,
                        PropertyFlags.Editable | PropertyFlags.AutoEvent,
                        new SimplePropertyGridRules[]
                        {
                            new SimplePropertyGridRules<bool?>
                            {
                                // Offers only true and false as choices.
                                OptionGenerator = x =>
                                {
                                    return new bool?[]
                                    {
                                        true,
                                        false
                                    };
                                },
                                View = new ResetPropertyViewWrapper<bool?>(
                                    new EditablePropertyViewWrapper<bool?>(
                                        new EnumeratedPropertyViewWrapper<bool?>(
                                            new SimplePropertyView<bool?>()))
                                        { }, resetAction: obj =>
                                        {
                                            // Reset clears the pending write.
                                            if (obj is CoilSectionView sectionView)
                                            {
                                                sectionView.ValueToWrite = null;
                                            }
                                        },
                                        autoChangeEvent: true),
                                WriteabilityPredicate = target =>
                                {
                                    // Editable only for coil write functions; any other function
                                    // or target type makes the field read-only.
                                    if (target is BlockSectionView bsv)
                                    {
                                        switch (bsv.Function)
                                        {
                                            case ModbusFunctionCodeEnum.WriteSingleCoil:
                                            case ModbusFunctionCodeEnum.WriteMultipleCoils:
                                                return true;
                                            default:
                                                return false;
                                        }
                                    }

                                    return false;
                                }
                            },
                            new CommonWrappingRules<bool?>()
                        });
                });
            }
        }

        public void Dispose()
        {
            // Reading ValueEditor creates a lazily built editor that was never opened; only a
            // ResetPropertyViewWrapper<bool?> result has its rules and target reset, and a null
            // editor skips the reset.
            if ((this.ValueEditor as ResetPropertyViewWrapper<bool?>) is ResetPropertyViewWrapper<bool?> apv)
            {
                apv.ResetRulesAndTarget();
            }
            m_ValueChangeSubscription?.Dispose();
        }
    }
}
