/*
 * Provides a text box that edits a bound object character by character, overwriting one selected
 * character at a time. The bound Value is cloned into Edit, which the template shows and edits.
 * Changes on the clone are written back to Value, guarded by a flag so the write does not rebuild
 * the clone. Keyboard, mouse and focus overrides keep a single character selected, and typed input
 * is checked against the binary or hexadecimal ByteFormat. Cut, Paste, Backspace and Delete are
 * blocked, so the text length never changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;


namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// T must be a cloneable, change-notifying class with a parameterless constructor. The
    /// constructor's property names are looked up on T by reflection.
    /// </summary>
    public class ReplaceTextBox<T> : TextBox where T : class, ICloneable, INotifyPropertyChanged, new()
    {
        /// <summary>
        /// An outside change to Value stores the new object as m_ValueBeforeEdit and puts a fresh
        /// clone into Edit. A null or non-T value clears Edit and attaches no handler.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(ReplaceTextBox<T>), new FrameworkPropertyMetadata(new T(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
        {
            var _this = d as ReplaceTextBox<T>;

            if (_this is null)
            {
                return;
            }

            // This skips the writes made by the handler below, which would otherwise replace the
            // Edit clone while it is being edited.
            if (_this.m_InternalUpdateRunning)
            {
                return;
            }

            if (e.NewValue is T value)
            {
                _this.m_ValueBeforeEdit = value;
                _this.Edit = value.CloneTyped();
            }
            else
            {
                _this.Edit = null;
                return;
            }

            (_this.Edit as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += (sender, args) =>
            {
                // A change to the property named m_EditPropertyName puts back the object held
                // before the edit.
                if (args.PropertyName == _this.m_EditPropertyName)
                {
                    _this.m_InternalUpdateRunning = true;
                    _this.Value = _this.m_ValueBeforeEdit;
                    _this.m_InternalUpdateRunning = false;
                }
                else if (args.PropertyName == _this.m_ValuePropertyName && typeof(T).GetProperty(_this.m_ValuePropertyName).GetValue(_this.Edit) is not null)
                {
                    _this.m_InternalUpdateRunning = true;
                    _this.Value = _this.Edit.CloneTyped();
                    _this.m_InternalUpdateRunning = false;
                }


            };
        }));


        /// <summary>
        /// Edit holds the working clone that the control's template shows and edits.
        /// </summary>
        public static readonly DependencyProperty EditProperty = DependencyProperty.Register(nameof(Edit), typeof(T), typeof(ReplaceTextBox<T>), new PropertyMetadata(null));


        /// <summary>
        /// ByteFormat selects which characters IsValidText accepts.
        /// </summary>
        public static readonly DependencyProperty ByteFormatProperty = DependencyProperty.Register(nameof(ByteFormat), typeof(ByteFormat), typeof(ReplaceTextBox<T>), new FrameworkPropertyMetadata((d, e) => ((ReplaceTextBox<T>)d).ByteFormat = (ByteFormat)e.NewValue));


        /// <summary>
        /// Character index under the mouse at press time, or -1 when off the text. OnMouseUp
        /// compares the release position against it.
        /// </summary>
        private int m_MouseDownCharacterIndex;

        /// <summary>
        /// Set while the control writes Value itself, so the Value callback ignores that write.
        /// </summary>
        private bool m_InternalUpdateRunning;


        /// <summary>
        /// The object Value held when the current Edit clone was made.
        /// </summary>
        private T m_ValueBeforeEdit;


        protected string m_EditPropertyName;


        protected string m_ValuePropertyName;


        public T Value
        {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public T Edit
        {
            get => (T)GetValue(EditProperty);
            set => SetValue(EditProperty, value);
        }

        public ByteFormat ByteFormat
        {
            get => (ByteFormat)GetValue(ByteFormatProperty);
            set => SetValue(ByteFormatProperty, value);
        }


        public ReplaceTextBox() : this(nameof(EditProperty), nameof(ValueProperty))
        {
        }


        /// <summary>
        /// Both names must match property names on T, because the change handler compares them with
        /// PropertyChanged names and reads them by reflection.
        /// </summary>
        public ReplaceTextBox(string editPropertyName, string valuePropertyName)
        {

            this.m_EditPropertyName = editPropertyName;
            this.m_ValuePropertyName = valuePropertyName;
            // Cut and Paste are disabled at the command level, so no shortcut or menu can change
            // the text length.
            CommandManager.AddPreviewCanExecuteHandler(this, (sender, e) =>
            {
                //disable Cut and Paste
                if (ReferenceEquals(e.Command, ApplicationCommands.Cut) || ReferenceEquals(e.Command, ApplicationCommands.Paste))
                {
                    e.CanExecute = false;
                    e.Handled = true;
                    e.ContinueRouting = false;
                }
            });
        }


        /// <summary>
        /// In Binary, only '0' and '1' pass. In Hexadecimal, digits and A to F in either case pass,
        /// for example 'f' becomes 'F'. Any other format accepts any text.
        /// </summary>
        protected bool IsValidText(string text)
        {
            switch (ByteFormat)
            {
                case ByteFormat.Binary:
                    foreach (var ch in text)
                    {
                        if (ch is not ('1' or '0'))
                        {
                            return false;
                        }
                    }

                    break;
                case ByteFormat.Hexadecimal:
                    foreach (var ch in text)
                    {
                        // A character fails when it is neither a digit nor, once uppercased, in
                        // the range A to F.
                        if (!char.IsDigit(ch) && char.ToUpper(ch) is < 'A' or > 'F')
                        {
                            return false;
                        }
                    }

                    break;
            }

            return true;
        }


        /// <summary>
        /// Navigation keys move a one-character selection instead of the caret. Backspace and
        /// Delete are swallowed, and every other key is left to the base class.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            var length = Text.Length;
            var handled = true;
            switch (e.Key)
            {
                case Key.Left:
                    if (length > 0)
                    {
                        // The selection stops at the first character. With the selection at 0,
                        // Left keeps it at 0.
                        Select(Math.Max(0, SelectionStart - 1), 1);
                    }

                    break;
                case Key.Right:
                    if (length > 0)
                    {
                        // For text "1010" with index 3 selected, Right gives Min(3, 4) = 3, so the
                        // selection stays on the last character.
                        Select(Math.Min(length - 1, SelectionStart + SelectionLength), 1);
                    }

                    break;
                case Key.Home:
                    if (Text.Length > 0)
                    {
                        Select(0, 1);
                    }

                    break;
                case Key.End:
                    if (Text.Length > 0)
                    {
                        Select(Text.Length - 1, 1);
                    }

                    break;
                case Key.Back:
                case Key.Delete:
                    break;
                default:
                    handled = false;
                    break;
            }

            if (handled)
            {
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }


        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            var selectedText = SelectedText;
            var text = e.Text;
            // Input is accepted only when it overwrites a selection of the same length, passes the
            // format check, and the selection is not a single space. For example, typing "2" over
            // a selected "1" in Binary is rejected.
            if (selectedText.Length != text.Length || !IsValidText(text) || SelectedText == " ")
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }


        /// <summary>
        /// After a character is overwritten, the next one is selected. For text "10 01" with index
        /// 1 replaced, the caret is at 2, Text[2] is a space, so index 3 is selected.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            var idx = CaretIndex;
            if (Text.Length > idx)
            {
                if (Text[idx] == ' ')
                {
                    Select(idx + 1, 1);
                }
                else
                {
                    Select(idx, 1);
                }
            }
        }


        /// <summary>
        /// Stores the character index under the mouse, with snapping to the nearest character, so
        /// OnMouseUp can tell a click from a drag.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            m_MouseDownCharacterIndex = GetCharacterIndexFromPoint(e.GetPosition(this), true);
            base.OnMouseDown(e);
        }


        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Gives -1 off-text; when press and release both give -1, nothing is selected.
            if (m_MouseDownCharacterIndex >= 0 && GetCharacterIndexFromPoint(e.GetPosition(this), true) == m_MouseDownCharacterIndex)
            {
                Select(m_MouseDownCharacterIndex, 1);
            }

            base.OnMouseUp(e);
        }


        /// <summary>
        /// Keyboard focus always starts editing at the first character.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (Text.Length > 0)
            {
                Select(0, 1);
            }
        }


        /// <summary>
        /// Plain focus selects the first character only when nothing is selected yet, so an
        /// existing selection is kept.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (Text.Length > 0)
            {
                if (SelectedText?.Length == 0)
                {
                    Select(0, 1);
                }
            }
        }
    }
}
