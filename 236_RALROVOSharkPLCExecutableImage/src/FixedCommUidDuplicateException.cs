/*
 * Exception that carries a CommUid and FqName alongside its message; the constructor sets both,
 * and they can be reassigned only within the assembly.
 */
using System;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class FixedCommUidDuplicateException : Exception
    {
        public UInt32 CommUid { get; internal set; }
        public String FqName { get; internal set; }


        public FixedCommUidDuplicateException(String message, UInt32 commUid, String fqName) : base(message)
        {
            CommUid = commUid;
            FqName = fqName;
        }
    }
}
