/*
 * Holds only a constant object path string; because the type is marked obsolete, each use raises a
 * compiler warning.
 */
using System;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
  [Obsolete("Kernel prava vyresit jinak")]
  public class KernelAccessControlObject
  {
    public const string ObjectPath = "kernel-access-control-object";
  }
}
