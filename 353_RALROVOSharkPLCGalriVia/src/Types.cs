/*
 * Defines the version 1 content flags and the three values read from version 1 request headers.
 */
using System;

namespace RALROVO.SharkPLC.GalriVia
{
    /// <summary>
    /// The flags combine: 3 means sections followed by data, and 0 means neither.
    /// </summary>
    [Flags]
    enum PostContent : int
    {
        Data = 0x0001,
        MetaAndHistSections = 0x0002
    }

    struct Version1RequestHeaders
    {
        public string RtId;
        public string MetaAndHistHash;
        public PostContent PostContent;
    }
}
