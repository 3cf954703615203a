/*
 * Numbers OEM parameters in families, where each Family_ value equals its first member, so
 * Family_IP and IP_IPv4 are both 0. Members without explicit values count up by one, as the Smtp
 * entries do from 0x90.
 */
using RALROVO.Core.Platforms;
using RALROVO.Core.Persistence;


namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum OemParam
	{
		Family_IP = 0x0,
		IP_IPv4= 0x0,
		IP_Port = 0x1,
		IP_Hostname = 0x2,
        Family_Serial = 0x20,
        Serial_ComPort = 0x20,
        Serial_BaudRate = 0x21,
        Serial_Databits = 0x22,
        Serial_Parity = 0x23,
        Serial_Stopbits = 0x24,
        Family_Comm = 0x60,
        Comm_Enabled = 0x60,
        Family_Smtp = 0x90,
        Smtp_Host = 0x90,       //144
        Smtp_Port,              //145
        Smtp_UseAuth,           //146
        Smtp_Username,          //147
        Smtp_Password,          //148
        Smtp_UseSsl,            //149
        Smtp_CertificateValidation,//150
        Family_Channel = 0x1000,
        Family_Driver = 0x2000,
        Family_Extension = 0xF000,
	};
}
