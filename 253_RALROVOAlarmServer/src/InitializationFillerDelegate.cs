using System.Collections.Generic;

namespace RALROVO.AlarmServer
{
	/// <summary>
	/// Delegety reprezentující metody pro naplnění jednotlivých front.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="queue"></param>
	internal delegate void InitializationFillerDelegate<T>(Queue<T> queue);
}
