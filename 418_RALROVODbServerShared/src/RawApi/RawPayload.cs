/*
 * Represents a whole raw message: a header followed by any number of bodies. Writing emits the
 * header and then each body in order. Reading checks the header, then parses the block under every
 * data heading into a body with the caller's metadata type. CreateWriteContext prepares a write
 * context that knows, by body index, which timestamp format each get-data request asked for.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents an abstraction for a raw payload.
/// </summary>
public class RawPayload
{
    /// <summary>
    /// Gets or sets the header of the payload.
    /// </summary>
    public RawHeader Header { get; set; } = new RawHeader("1");

    /// <summary>
    /// Gets or sets bodies of the payload.
    /// </summary>
    public List<RawBody>? Bodies { get; set; } = new List<RawBody>();

    /// <summary>
    /// Writes the payload.
    /// </summary>
    /// <param name="cx">Raw write context.</param>
    public void WriteTo(WriteContext cx)
    {
        Header.WriteTo(cx);

        foreach (var body in Bodies)
        {
            body.WriteTo(cx);
            // Keeps CurrentBodyIndex equal to the position of the body being written, which is the
            // index CreateWriteContext uses. The index is never reset here, so each write needs a
            // fresh context.
            cx.CurrentBodyIndex += 1;
        }
    }

    /// <summary>
    /// Reads/parses raw payload.
    /// </summary>
    /// <typeparam name="TMetadata">Type of metadata.</typeparam>
    /// <param name="cx">Raw read context.</param>
    public void ReadFrom<TMetadata>(ReadContext cx)
        where TMetadata : RawMetadata, new()
    {
        Header = new RawHeader();
        Header.ReadFrom(cx);

        // Read all the bodies
        List<RawBody> bodies = new List<RawBody>(1);
        while (cx.ReadUntilHeading(out var heading))
        {
            // Only data headings may follow the header; any other heading throws.
            if (heading != "data")
            {
                throw new DeserializationException("Expected 'data' heading, found '" + heading + "' heading");
            }

            RawBody? body = new RawBody();
            body.ReadFrom<TMetadata>(cx);
            bodies.Add(body);
        }

        Bodies = bodies;
    }

    /// <summary>
    /// Creates the write context.
    /// </summary>
    /// <param name="content">Content.</param>
    /// <returns>Write context.</returns>
    public WriteContext CreateWriteContext(IContent content)
    {
        var writeContext = new WriteContext(content);
        for (int i = 0; i < Bodies.Count; i++)
        {
            // Bodies with other metadata get no entry.
            if (Bodies[i].Metadata is GetDataRequest request)
            {
                writeContext.TimeFormatsByBodyIndex[i] = request.TimeFormat;
            }
        }

        return writeContext;
    }
}
