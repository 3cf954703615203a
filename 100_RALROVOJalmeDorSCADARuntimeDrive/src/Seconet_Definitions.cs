using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Seconet
{
	/// <summary>N3_IPInternalProtocols</summary>
	public enum N3_IPInternalProtocols
	{
		/// <summary>LCP = 0</summary>
		LCP = 0,
		/// <summary>NCP = 1</summary>
		NCP=1,
		/// <summary>PAP = 2</summary>
		PAP=2,
	}

	/// <summary>LCPMessageCodes</summary>
	public enum  LCPMessageCodes
	{
		/// <summary>MasterCallRequest = 0</summary>
		MasterCallRequest = 0,
		/// <summary>SlaveCallAcknowledge = 1</summary>
		SlaveCallAcknowledge = 1,
		/// <summary>AcceptLink = 2</summary>
		AcceptLink = 2,
		/// <summary>CancelLink = 3</summary>
		CancelLink=3,
		/// <summary>EmptyToken = 4</summary>
		EmptyToken=4,
	}

	/// <summary>NCPMessageCodes enum</summary>
	public enum NCPMessageCodes
	{
		/// <summary>ClientRequest = 0</summary>
		ClientRequest = 0,
		/// <summary>ClientAnswer = 1</summary>
		ClientAnswer,
		/// <summary>ClientACK = 2</summary>
		ClientACK,
	}

	/// <summary>PAPMessageCodes</summary>
	public enum PAPMessageCodes
	{
		/// <summary>UserRequest = 0</summary>
		UserRequest = 0,
		/// <summary>UserData = 1</summary>
		UserData,
		/// <summary>UserAccept = 2</summary>
		UserAccept,
	}

	/// <summary>N3_CancelLinkValues</summary>
	public enum N3_CancelLinkValues
	{
		/// <summary>InternalError = 0,</summary>
		InternalError=0,
		/// <summary>UserRequest = 1</summary>
		UserRequest=1,
		/// <summary>UnknownProtocol = 2</summary>
		UnknownProtocol=2,
		/// <summary>IncompatibleVersion = 3</summary>
		IncompatibleVersion=3,
		/// <summary>WrongSync = 4</summary>
		WrongSync=4,
		/// <summary>WrongESync = 5</summary>
		WrongESync=5,
		/// <summary>UserDataInvalidLength = 6</summary>
		UserDataInvalidLength=6,	/*Delka UD ramce je vetsi nez nastaveny MTU pri handshake. Tuto hodnotu vklada master i slave*/
		/// <summary>IncompatibleParameter = 7</summary>
		IncompatibleParameter=7,
		/// <summary>Timeout = 8</summary>
		Timeout=8,
		/// <summary>UnexpectedData = 9</summary>
		UnexpectedData=9,			/* Obdrzeny nevyzadany ramec */
		/// <summary>MissingACR = 10</summary>
		MissingACR=10,
		/// <summary>MissingAcknowledge = 11</summary>
		MissingAcknowledge=11,		/* Neobdrzeny ACK bit v prime odpovedi */
		/// <summary>InterfaceExploit = 12</summary>
		InterfaceExploit=12,
		/// <summary>InvalidNCPMasterParameters = 13</summary>
		InvalidNCPMasterParameters=13,
		/// <summary>PAPUserDataInvalid = 14</summary>
		PAPUserDataInvalid=14,
		/// <summary>PAPUserUnknown = 15</summary>
		PAPUserUnknown=15,
		/// <summary>PAPNoFreeInterface = 16</summary>
		PAPNoFreeInterface=16,
	}

	/// <summary>CAMPElementType</summary>
	public enum CAMPElementType
	{
		/// <summary>Zone = 0,</summary>
		Zone=0,
		/// <summary>Input = 1</summary>
		Input=1,
		/// <summary>Output = 2</summary>
		Output=2,
		/// <summary>External = 3</summary>
		External=3,
		/// <summary>Printer = 4</summary>
		Printer=4,
		/// <summary>CI = 5</summary>
		CI=5,
		/// <summary>Battery = 6</summary>
		Battery=6,
		/// <summary>Net = 7</summary>
		Net=7,
		/// <summary>ModuleActive = 8</summary>
		ModuleActive=8,
		/// <summary>ModulePassive = 9</summary>
		ModulePassive=9,
		/// <summary>DelayLayer = 10</summary>
		DelayLayer=10,
		/// <summary>FBP = 11</summary>
		FBP=11,
		/// <summary>SCU = 12</summary>
		SCU=12,
		/// <summary>Intervention = 13</summary>
		Intervention=13,
		/// <summary>Connection = 14</summary>
		Connection=14,
		/// <summary>MasterSystem = 15</summary>
		MasterSystem=15,
		/// <summary>Loop = 16</summary>
		Loop=16,
		/// <summary>FloodingZone = 17</summary>
		FloodingZone=17,
		/// <summary>RemoteAccess = 18</summary>
		RemoteAccess=18,
		/// <summary>AlarmArea = 19</summary>
		AlarmArea=19,
		/// <summary>SuperordinatedControlUnit = 20</summary>
		SuperordinatedControlUnit=20,
		/// <summary>SubordinatedControlUnit = 21</summary>
		SubordinatedControlUnit=21,
		/// <summary>Network = 22</summary>
		Network=22
	}

	/// <summary>CAMPFunctionType</summary>
	public enum CAMPFunctionType
	{
		/// <summary>Self = 0</summary>
		Self=0,
		/// <summary>RangeFilter = 1</summary>
		RangeFilter=1,
		/// <summary>MessageFilter = 2</summary>
		MessageFilter=2,
		/// <summary>Operation = 3</summary>
		Operation=3,
		/// <summary>Acoustic = 4</summary>
		Acoustic=4,
		/// <summary>Automatic = 5</summary>
		Automatic=5,
		/// <summary>Acknowledge = 6</summary>
		Acknowledge=6,
		/// <summary>LocalOperation = 7</summary>
		LocalOperation=7,
		/// <summary>Logic = 8</summary>
		Logic=8,
		/// <summary>Pollution = 9</summary>
		Pollution=9,
		/// <summary>RevisionOperation = 10</summary>
		RevisionOperation=10,
		/// <summary>Power = 11</summary>
		Power=11,
	}

	/// <summary>CAMPInformationType</summary>
	public enum CAMPInformationType
	{
		/// <summary>Unknown = -1</summary>
		Unknown = -1,
		/// <summary>ElementState = 0</summary>
		ElementState=0,
		/// <summary>ElementStateNoTime = 1</summary>
		ElementStateNoTime=1,
		/// <summary>Command = 2</summary>
		Command=2,
		/// <summary>StateQuery = 3</summary>
		StateQuery=3,
		/// <summary>StateQueryStart = 4</summary>
		StateQueryStart=4,
		/// <summary>StateQueryEnd = 5</summary>
		StateQueryEnd=5,
		/// <summary>Acknowledge = 6</summary>
		Acknowledge=6,
		/// <summary>MasterSystemEvents = 7</summary>
		MasterSystemEvents=7,
		/// <summary>NetworkEventStatus = 0x80</summary>
		NetworkEventStatus=0x80,
		/// <summary>NetworkEventControl = 0x81</summary>
		NetworkEventControl=0x81,
		/// <summary>GlobalFunctionStatus = 0x82</summary>
		GlobalFunctionStatus=0x82,
		/// <summary>GlobalFunctionControl = 0x83</summary>
		GlobalFunctionControl=0x83
	}

	/// <summary>CAMPAddInfo enum</summary>
	[Flags]
	public enum CAMPAddInfo
	{
		/// <summary>StateEnd = 1,</summary>
		StateEnd=1,
		/// <summary>Repeat = 2,</summary>
		Repeat=2,
		/// <summary>MoreState = 4,</summary>
		MoreState=4,
		/// <summary>StateRequestEnd = 8,</summary>
		StateRequestEnd=8,
		/// <summary>Invisible=16,</summary>
		Invisible=16,
		/// <summary>Replace = 32,</summary>
		Replace=32
	}

	/// <summary>CommErrorPassingDelegate</summary>
	public delegate void CommErrorPassingDelegate();
}
