/*
 * Formats transmitted channel data for the port monitor's debugging window. Each encoding has an
 * ID and display text, and renders the same data three ways: as raw data, as formatted data, and
 * as a comment.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.AlvoTix.IDE.HWPortMonitor
{
	// Encodings interface for the Port Monitor's communication debugging window
	public interface IPortMonitorEncoding
	{
		System.String ToString();
		System.String ID {get;}
		System.String EncodeRawData(RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.TransmittedDataDescription data);
		System.String EncodeFormattedData(RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.TransmittedDataDescription data);
		System.String EncodeComment(RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.TransmittedDataDescription data);
	}
}
