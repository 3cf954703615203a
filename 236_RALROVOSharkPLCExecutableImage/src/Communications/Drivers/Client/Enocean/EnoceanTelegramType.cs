/*
 * EnOcean RPS device kinds and button codes. Button values do not follow name order (A0 is 1, A1
 * is 0), and the older telegram type enum is marked Obsolete.
 */
using System;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
	public enum EnoceanRpsType
	{
		ButtonERP1 = 1,
		ButtonERP2,
		KeyCardERP1,
		KeyCardERP2,
		Detectors,
		WindowHandleERP1,
		WindowHandleERP2,
		FourButton
	}

	public enum EnoceanRpsButton
	{
		ButtonA0 = 1,
		ButtonA1 = 0,
		ButtonB0 = 3,
		ButtonB1 = 2,
		EnergyBow = 255
	}

	[Obsolete]
	public enum EnoceanTelegramType
	{
		RPS = 1,
		OneBS,
		FourBS,
		VLD
	}
}
