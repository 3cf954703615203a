/*
 * Adds an overwrite mode to an AvalonEdit text area. Insert toggles the mode, and while it is on,
 * typed text replaces the character at the caret. That character is kept selected as a
 * one-character highlight. Attach wires the events and stores their removal for Detach. Caret
 * moves refresh the highlight, and Shift-navigation suspends it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Controls.AddIn
{
   public class OverwriteModeHandler : ITextAreaInputHandler
   {
     /// <summary>
     /// Подписка на соыбтия
     /// </summary>
     private ActionDisposable m_EventsSubscription;

     /// <summary>
     /// Флаг режима перезаписи текста.
     /// </summary>
     private bool m_IsOverwriteMode;

     /// <summary>
     /// Временное отключение перезаписи выделения.
     /// </summary>
     private bool m_SuspendOverwriteSelection;

     /// <summary>
     /// Область текста.
     /// </summary>
     private readonly TextArea m_TextArea;

     /// <summary>
     /// Область текста
     /// </summary>
     public TextArea TextArea
     {
       get { return m_TextArea; }
     }


     public OverwriteModeHandler(TextArea textArea)
     {
       m_TextArea = textArea;
     }

     /// <summary>
     /// Выполняет подключение обработчика.
     /// </summary>
     public void Attach()
     {
       KeyEventHandler keyEventHandler = OnKeyDown;
       // Passing true makes this handler run even when the editor has already marked the key event
       // handled.
       m_TextArea.AddHandler(Keyboard.KeyDownEvent, keyEventHandler, true);
       m_TextArea.TextEntering += OnTextEntering;
       m_TextArea.Caret.PositionChanged += Caret_PositionChanged;
       m_TextArea.PreviewKeyDown += TextArea_PreviewKeyDown;
       m_TextArea.KeyUp += TextArea_KeyUp;

       // Any previous subscription is disposed, so Detach only keeps the newest removal action.
       m_EventsSubscription?.Dispose();
       // The lambda captures keyEventHandler, so RemoveHandler receives the same delegate that was
       // added.
       m_EventsSubscription = new ActionDisposable(()=>
       {
         m_TextArea.RemoveHandler(Keyboard.KeyDownEvent, keyEventHandler);
         m_TextArea.TextEntering -= OnTextEntering;
         m_TextArea.Caret.PositionChanged -= Caret_PositionChanged;
         m_TextArea.PreviewKeyDown -= TextArea_PreviewKeyDown;
         m_TextArea.KeyUp -= TextArea_KeyUp;
       });
     }

     /// <summary>
     /// Выполняет отключение обработчика.
     /// </summary>
     public void Detach()
     {
       m_EventsSubscription?.Dispose();
       m_EventsSubscription = null;
     }

     /// <summary>
     /// Действия при нажатии клавиши.
     /// </summary>
     /// <param name="sender">Инициатор события.</param>
     /// <param name="e">Параметры события.</param>
     private void OnKeyDown(object sender, KeyEventArgs e)
     {
       // Each Insert press flips the mode, and turning it on highlights the character under the
       // caret at once.
       if (e.Key == Key.Insert)
       {
         m_IsOverwriteMode = !m_IsOverwriteMode;
         if (!m_IsOverwriteMode)
         {
           // Запрет выделения текста при запрате режима перезаписи.
           m_TextArea.ClearSelection();
         }
         else
         {
           UpdateSelection();
         }
         e.Handled = true;
       }
     }

     /// <summary>
     /// Действия при вводе текста.
     /// </summary>
     /// <param name="sender">Инициатор события.</param>
     /// <param name="e">Параметры события.</param>
     private void OnTextEntering(object sender, TextCompositionEventArgs e)
     {
       // Empty text, or any text while the mode is off, falls through to the default insertion.
       if (m_IsOverwriteMode && !string.IsNullOrEmpty(e.Text))
       {
         var caret = m_TextArea.Caret;
         DocumentLine line = m_TextArea.Document.GetLineByNumber(caret.Line);
         int insertionOffset = caret.Offset;
         // Before the line end, one character is replaced by the entered text, so "abc" with the
         // caret at offset 1 and input "x" becomes "axc". At the line end, the text is inserted so
         // the line delimiter is kept.
         if (insertionOffset < line.EndOffset)
         {
           m_TextArea.Document.Replace(insertionOffset, 1, e.Text);
           e.Handled = true;
         }
         else
         {
           m_TextArea.Document.Insert(insertionOffset, e.Text);
         }
         // The caret is moved past the new text here, and marking the event handled stops the text
         // from being inserted a second time.
         caret.Offset += e.Text.Length;
         e.Handled = true;
       }
     }

     /// <summary>
     /// Действия при смене позиции курсора.
     /// </summary>
     /// <param name="sender">Инициатор события.</param>
     /// <param name="e">Параметры события.</param>
     private void Caret_PositionChanged(object sender, EventArgs e)
     {
       UpdateSelection();
     }

     /// <summary>
     /// Shift with an arrow, Home, End, Page Up or Page Down suspends the highlight, so the user's
     /// extended selection is not replaced.
     /// </summary>
     private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
     {
       if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
       {
         switch (e.Key)
         {
           case Key.Left:
           case Key.Right:
           case Key.Prior:
           case Key.Next:
           case Key.Up:
           case Key.Down:
           case Key.Home:
           case Key.End:
             m_SuspendOverwriteSelection = true;
             break;
         }
       }
     }

     /// <summary>
     /// The suspension is lifted only when a key is released while Shift is still held.
     /// </summary>
     private void TextArea_KeyUp(object sender, KeyEventArgs e)
     {
       if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
       {
         m_SuspendOverwriteSelection = false;
       }
     }

     /// <summary>
     /// Подсвечивает следующий символ в режиме перезаписи.
     /// </summary>
     private void UpdateSelection()
     {
       // Nothing happens outside overwrite mode or while a Shift selection is suspended.
       if (!m_IsOverwriteMode || m_SuspendOverwriteSelection)
       {
         return;
       }

       var caret = m_TextArea.Caret;
       var insertionOffset = caret.Offset;
       // At the end of the document there is no character to cover, so the selection is left as it
       // is.
       if (insertionOffset < m_TextArea.Document.TextLength)
       {
         m_TextArea.ClearSelection();
         m_TextArea.Selection = Selection.Create(m_TextArea, insertionOffset, insertionOffset + 1);
       }
     }
   }
}
