using System;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel
{
    /// <summary>
    /// Minimal page view shared by the editor and the live preview.
    /// </summary>
    public interface IHmiPageView : IViewModel, ICommandable, System.ComponentModel.INotifyPropertyChanged
    {
        public Guid Id { get; }
        public string Title { get; }

        /// <summary>
        /// Page size in pixels, used as integer coordinates like gadget positions.
        /// </summary>
        public int Width { get; }
        public int Height { get; }

        /// <summary>The editor selects and activates its pages (its tabs) through these.</summary>
        bool IsSelected { get; set; }
        bool IsActive { get; set; }
    }
}
