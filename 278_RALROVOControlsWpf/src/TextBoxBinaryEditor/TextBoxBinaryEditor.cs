/*
 * Gives a TextBox overwrite-only editing with one character selected at a time, treating spaces as
 * fixed separators: a selected space cannot be overwritten, and typing skips over one. Cut and
 * Paste are disabled at the CanExecute stage, and ByteFormat chooses the allowed characters. Key,
 * mouse and focus handlers keep the single-character selection, and Backspace and Delete are
 * swallowed, so accepted typing keeps the text length unchanged.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.TextBoxBinaryEditor
{
    /// <summary>
    /// Custom has no case in IsValidText and so accepts any characters; the property default is
    /// still Hexadecimal.
    /// </summary>
    public enum ByteFormat
    {
        Custom = 0,
        Binary,
        Hexadecimal
    }
    

    /// <summary>
    /// Allows users to modify a series of bytes by providing a common notation for 
    /// numerical styles
    /// </summary>
    public class TextBoxBinaryEditor : TextBox
    {
        public TextBoxBinaryEditor()
        {
            // Reporting CanExecute as false stops Cut and Paste from running, and command sources
            // bound to them see them as unavailable.
            CommandManager.AddPreviewCanExecuteHandler(this, (s, e) =>
                {
                    if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
                    {
                        e.CanExecute = false;
                        e.Handled = true;
                        e.ContinueRouting = false;
                    }
                });
        }

        #region ByteFormat - dependency property

        public static readonly DependencyProperty ByteFormatProperty =
            DependencyProperty.Register(nameof(ByteFormat),
            typeof(ByteFormat), typeof(TextBoxBinaryEditor), new FrameworkPropertyMetadata(Controls.Wpf.TextBoxBinaryEditor.ByteFormat.Hexadecimal,
            new PropertyChangedCallback((d, e) => { ((TextBoxBinaryEditor)d).ByteFormat = (ByteFormat)e.NewValue; })));

        public ByteFormat ByteFormat
        {
            get { return (ByteFormat)GetValue(ByteFormatProperty); }
            set { SetValue(ByteFormatProperty, value); }
        }
        #endregion

        private bool IsValidText(string text)
        {
            // Formats without a case, such as Custom, fall through to true.
            switch (ByteFormat)
            {
                case ByteFormat.Binary:
                    {
                        foreach (var c in text)
                        {
                            if (c != '1' && c != '0')
                                return false;
                        }
                    }
                    break;
                case ByteFormat.Hexadecimal:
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

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            int length = this.Text.Length;
            bool handled = true;
            switch (e.Key)
            {
                case Key.Left:
                    if (length > 0)
                    {
                        this.Select(Math.Max(0, this.SelectionStart - 1), 1);
                    }
                    break;
                case Key.Right:
                    if (length > 0)
                    {
                        // Clamps to the last index and does not skip spaces; in "0A 1F" with index
                        // 4 selected, the selection stays at 4.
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
                // Leaves handled true, so these keys are swallowed and never delete characters.
                case Key.Back:
                case Key.Delete:
                    break;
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
            // The input must replace exactly the selected characters, so with nothing selected it
            // is refused, and a selected separator space can never be overwritten.
            if (currentSelection.Length != text.Length || !IsValidText(text) || this.SelectedText == " ")
            {
                e.Handled = true;
            }

            base.OnPreviewTextInput(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);

            // Skips one separator after typing: in "0A 1F", typing over "A" leaves the caret at 2,
            // which is a space, so index 3 ("1") is selected. Only one space is skipped. At the
            // end of the text nothing is selected, and further typing is refused.
            int current = this.CaretIndex;
            if (this.Text.Length > current)
            {
                if (this.Text[current] == ' ')
                { 
                    this.Select(current + 1, 1);
                }
                else
                {
                    this.Select(current, 1);
                }
            }
        }

        /// <summary>
        /// Character index under the pointer at mouse down, compared on mouse up to tell a click
        /// from a drag.
        /// </summary>
        int m_MouseDownCharacterIndex;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            m_MouseDownCharacterIndex = GetCharacterIndexFromPoint(e.GetPosition(this), true);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            var up = GetCharacterIndexFromPoint(e.GetPosition(this), true);
            // Only a press and release on the same character select it; -1 means no character was
            // hit.
            if(m_MouseDownCharacterIndex >= 0 && up == m_MouseDownCharacterIndex)
            {
                this.Select(m_MouseDownCharacterIndex, 1);
            }

            base.OnMouseUp(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            
            if(Text.Length > 0)
            {
                // Each keyboard focus gain starts at the first character.
                Select(0, 1);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if(this.Text.Length > 0)
            {
                // When focus arrives with text but nothing selected, selects the first character;
                // an existing selection is kept.
                if(this.SelectedText?.Length == 0)
                {
                    Select(0, 1);
                }
            }
        }
    }
}
