/*
 * Holds one named row of the Mervel table: station number, base, offset and value length, all set
 * through its constructor.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.JC
{
	public struct JCMervel
	{
		public string Name;
		public int StationNumber;
		public int Base;
		public int Offset;
		public int ValueLength;		

		public JCMervel(string Nm, int SN, int Bs, int Off, int VL)
		{
			Name = Nm;
			StationNumber = SN;
			Base = Bs;
			Offset = Off;
			ValueLength = VL;
		}
	}
}
