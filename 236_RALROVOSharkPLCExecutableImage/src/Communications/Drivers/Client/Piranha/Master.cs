/*
 * Holds the Piranha master settings as public fields; Clear sets Ctderemax, Timeintegr and Timeout
 * to zero and sets Mcma2 to true.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    public class Master
    {
        public byte Ctderemax;
        public bool Mcma2;
        public ushort Timeintegr;
        public TimeSpan Timeout;


        public void Clear()
        {
            this.Ctderemax = 0;
            this.Mcma2 = true;
            this.Timeintegr = 0;
            this.Timeout = TimeSpan.FromMilliseconds(0);
        }
    }
}
