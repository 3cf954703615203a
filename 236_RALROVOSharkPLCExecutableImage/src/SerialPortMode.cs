/*
 * Serial line mode; 0 leaves the port's current mode unchanged.
 */
namespace RALROVO.SharkPLC.ExecutableImage
{
	public enum SerialPortMode
	{
		DontChange = 0,
		Mode232 = 1,
		Mode485 = 2,
		Mode485_4w = 3,
		Mode422 = 4
	}
}
