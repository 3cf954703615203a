/*
 * Converts between absolute file paths and URIs relative to a root folder. The extended-length
 * prefix is stripped before any Uri is built, and the root always gets a trailing backslash so the
 * Uri class treats it as a folder.
 */
using System;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Extensions
{
    public static class UriExtensions
    {
        public static Uri CreateRelativeUri(this string fullPath, string rootPart)
        {
            if (fullPath == null)
                return null;

            fullPath = FilePathHelpers.WithoutExtendedPrefix(fullPath);

            // UriKind.Absolute makes the constructor throw UriFormatException for a relative path.
            var fullUri = new Uri(fullPath, UriKind.Absolute);

            return CreateRelativeUri(fullUri, rootPart);
        }

        public static Uri CreateRelativeUri(this Uri fullUri, string rootPart)
        {
            if (rootPart == null || fullUri == null)
                return null;

            // Strip any double backslashes, which are needed for long path names.

            rootPart = FilePathHelpers.WithoutExtendedPrefix(rootPart);

            // Without the trailing backslash MakeRelativeUri treats the last segment as a file:
            // root C:\Proj with C:\Proj\a.x gives Proj/a.x, not a.x.
            if (!rootPart.EndsWith("\\"))
                rootPart += "\\";

            var baseUri = new Uri(rootPart, UriKind.Absolute);

            return baseUri.MakeRelativeUri(fullUri);
        }

        public static Uri MakeAbsoluteUriFromRelative(this string rootPart, Uri relativePart)
        {
            if (rootPart == null || relativePart == null)
                return null;

            if (!rootPart.EndsWith("\\"))
                rootPart += "\\";

            // Strip any double backslashes, which are needed for long path names.

            rootPart = FilePathHelpers.WithoutExtendedPrefix(rootPart);

            // The trailing backslash lets the relative part resolve inside the root folder instead
            // of replacing its last segment.
            return new Uri(new Uri(rootPart, UriKind.Absolute), relativePart);
        }
    }
}
