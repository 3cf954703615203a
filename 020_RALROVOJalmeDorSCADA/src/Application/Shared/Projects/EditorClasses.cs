/*
 * Property-grid editors for project settings. SizeEditor drops down preset screen sizes and
 * returns the Size of the clicked entry. PathEditor picks a folder and moves the project's alarms
 * configuration path into it. FileToSaveEditor picks a file name. PathEditor and FileToSaveEditor
 * return the incoming value when their dialog is cancelled.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RALROVO.JalmeDor.SCADA.Application.Shared.Projects.AccessoryClasses;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Projects
{
    public class SizeEditor : UITypeEditor
    {
        /// <summary>
        /// Editor service from the current EditValue call, kept in a field so the click handler can
        /// close the drop-down.
        /// </summary>
        private IWindowsFormsEditorService edSvc;

        /// <summary>
        /// One list box reused across edits; EditValue clears and refills it each time.
        /// </summary>
        private ListBox m_listBox = new ListBox();
        /// <summary>
        /// Each label names a screen mode, and where a size appears in parentheses that is the size
        /// returned. The SVGA entry returns 784x504, not 800x600.
        /// </summary>
        private TouchScreenSize[] SIZES = new TouchScreenSize[]
        {
            new TouchScreenSize("PDA  240x320  (240x268)", new Size(240, 268)),
            new TouchScreenSize("PDA  480x536  (480x536)", new Size(480, 536)),
            new TouchScreenSize("VGA  640x480  (624x384)", new Size(624, 384)),
            new TouchScreenSize("SVGA 800x600  (784x504)", new Size(784, 504)),
            new TouchScreenSize("XGA 1024x768 (1008x672)", new Size(1008, 672)),
            new TouchScreenSize("SXGA 1280x1024", new Size(1280, 1024)),
            new TouchScreenSize("SXGA+ 1400x1050", new Size(1400, 1050)),
            new TouchScreenSize("UXGA 1600x1200", new Size(1600, 1200)),
        };

        public SizeEditor()
        {
            m_listBox.BorderStyle = BorderStyle.None;
            m_listBox.Click += new System.EventHandler(m_listBox_Click);
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Blocks in DropDownControl until the click handler closes the drop-down, then returns the
        /// selected entry's Size. With nothing selected, the cast or member access throws; the
        /// exception is swallowed and the old value is returned.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            m_listBox.Items.Clear();

            m_listBox.Items.AddRange(SIZES);
            // PreferredHeight fits all eight entries, so the list needs no scrolling.
            m_listBox.Height = m_listBox.PreferredHeight;
            edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (edSvc != null)
            {
                edSvc.DropDownControl(m_listBox);
                try
                {
                    value = ((TouchScreenSize)m_listBox.SelectedItem).Size;
                }
                catch
                {
                }
            }
            else
            {
                // Without an editor service, a value that is itself a TouchScreenSize becomes its
                // Size, and anything else comes back unchanged.
                try
                {
                    value = ((TouchScreenSize)value).Size;
                }
                catch
                {
                }
            }
            return value;
        }

        /// <summary>
        /// A single click commits the choice; closing the drop-down lets EditValue go on and read
        /// SelectedItem.
        /// </summary>
        private void m_listBox_Click(object sender, EventArgs e)
        {
            edSvc.CloseDropDown();
        }
    }

    public class PathEditor : UITypeEditor
    {
        /// <summary>
        /// Starts the folder browser at the current value if it resolves to an existing directory,
        /// with relative values resolved against the process's current directory. An invalid value
        /// shows an error, and the dialog then opens at its default location.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            FolderBrowserDialog fileDialog = new FolderBrowserDialog();

            if (value != null && value.ToString().Length > 0)
            {
                try
                {
                    string directory = Path.GetFullPath(value.ToString());
                    if (!Directory.Exists(directory))
                        throw (new InvalidOperationException());

                    fileDialog.SelectedPath = directory;
                }
                catch (Exception)
                {
                    MessageBox.Show(String.Format("'{0}' is not a valid directory", value), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                value = fileDialog.SelectedPath;
                try
                {
                    // If the edited object is a TouchEditProject with a non-empty alarms path,
                    // that file name moves into the chosen folder: folder C:\Proj\ and path
                    // D:\Old\alarms.config give C:\Proj\alarms.config. TrimEnd stops the separator
                    // doubling. Any other instance throws inside the try, and the exception is
                    // ignored.
                    if ((context.Instance as TouchEditProject).AlarmsConfigFilePath != null &&
                        (context.Instance as TouchEditProject).AlarmsConfigFilePath.Length > 0)
                    {
                        (context.Instance as TouchEditProject).AlarmsConfigFilePath =
                            (value as string).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + Path.GetFileName((context.Instance as TouchEditProject).AlarmsConfigFilePath);
                    }
                }
                catch
                {
                }
            }
            return value;
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }

    class FileToSaveEditor : UITypeEditor
    {
        /// <summary>
        /// Opens a save dialog in the folder of the current value. A value that
        /// Path.GetDirectoryName rejects is ignored, and the dialog opens at its default folder.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            // Puts the process's current directory back after the dialog closes; Path.GetFullPath
            // in PathEditor resolves relative values against it.
            fileDialog.RestoreDirectory = true;
            // With the prompt off, picking an existing alarms.config gives no overwrite warning.
            fileDialog.OverwritePrompt = false;
            fileDialog.Filter = "AlvoTix alarms definiton (alarms.config)|alarms.config|All files (*.*)|*.*";
            fileDialog.DefaultExt = "*.config";
            if (value != null && value.ToString().Length > 0)
            {
                try
                {
                    string directory = Path.GetDirectoryName(value.ToString());
                    fileDialog.InitialDirectory = directory;
                }
                catch (Exception)
                {
                }
            }

            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                value = fileDialog.FileName;
            }
            return value;
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
