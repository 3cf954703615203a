/*
 * Turns a TextBox into an overwrite-only editor where one character is selected at a time and
 * typing replaces it in place. Key, mouse and focus handlers keep that one-character selection.
 * Input must match the selection length and suit DisplayFormat, and Backspace, Delete, Cut and
 * Paste are blocked, so accepted typing keeps the text length unchanged. InitialValue is copied
 * into Text when the control loads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.ByteEditor
{
    /// <summary>
    /// Selects what IsValidText accepts: Hexadecimal allows digits and A to F in either case,
    /// Binary only 0 and 1.
    /// </summary>
    public enum ByteDisplayFormat
    {
        Hexadecimal,
        Binary
    }

    public class ByteEditorBox : TextBox
    {
        /// <summary>
        /// dp property which wraps the initial value
        /// </summary>
        public static readonly DependencyProperty InitialValueProperty =
            DependencyProperty.Register(nameof(InitialValue),
            typeof(string), typeof(ByteEditorBox), new FrameworkPropertyMetadata(null,
            new PropertyChangedCallback((d, e) =>
            {
                ((ByteEditorBox)d).InitialValue = (string)e.NewValue;
            })));

        /// <summary>
        /// Defaults to Hexadecimal and is read on each text input, so a change affects only
        /// characters typed afterwards, not the existing Text.
        /// </summary>
        public static readonly DependencyProperty DisplayFormatProperty =
            DependencyProperty.Register(nameof(DisplayFormat),
            typeof(ByteDisplayFormat), typeof(ByteEditorBox), new FrameworkPropertyMetadata(ByteDisplayFormat.Hexadecimal,
            new PropertyChangedCallback((d, e) =>
            {
                ((ByteEditorBox)d).DisplayFormat = (ByteDisplayFormat)e.NewValue;
            })));

        /// <summary>
        /// Gets or sets the InitialValue property associated with this instance
        /// </summary>
        public string InitialValue
        {
            get { return (string)GetValue(InitialValueProperty); }
            set { SetValue(InitialValueProperty, value); }
        }

        public ByteDisplayFormat DisplayFormat
        {
            get { return (ByteDisplayFormat)(ByteDisplayFormat)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        public ByteEditorBox()
        {
            // Text is seeded from InitialValue in the Loaded handler, not when InitialValue
            // changes.
            this.Loaded += OnLoaded;
            CommandManager.AddPreviewExecutedHandler(this, OnPreviewCommandExecuted);
        }

        private void OnPreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Marking Cut and Paste handled stops them before they run, so the clipboard cannot
            // shorten or lengthen the text; Copy still works.
            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int length = this.Text.Length;
            bool handled = true;
            switch (e.Key)
            {
                case Key.Left:
                    if (length > 0)
                    {
                        // Moves the selection back one character, clamped at 0; a selection at
                        // index 2 becomes Select(1, 1).
                        this.Select(Math.Max(0, this.SelectionStart - 1), 1);
                    }
                    break;
                case Key.Right:
                    if (length > 0)
                    {
                        // Selects the character just after the current selection, clamped to the
                        // last index; in "A3F" with index 1 selected, this selects index 2, and
                        // pressing Right again stays there.
                        this.Select(Math.Min(length - 1, this.SelectionStart + this.SelectionLength), 1);
                    }
                    break;
                case Key.Home:
                    if (this.Text.Length > 0)
                    {
                        this.Select(0, 1);
                    }
                    break;
                case Key.End:
                    if (this.Text.Length > 0)
                    {
                        this.Select(this.Text.Length - 1, 1);
                    }
                    break;
                // Leaves handled true, so Backspace and Delete are swallowed and never remove
                // characters.
                case Key.Back:
                case Key.Delete:
                    break;
                // Up and every other key leave handled false and reach the base TextBox unchanged.
                case Key.Up:
                default:
                    handled = false;
                    break;
            }

            if (handled)
                e.Handled = true;

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string currentSelection = this.SelectedText;
            string text = e.Text;
            // Rejects input unless it has as many characters as the selection, all valid, and the
            // selection is not a single space; with nothing selected, any one-character input is
            // refused.
            if (currentSelection.Length != text.Length || !IsValidText(DisplayFormat, text) || this.SelectedText == " ")
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        private bool IsValidText(ByteDisplayFormat format, string text)
        {
            switch (format)
            {
                case ByteDisplayFormat.Binary:
                    {
                        foreach (var c in text)
                        {
                            if (c != '1' && c != '0')
                                return false;
                        }
                    }
                    break;
                case ByteDisplayFormat.Hexadecimal:
                    {
                        foreach (var c in text)
                        {
                            if (!char.IsDigit(c))
                            {
                                if (char.ToUpper(c) < 'A' || char.ToUpper(c) > 'F')
                                    return false;
                            }
                        }
                    }
                    break;
            }

            return true;
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            // The base has replaced the selection and left the caret after the typed character, so
            // selecting one character there moves on: typing F over "A" in "A3" gives "F3" with
            // "3" selected. At the end of the text nothing is selected, so further typing is
            // refused until the user moves back.
            base.OnTextInput(e);
            int current = this.CaretIndex;
            this.Select(current, 1);
        }

        int m_MouseDownCharacterIndex;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            m_MouseDownCharacterIndex = GetCharacterIndexFromPoint(e.GetPosition(this), true);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            var up = GetCharacterIndexFromPoint(e.GetPosition(this), true);
            // Only a press and release on the same character collapse the selection to it; a drag
            // keeps the base selection, and -1 means no character was hit.
            if (m_MouseDownCharacterIndex >= 0 && up == m_MouseDownCharacterIndex)
            {
                this.Select(m_MouseDownCharacterIndex, 1);
            }

            base.OnMouseUp(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            if (Text.Length > 0)
            {
                // Every keyboard focus gain starts editing at the first character.
                Select(0, 1);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if(InitialValue != null)
            {
                this.Text = InitialValue;
            }
        }


    }
}
