/*
 * Drains queued port-monitor entries for the wrapped item's channel into an output buffer. Each
 * entry is either decoded by the channel protocol's parser or converted to a plain line. The
 * decoding state lives in ParserContext, so it carries over between calls until OnInvalidated
 * clears it and the next parsed entry starts a fresh context.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Views.PortMonitor
{
	public sealed class PortMonitorModbus : PortMonitorViewBase
	{
		public static string ViewKey { get; } = "PortMonitor_Modbus";
		
		public IPortMonitorParserContext ParserContext { get; private set; }
		
		public PortMonitorModbus( PortMonitorTabBase wrappedItem ) : base(wrappedItem)
		{}
		
		protected override void ProcessEntries( ChannelStateModel channelStateModel, StringBuilder output )
		{
			string outputLine;
			
			// Every dequeued entry is consumed, even when it produces no output.
			while( channelStateModel.PortMonitorEntries.Count > 0 )
			{
				var entry = channelStateModel.PortMonitorEntries.Dequeue();

				// Diagnostic and higher formats decode protocol messages; lower ones print plain
				// text lines (the channel's format; the diagnostic one is 371's Modbus, the format
				// that decodes Modbus/RTU telegrams, the highest).
				if( ChannelProperties_Communication.PortMonitorFormatProperty.Get( m_WrappedItem.Channel ) >= PortMonitorOutputFormat.Modbus )
				{
					var parser = PortMonitorParsers.Current.GetParser( ChannelProperties.CommunicationProtocol.Get( m_WrappedItem.Channel ) );
					// The context is created from the channel only on first use; the returned
					// context replaces the stored one. Decoded lines go straight to the output.
					ParserContext = parser.ProcessEntry( entry, ParserContext ?? parser.CreateContext( m_WrappedItem.Channel ), processed => output.AppendLine( processed ) );
				}
				else
				{
					// Entries that fail conversion or yield empty text are dropped.
					if( ConvertEntryToString( entry, m_WrappedItem.Channel, out outputLine ) )
						if( !string.IsNullOrEmpty( outputLine ) )
							output.AppendLine( outputLine );
				}
			}
		}

		public override void OnInvalidated()
		{
			ParserContext = null;
		}
	}
}
