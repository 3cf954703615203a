namespace RALROVO.Db.Server.Engine.Aggregation
{
    /// <summary>How a point on a time range's value line came about (TimeRange.GetOrigin gives its letter).</summary>
    internal enum InterpolationState
    {
        None,
        Real,
        Interpolated,
        Copied,
        Default
    }
}
