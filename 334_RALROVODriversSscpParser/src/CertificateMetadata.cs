/*
 * Holds one certificate's subject name and validity period as plain fields.
 */
using System;

namespace RALROVO.Drivers.SscpParser
{
    public struct CertificateMetadata
    {
        public string Subject;
        public DateTime ValidFrom;
        public DateTime ValidTo;
    }
}
