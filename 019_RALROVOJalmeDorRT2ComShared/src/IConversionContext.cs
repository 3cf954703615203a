/*
 * Converts timestamps between UTC and the context's local time, in both directions.
 */
using System;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public interface IConversionContext
    {
        DateTime GetLocalTimeFromUtc(DateTime utc);
        DateTime GetUtcTimeFromLocal(DateTime local);
    }
}
