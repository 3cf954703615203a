using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.AlvoTix.Engine.Shared
{
    /// <summary>
    /// Contains some auxiliary functions.
    /// </summary>
    public abstract class Auxiliary
    {
        /// <summary>
        /// Makes the path end with exactly one directory separator.
        /// </summary>
        public static string NormalizePath(string path)
        {
            // Any run of trailing separators collapses to one, so "C:\data\\" and "C:\data" both
            // give "C:\data\". An empty path gives just the separator.
            return path.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar }) + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
