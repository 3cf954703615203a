using System;

namespace RALROVO.SCADA.Shared.Kernel.Rights
{
	/// <summary>
	/// Třída, která slouží jako objekt pro nastavení práv pro jádro SCADA.
	/// </summary>
	[Obsolete("Kernel prava vyresit jinak")]
	public class KernelAccessControlObject
	{
		/// <summary>
		/// Cesta k objektu pro správu práv jádra SCADA pomocí RALROVO.Audit
		/// </summary>
		public const string ObjectPath = "kernel-access-control-object";
	}
}
