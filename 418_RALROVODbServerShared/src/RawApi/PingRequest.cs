// ReSharper disable once CheckNamespace
namespace RALROVO.Db.Server.Shared.RawApi;

/// <summary>
/// Represents a raw ping request.
/// </summary>
public class PingRequest : RawMetadata;
