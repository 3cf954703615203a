namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.GFR
{
	/// <summary>
	/// Command codes sent to the device. Each write code is the matching read code plus a fixed
	/// offset, for example 0x04 to 0x0C and 0x8c to 0x96.
	/// </summary>
	public enum GfrCommand
	{
		ReadDateTime		= 0x04,
		ReadRegister		= 0x06,
		WriteDateTime		= 0x0C,
		WriteRegister		= 0x0E,
		ProgramVersion      = 0x20,
		ReadInput			= 0x8c,		//Чтение Входных сигналов Состояний
		ReadOutput			= 0x8d,		//Чтение Выходных сигналов Состояний
		ReadBoxParams		= 0x8e,		//Чтение Параметров Стоек
		WriteInput			= 0x96,		//Запись Входных сигналов Состояний
		WriteOutput			= 0x97,		//Запись Выходных сигналов Состояний
		WriteBoxParams		= 0x98,		//Запись Параметров Стоек
	}
}
