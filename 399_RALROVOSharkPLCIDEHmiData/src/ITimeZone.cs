/*
 * Defines a contract for any object exposing a readable, writable time zone string.
 */
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface ITimeZone
    {
        string TimeZone
        {
            get;
            set;
        }
    }
}
