/*
 * Flags enum of adapter options: None (0) and JustOncePerViewModel (1).
 */
using System;

namespace RALROVO.ApplicationModel
{
    [Flags]
    public enum AdapterOptions
    {
        None = 0,
        JustOncePerViewModel = 1
    }
}
