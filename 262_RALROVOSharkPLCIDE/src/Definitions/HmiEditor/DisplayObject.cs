/*
 * Returns the display Size for a DevicePanelSize: HT200 gives 800 by 600, and any other value
 * throws NotSupportedException, so the initial default is never returned on its own.
 */
using System;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public class DevicePanelSizeFactory
    {
        public static Size GetSize(DevicePanelSize devicePanelSize)
        {
            var result = new Size(800, 600); //Default

            switch (devicePanelSize)
            {
                case DevicePanelSize.HT200:
                    result = new Size(800, 600);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }
    }

    public enum DevicePanelSize
    {
        /// <summary>
        /// Panel for HT200
        /// </summary>
        HT200 = 0,
    }
}
