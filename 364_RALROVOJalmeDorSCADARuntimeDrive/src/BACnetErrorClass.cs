/*
 * Seven BACnet error classes, numbered 0 through 6 without gaps, each a broad category for a
 * reported error.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacNet Error Class
    /// </summary>
    public enum BacnetErrorClass
    {
        Device = 0,
        Object = 1,
        Property = 2,
        Resources = 3,
        Security = 4,
        Services = 5,
        VT = 6,
    }
}
