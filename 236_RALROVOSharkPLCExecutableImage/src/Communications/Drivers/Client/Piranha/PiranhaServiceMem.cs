/*
 * Builds a byte image of a service memory area: one master block, then 254 slave blocks, then 2
 * reserved slave blocks, written straight through a BinaryWriter. Every field is a byte or byte
 * array, so nothing depends on endianness, and multi-byte quantities appear as separate Hi and Lo
 * bytes in the order written. With the initial array sizes, the master block is 4096 bytes and
 * each slave block 48 bytes, giving 4096 + 256 × 48 = 16384 bytes. The variable address class
 * appends binary parsing parameters to the base variable fields.
 */
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha
{
    /// <summary>
    /// Write lays the fields out in declaration order. The public arrays can be replaced, and Write
    /// emits whatever lengths they then have.
    /// </summary>
    public class PiranhaServiceMemMaster
    {
        public byte Status;
        public byte TimeoutHi;
        public byte TimeoutLo;
        public byte Mcmb;

        public byte MStatus;
        public byte CtErrHrom;
        public byte ErrM;
        public byte Mcmc;

        public byte TimerGOut2Hi;
        public byte TimerGOut2Lo;
        public byte TimerGOut1Hi;
        public byte TimerGOut1Lo;

        public byte TimeLHi;
        public byte TimeLLo;
        public byte CtMes2;
        public byte CtMes1;

        public byte AddrBaseMaxHi;
        public byte AddrBaseMaxLo;
        public byte CopyAddrMax;
        public byte Fw;

        /// <summary>
        /// These three 4-byte arrays, added to the 20 single bytes above, bring the block to 32
        /// bytes.
        /// </summary>
        public byte[] Reserved1 = new byte[4];
        public byte[] Sumes = new byte[4];
        public byte[] ErrMes = new byte[4];

        /// <summary>
        /// Two-dimensional arrays are written row by row: TimeReq[0,0], TimeReq[0,1], TimeReq[1,0]
        /// and so on, 8 bytes per table.
        /// </summary>
        public byte[,] TimeReq = new byte[4, 2];
        public byte[,] InitTimeReq = new byte[4, 2];

        public byte[] Change = new byte[32];
        public byte[] ErrorMask = new byte[32];

        /// <summary>
        /// Request is 4 rows of 32 bytes, 128 in all. Reserved2 (3712 bytes) brings the running
        /// total to 3952, and the three 48-byte blocks below complete 4096.
        /// </summary>
        public byte[,] Request = new byte[4, 32];
        public byte[] Reserved2 = new byte[3712];

        public byte[] CustomRequest = new byte[48];
        public byte[] CustomResponse = new byte[48];
        public byte[] Reserved3 = new byte[48];

        public void Write(BinaryWriter bw)
        {
            bw.Write(this.Status);
            // Each Hi byte is written before its Lo byte, and no endianness setting is consulted.
            bw.Write(this.TimeoutHi);
            bw.Write(this.TimeoutLo);
            bw.Write(this.Mcmb);

            bw.Write(this.MStatus);
            bw.Write(this.CtErrHrom);
            bw.Write(this.ErrM);
            bw.Write(this.Mcmc);

            bw.Write(this.TimerGOut2Hi);
            bw.Write(this.TimerGOut2Lo);
            bw.Write(this.TimerGOut1Hi);
            bw.Write(this.TimerGOut1Lo);

            bw.Write(this.TimeLHi);
            bw.Write(this.TimeLLo);
            bw.Write(this.CtMes2);
            bw.Write(this.CtMes1);

            bw.Write(this.AddrBaseMaxHi);
            bw.Write(this.AddrBaseMaxLo);
            bw.Write(this.CopyAddrMax);
            bw.Write(this.Fw);

            bw.Write(this.Reserved1, 0, this.Reserved1.Length);

            bw.Write(this.Sumes, 0, this.Sumes.Length);
            bw.Write(this.ErrMes, 0, this.ErrMes.Length);

            for (int i = 0; i < this.TimeReq.GetLength(0); ++i)
            {
                for (int j = 0; j < this.TimeReq.GetLength(1); ++j)
                {
                    bw.Write(this.TimeReq[i, j]);
                }
            }

            for (int i = 0; i < this.InitTimeReq.GetLength(0); ++i)
            {
                for (int j = 0; j < this.InitTimeReq.GetLength(1); ++j)
                {
                    bw.Write(this.InitTimeReq[i, j]);
                }
            }

            bw.Write(this.Change, 0, this.Change.Length);
            bw.Write(this.ErrorMask, 0, this.ErrorMask.Length);

            // Row-major: all 32 bytes of Request row 0, then row 1, up to row 3.
            for (int i = 0; i < this.Request.GetLength(0); ++i)
            {
                for (int j = 0; j < this.Request.GetLength(1); ++j)
                {
                    bw.Write(this.Request[i, j]);
                }
            }

            bw.Write(this.Reserved2, 0, this.Reserved2.Length);

            bw.Write(this.CustomRequest, 0, this.CustomRequest.Length);
            bw.Write(this.CustomResponse, 0, this.CustomResponse.Length);
            bw.Write(this.Reserved3, 0, this.Reserved3.Length);
        }
    }

    /// <summary>
    /// Write does not follow declaration order. The eight single bytes from AddrMo to TypeLo come
    /// first, then BaseIn, BaseOut and Diag2. Changing the layout therefore means editing Write,
    /// not moving fields.
    /// </summary>
    public class PiranhaServiceMemSlave
    {
        public byte[] BaseIn = new byte[2];
        public byte[] BaseOut = new byte[2];
        public byte[] Diag2 = new byte[2];

        public byte AddrMo;
        public byte Cma;
        public byte Inilin;
        public byte ErrMesCont;

        public byte Cmd;
        public byte Etx;
        public byte TypeHi;
        public byte TypeLo;

        public byte In;
        public byte Out;
        public byte Errm;

        /// <summary>
        /// Together with the single bytes, these array lengths add up to 48 bytes per slave block
        /// as Write emits them.
        /// </summary>
        public byte[] TimeD = new byte[3];
        public byte[] TimeL = new byte[2];

        public byte[] TypeDetected = new byte[2];

        public byte[] Sumes = new byte[4];
        public byte[] ErrMes = new byte[4];
        public byte[] Reserved1 = new byte[4];

        public byte[] ID = new byte[3];
        public byte AddrFixed;
        public byte[] IDDetected = new byte[3];
        public byte AddrFixedDetected;

        public byte[] ResponseDelay = new byte[2];
        public byte Fw;
        public byte AdrMoDetected;

        public void Write(BinaryWriter bw)
        {
            bw.Write(this.AddrMo);
            bw.Write(this.Cma);
            bw.Write(this.Inilin);
            bw.Write(this.ErrMesCont);

            bw.Write(this.Cmd);
            bw.Write(this.Etx);
            bw.Write(this.TypeHi);
            bw.Write(this.TypeLo);

            // Offsets 8 to 13 of the block, holding the three 2-byte arrays.
            bw.Write(this.BaseIn, 0, this.BaseIn.Length);
            bw.Write(this.BaseOut, 0, this.BaseOut.Length);
            bw.Write(this.Diag2, 0, this.Diag2.Length);

            bw.Write(this.In);
            bw.Write(this.Out);
            bw.Write(this.Errm);

            bw.Write(this.TimeD, 0, this.TimeD.Length);
            bw.Write(this.TimeL, 0, this.TimeL.Length);

            bw.Write(this.TypeDetected, 0, this.TypeDetected.Length);

            bw.Write(this.Sumes, 0, this.Sumes.Length);
            bw.Write(this.ErrMes, 0, this.ErrMes.Length);
            bw.Write(this.Reserved1, 0, this.Reserved1.Length);

            bw.Write(this.ID, 0, this.ID.Length);
            bw.Write(this.AddrFixed);
            bw.Write(this.IDDetected, 0, this.IDDetected.Length);
            bw.Write(this.AddrFixedDetected);

            bw.Write(this.ResponseDelay, 0, this.ResponseDelay.Length);
            bw.Write(this.Fw);
            bw.Write(this.AdrMoDetected);
        }
    }

    public class PiranhaServiceMem
    {
        /// <summary>
        /// The public field and the read-only property refer to the same master block. This class
        /// creates it once and never replaces it.
        /// </summary>
        public PiranhaServiceMemMaster m_Master = new PiranhaServiceMemMaster();
        public PiranhaServiceMemMaster Master => this.m_Master;

        /// <summary>
        /// The setter accepts any array. Write walks its current length and calls Write on each
        /// entry, so every entry must be non-null.
        /// </summary>
        public PiranhaServiceMemSlave[] m_Slaves = new PiranhaServiceMemSlave[254];
        public PiranhaServiceMemSlave[] Slaves { get => this.m_Slaves; set => this.m_Slaves = value; }

        /// <summary>
        /// Created with two entries and written after all regular slaves. No property exposes it.
        /// </summary>
        public PiranhaServiceMemSlave[] m_ReservedSlaves = new PiranhaServiceMemSlave[2];

        public PiranhaServiceMem()
        {
            // Fills every slot, because a new array of a class type starts with null entries.
            for (int i = 0; i < 254; ++i)
            {
                this.m_Slaves[i] = new PiranhaServiceMemSlave();
            }

            for (int i = 0; i < 2; ++i)
            {
                this.m_ReservedSlaves[i] = new PiranhaServiceMemSlave();
            }
        }

        public void Write(BinaryWriter bw)
        {
            // Master first, then the regular slaves in index order, then the reserved slaves, so
            // every offset in the image depends on this order. Example: with default sizes, slave
            // i starts at 4096 + 48 × i.
            this.m_Master.Write(bw);

            for (int i = 0; i < this.m_Slaves.Length; ++i)
            {
                this.m_Slaves[i].Write(bw);
            }

            for (int i = 0; i < this.m_ReservedSlaves.Length; ++i)
            {
                this.m_ReservedSlaves[i].Write(bw);
            }
        }
    }

    /// <summary>
    /// Adds the binary parsing base parameters after the common variable fields. Write uses them
    /// without a null check, so they must be non-null.
    /// </summary>
    public class PiranhaVariableAddress : VariableAddress
    {
        private IOBinaryParsingBaseParameters m_BaseParameters;

        public PiranhaVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, System.Collections.Generic.IEnumerable<string> userMappedVariables, IOBinaryParsingBaseParameters baseParameters)
            : base(group, variableAndOffset, userMappedVariables)
        {
            this.m_BaseParameters = baseParameters;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);
            this.m_BaseParameters.Write(this.Image.Endianness, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
