/*
 * A note on a function block diagram: a titled, colored text box that can carry an image, with its
 * state held in properties that PropertySerializer reads and writes. SetAndStoreImage copies an
 * image into an imgs folder beside the owning graph's definition, under a new GUID file name.
 * UpdateImage then loads it through the bitmap cache. A file that is no longer shown goes to a
 * shared recycle bin directory instead of being deleted, so undo can bring it back. Both image
 * methods need an owning Graph.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Document.Type;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Text;
using RALROVO.Core.Utility;
using RALROVO.Diagrams.Graphs;
using RALROVO.SharkPLC.IDE.Views.FbdEditor;
using BitmapCache = RALROVO.Controls.Wpf.BitmapCache;

namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel {
    [SerializationGuidAttribute("69ae1f77-ac92-4da6-8aa9-a911d60e00d2")]
    public class FbdNote : PropertyChangedNotifierBase, IRalrovoSerializable, IExposedChangedNotificationMethod, IDisposable {
        private FbdGraph m_Graph;
        /// <summary>
        ///     Get or Set the owning graph.
        /// </summary>
        public FbdGraph Graph {
            get { return m_Graph; }
            // Set only by code in this assembly; while it is null, no image file is stored, loaded
            // or recycled.
            internal set { DoPropertyChange(ref m_Graph, "Graph", value); }
        }

        private BitmapSource m_Image;
        public BitmapSource Image {
            get { return m_Image; }
            private set { DoPropertyChange(ref m_Image, "Image", value); }
        }

        /// <summary>
        /// Name of the file now shown in Image, or null. Notes in all open graphs are compared on
        /// this name to decide whether its file may be recycled.
        /// </summary>
        private string m_ActualImageName;

        public FbdNote() {
            
        }

        /// <summary>
        /// Builds a new note with a localized title and text, the #ffffcc color, not collapsed, and
        /// a width of 60.
        /// </summary>
        internal static FbdNote Create() {
            var n = new FbdNote();
            n.SetTitle(GT._("Note title"));
            n.SetColor((Color)ColorConverter.ConvertFromString("#ffffcc"));
            n.SetText(GT._("Note..."));
            n.SetCollapsed(false);
            n.Set(FbdEditorProperties.Width, 60d);

            return n;
        }

        /// <summary>
        /// Returns the stored file name. Returns null when fileName is blank, in which case
        /// ImageName is unset, or when there is no graph. If conversion or saving throws, the name
        /// is still stored, so UpdateImage finds no file and clears Image.
        /// </summary>
        public string SetAndStoreImage(string fileName) {
            string newFileName = null;

            if(!String.IsNullOrWhiteSpace(fileName)) {
                var imgsDi = GetImgsDirectoryInfo();
                if(imgsDi == null) { return null; }

                // A fresh GUID name on every call, so two notes importing the same source get
                // separate files.
                newFileName = Guid.NewGuid().ToString() + ".png";
                var newPath = Path.Combine(imgsDi.FullName, newFileName);
                try {
                   var bmpTemp = BitmapHelpers.TryGetBitmapImage(fileName);
                   var bmpDpi = BitmapHelpers.SetSystemDpi(bmpTemp);
                   var bmpArgb = BitmapHelpers.BitmapSourceToBrga32(bmpDpi);
                   BitmapHelpers.SaveBitmapSource(bmpArgb, newPath, new PngBitmapEncoder());
                } catch(Exception e1) {
                    Debug.Fail(String.Format("Could not save NoteImage in PNG format: Path: {0}, Exception: {1}", newPath, e1));
                }
                FbdModelProperties.ImageName.Set(this, newFileName);
            } else {
                ((PropertyDefinitionBase)FbdModelProperties.ImageName).Set(this, PropertyDefinitionBase.UnsetValue);
            }

            UpdateImage();
            return newFileName;
        }

        internal void UpdateImage() {
            // Graph is typed FbdGraph, so this returns only when there is no owning graph.
            if(!(Graph is FbdGraph)) {
                return;
            }
            var imgsDi = GetImgsDirectoryInfo();
            if(imgsDi == null) { return; }
            if(!PathNames.RecycleBinPath.Exists) {
                FileAccessLock.CreateDirectory(PathNames.RecycleBinPath);
            }

            // Detect if the image needs to be moved (we have changed the actualImageName)
            if(!String.IsNullOrWhiteSpace(m_ActualImageName)) {
                // Counts the notes, this one included, in every FbdGraph document that show the
                // same file; each lazy document is created to do so.
                var othersCountWithSameActualName = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["IDocument"])
                                                             .OfType<Lazy<IDocument>>()
                                                             .Select(ld => ld.Value)
                                                             .OfType<FbdGraph>()
                                                             .SelectMany(fg => fg.Notes)
                                                             .ToArray()
                                                             .Where(n => n.m_ActualImageName == m_ActualImageName)
                                                             .ToArray()
                                                             .Count();
                // Only this note uses the file, so it goes to the recycle bin; with two or more
                // users it stays. If ImageName still names the file, the code below moves it
                // straight back, so a note whose image is unchanged recycles and then restores its
                // own file.
                if(othersCountWithSameActualName == 1) {
                    // Move the image into the recycle bin.
                    var fiRecycleBin = PathNames.RecycleBinPath.GetFileInfo(m_ActualImageName);
                    // Removes a leftover file of the same name before the move.
                    if(fiRecycleBin.Exists) {
                        FileAccessLock.DeleteFile(fiRecycleBin);
                    }
                    var fi = imgsDi.GetFileInfo(m_ActualImageName);
                    if(fi.Exists) {
                        FileAccessLock.MoveFile(fi, fiRecycleBin, true);
                    }
                }
            }

            var imageName = FbdModelProperties.ImageName.Get(this);
            if(String.IsNullOrEmpty(imageName)) {
                Image = null;
                m_ActualImageName = null;
            } else {
                var fileInfo = imgsDi.GetFileInfo(imageName);
                if(!fileInfo.Exists) {
                    //try to restore from recycle bin (this can be the case on undo)
                    var fileInfoInRecycleBin = PathNames.RecycleBinPath.GetFileInfo(fileInfo.Name);
                    if(fileInfoInRecycleBin.Exists) {
                        FileAccessLock.MoveFile(fileInfoInRecycleBin, fileInfo, true);
                    }
                }

                // FileInfo caches its state, so it must be refreshed to see a file that was just
                // moved back.
                fileInfo.Refresh();
                if(fileInfo.Exists) {
                    var bitmapCacheItem = BitmapCache.GetCreateEx(fileInfo.FullName, BitmapCachingOptions.SaveExternalFile | BitmapCachingOptions.CacheEvickable, false);
                    // On a load error, Image and m_ActualImageName keep their old values.
                    if(bitmapCacheItem.Exception == null) {
                        Image = bitmapCacheItem.BitmapSource;
                        m_ActualImageName = fileInfo.Name;
                    }
                } else {
                    // no file exist
                    Image = null;
                    m_ActualImageName = null;
                }
            }
        }

        private DirectoryInfo GetImgsDirectoryInfo() {
            var fg = Graph as FbdGraph;
            if (fg == null) {
                return null;
            }
            // The imgs subfolder of the graph parent's nearest definition stream directory,
            // created on first use.
            var di = new DirectoryInfo(Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(fg.Parent), "imgs"));
            if (!di.Exists) {
                FileAccessLock.CreateDirectory(di);
            }
            return di;
        }

        #region IRalrovoSerializable Members

        /// <summary>
        ///     A name to use when an item needs to be serialized or displayed.
        /// </summary>
        public string DefaultName {
            get { return "note"; }
        }

        public void ReadFrom(IReader reader) {
            // Only properties are restored; Image is not reloaded until UpdateImage runs.
            PropertySerializer.ReadProperties(reader, this);
        }

        /// <summary>
        ///     Get the (unique) id of this type.
        /// </summary>
        public Guid TypeId {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void WriteTo(IWriter writer) {
            PropertySerializer.WriteProperties(writer, this);
        }

        #endregion

        #region IExposedChangedNotificationMethod Members

        /// <summary>
        /// Exposes the protected base notification so other code can raise PropertyChanged for this
        /// note.
        /// </summary>
        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName) {
            base.RaisePropertyChanged(propertyName);
        }

        #endregion

        /// <summary>
        /// Releases nothing; image files and cache entries are left in place.
        /// </summary>
        public void Dispose() {
        }
    }
}
