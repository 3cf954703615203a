/*
 * Handles signaling frames that drive an image through its life cycle: status queries, upload
 * initialisation, image segments, OEM key/value pairs, serial port map items, and starting or
 * stopping the image. Upload data lives in three fields shared across frames, so UploadImageInit
 * is expected first to size the buffer. Segments then fill the buffer at their offsets, and
 * StartImage hands the buffer, parameters and map nodes to the server. Every frame is checked
 * against the server's state before dispatch, and any exception becomes a ServerError response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Engine;

internal class SignalingResponder : Responder
{
    /// <summary>
    /// Holds the whole image being uploaded; it is null before UploadImageInit and after
    /// StartImage.
    /// </summary>
    private byte[] m_ImageBuffer;

    /// <summary>
    /// OEM parameters collected during an upload; a repeated key keeps the last value sent.
    /// </summary>
    private Dictionary<string, object> m_OemParameters;

    /// <summary>
    /// Port map nodes collected during an upload; only UploadImageInit replaces this list.
    /// </summary>
    private List<SerialPortMapNode> m_PortMapNodes;

    public SignalingResponder(INetDriverServer server, ILogger logger, byte protocolVersion, uint maxPacketSize)
        : base(server, logger, protocolVersion, maxPacketSize)
    {
    }

    /// <summary>
    /// Copies one segment to its offset and reports progress as offset out of total image length.
    /// AsSpan throws when offset plus fragment length exceeds the buffer, for example a 100-byte
    /// segment at offset 950 in a 1000-byte image, and RespondToFrame turns that into a
    /// ServerError.
    /// </summary>
    private void CopySegmentToImageBuffer(in CommunicationFrame frame)
    {
        frame.ParseUploadImageSegment(out var offset, out var fragment);
        Span<byte> span = m_ImageBuffer.AsSpan(offset, fragment.Length);
        fragment.CopyTo(span);
        m_Server.UploadingImage(offset, m_ImageBuffer?.Length ?? 0);
    }

    /// <summary>
    /// Responds to a frame by analyzing it, and parsing the contents. If an action is 
    /// necessary, server interaction is performed. A (possibly invalid) was response 
    /// is returned.
    /// </summary>
    /// <param name="frame">The communication frame.</param>
    /// <param name="buffer">A reusable buffer that can/onuld be used to send a response.</param>
    /// <returns><see cref="CommunicationFrame"/> object representing the response.</returns>
    internal override async ValueTask<CommunicationFrame> RespondToFrame(CommunicationFrame frame, Memory<byte> buffer)
    {
        try
        {
            m_Logger?.LogTrace($"Signaling command received: {frame.Function}");

            // Unknown function codes are rejected before the state check, so the server is only
            // asked about defined functions.
            if (!Enum.IsDefined(typeof(Function), frame.Function))
            {
                return CommunicationFrame.CreateInvalidFunction(buffer);
            }

            // The server decides which functions its current state allows, and it reports that
            // state for the log.
            if (!m_Server.ValidStateForFunction(frame.Function, out var serverState))
            {
                m_Logger?.LogError($"Invalid function '{frame.Function}' for current state '{serverState}'");
                return CommunicationFrame.CreateError(frame.Function, ErrorCode.InvalidState, buffer);
            }

            switch (frame.Function)
            {
                case Function.GetStatus:
                    m_Server.GetStatus(out var id, out var length, out var progress);
                    return CommunicationFrame.CreateGetStatusResponse(id, length, progress, m_ProtocolVersion, buffer);
                case Function.UploadImageInit:
                    {
                        frame.ParseUploadImageInit(out var version, out var imageSize);
                        m_Server.UploadingImage(0, imageSize);
                        // Allocating a fresh buffer and collections here discards any earlier
                        // partial upload.
                        m_ImageBuffer = new byte[imageSize];
                        m_OemParameters = new Dictionary<string, object>();
                        m_PortMapNodes = new List<SerialPortMapNode>();
                        break;
                    }
                case Function.UploadImageSegment:
                    CopySegmentToImageBuffer(in frame);
                    break;
                case Function.SendOemKeyValue:
                    {
                        m_Server.SendingOemKeyValue();
                        frame.ParseSendOemKeyValue(out var key, out var valueType, out var value, out var success);
                        if (!success)
                        {
                            return CommunicationFrame.CreateError(frame.Function, ErrorCode.ParameterParseError, buffer);
                        }

                        // The dictionary is created here if no UploadImageInit came before this
                        // frame.
                        m_OemParameters ??= new Dictionary<string, object>();
                        m_OemParameters[key] = value;
                        break;
                    }
                case Function.SendSerialPortMapItem:
                    {
                        m_Server.SendingSerialPortMapItem();
                        if (!frame.ParseSendSerialPortMapItem(out var mapItem))
                        {
                            return CommunicationFrame.CreateError(frame.Function, ErrorCode.ParameterParseError, buffer);
                        }

                        // The list is created here if no UploadImageInit came before this frame.
                        m_PortMapNodes ??= new List<SerialPortMapNode>();
                        m_PortMapNodes.Add(mapItem);
                        break;
                    }
                case Function.StartImage:
                    frame.ParseStartImage(out var uploading);
                    try
                    {
                        // this must happen here since no resources or time post-image startup should occur here
                        await m_Server.LoadImageFromBufferAndStart(m_ImageBuffer, m_OemParameters, m_PortMapNodes, uploading, buffer);
                        break;
                    }
                    finally
                    {
                        // These fields are cleared whether or not the start succeeds, so a later
                        // upload must begin again with UploadImageInit.
                        m_ImageBuffer = null;
                        m_OemParameters = null;
                    }
                case Function.StopAndUnloadImage:
                    if (!await m_Server.StopAndUnloadImage())
                    {
                        return CommunicationFrame.CreateError(frame.Function, ErrorCode.ServerError, buffer);
                    }

                    break;
                default:
                    return CommunicationFrame.CreateInvalidFunction(buffer);
            }

            // Commands that need no data in the reply answer with a plain OK for the function
            // received.
            return CommunicationFrame.CreateOk(frame.Function, buffer);
        }
        catch (Exception ex)
        {
            m_Logger?.LogCritical($"Problem with responding to signaling communication: " + ex.Message);
            return CommunicationFrame.CreateError(frame.Function, ErrorCode.ServerError, buffer);
        }
    }
}
