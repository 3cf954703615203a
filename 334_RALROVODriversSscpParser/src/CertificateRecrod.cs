/*
 * Describes one certificate, with bits in Flags naming its subject, validity and issuer parts.
 */
using System;

namespace RALROVO.Drivers.SscpParser
{
    [Flags]
    public enum CertificateRecordFlags
    {
        None = 0,
        Subject = 1,
        Validity = 2,
        Issuer = 4
    }

    public struct CertificateRecord
    {
        /// <summary>
        /// Bits combine, so 3 means Subject plus Validity without Issuer.
        /// </summary>
        public CertificateRecordFlags Flags;
        public DateTime ValidFrom;
        public DateTime ValidTo;
        public string Subject;
        public string Issuer;
    }
}
