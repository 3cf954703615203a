using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    /// <summary>A control whose content DeferredControlsPool fills later (hidden until Update).</summary>
    public interface IDeferredControl
    {
        Visibility Visibility { get; set; }
        void Update();
    }

    /// <summary>An item slot of the buffered items controls: the item shown and its visibility.</summary>
    public interface IBufferredItemWrapper
    {
        object Item { get; set; }
        Visibility Visibility { get; set; }
    }

    /// <summary>The source side of DragAndDrop.Drag.</summary>
    public interface IDrag
    {
        bool IsDraggable { get; }
        DragDropEffects SupportedEffects { get; }
        Task<IDataObject> GetDataObject();
        void OnDragFinished(DragDropEffects finalEffect);
    }

    /// <summary>The target side of DragAndDrop.Drop.</summary>
    public interface IDrop
    {
        bool IsDataObjectValid(IDataObject data);
        object GetAdornerContent(IDataObject data);
        void OnDropFinished(IDataObject data, Point position);
    }

    /// <summary>Offers text completions to an editor (SimpleCompletionsProvider from a fixed list).</summary>
    public interface ICompletionsProvider
    {
        int AdvisedCompletion { get; }
        int CompletionListId { get; }
        bool HasCompletions { get; }
        IEnumerable<string> GetCompletions();
        void UpdateForSelection(string inputText, int cursorPosition);
        void UpdateForText(string inputText, int cursorPosition, TextChangedEventArgs args);
        string UpdateTextWithCompletion(string inputText, int cursorPosition, string completion);
    }

    public enum FilterCondition
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Contain,
        NotContain
    }

    [System.Flags]
    public enum BitmapCachingOptions
    {
        None = 0,
        /// <summary>Decodes the whole image at load (BitmapCacheOption.OnLoad), so the file is not held.</summary>
        OnLoad = 1,
        /// <summary>Images wider than 1920 px are decoded at 1920 px.</summary>
        DownscaleToFullHD = 2,
        // (369's note images): an image from an external file that may be moved away is read whole
        // at load (the file is not held); CacheEvickable names no behaviour here (nothing evicts the cache)
        SaveExternalFile = OnLoad,
        CacheEvickable = None,
        // (262's icons): names no behaviour here either
        CacheImageForSeconds = None,
        CommonAcrossModules = None,
        KeepTransientObjectsOnly = None
    }

    /// <summary>The button a MessageBoxWindow was closed with.</summary>
    public enum DialogResult
    {
        Undefined,
        Ok,
        Cancel,
        Yes,
        No
    }

    public class InvalidEntryEventArgs : RoutedEventArgs
    {
        public InvalidEntryEventArgs(RoutedEvent routedEvent, string entry) : base(routedEvent) { Entry = entry; }
        public string Entry { get; private set; }
    }

    /// <summary>
    /// A window without the system icon in its title bar (dialogs); the icon is dropped when the
    /// window's handle is created (Windows only).
    /// </summary>
    public class IconlessWindow : Window
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        private const int WM_SETICON = 0x0080;
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        /// <summary>
        /// (419's dialog windows set it from ICloseDialogLogic.HideWindowTitleButtons): the
        /// title bar shows no icon and no buttons either (the system menu is dropped with its handle).
        /// </summary>
        public bool HideWindowTitleIconAndButtons { get; set; }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (HideWindowTitleIconAndButtons)
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
            SendMessage(hwnd, WM_SETICON, System.IntPtr.Zero, System.IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, new System.IntPtr(1), System.IntPtr.Zero);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowLong(System.IntPtr hwnd, int index);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(System.IntPtr hwnd, int index, int newStyle);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr SendMessage(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam);
    }
}
