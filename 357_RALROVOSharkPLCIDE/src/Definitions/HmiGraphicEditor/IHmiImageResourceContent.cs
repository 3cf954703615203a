/*
 * Describes an image resource: the image object, its width and height as doubles, and a settable
 * Source Uri, with change notification.
 */
using System;
using System.ComponentModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public interface IHmiImageResourceContent : INotifyPropertyChanged
    {
        public object Image { get; }
        public double Width { get; }
        public double Height { get; }

        public Uri Source { get; set; }
    }
}
