/*
 * Serves as the generic channel's editor: SetParameters only shows an information box rather than
 * editing settings, and ChannelGUID reports the generic channel's GUID.
 */
using System;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.GenericChannel.Editor
{
    public class GenericChannelEditor : IChannelEditor
    {
        public GenericChannelEditor()
        {
        }

        public void SetParameters(IDataUpdateChannel channel)
        {
            MessageBox.Show("The generic driver does not have any properties.\r\n\r\nSee the driver parameters to set it up.", "JalmeDor AlvoTix", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public Guid ChannelGUID
        {
            // Forwards to the static GUID on GenericChannel, so editor and channel report the same
            // value.
            get { return GenericChannel.ChannelGUID; }
        }
    }
}
