using System;
using RalsaRo;

namespace Excelog.One
{
    /// <summary>
    /// The live readings: input temperature, cold-junction temperature and input voltage (mV).
    /// </summary>
    public class WorkingRegisters : RegisterBlock
    {
        private const int wr_memory_size = 12;

        public enum wr_address_t
        {
            aT_IN = 0x0200,
            aT_CJ = 0x0202,
            aV_IN = 0x0204
        }

        public enum wr_index_t
        {
            iT_IN = 0,
            iT_CJ = 4,
            iV_IN = 8
        }

        public float t_in;
        public float t_cj;
        public float v_in;

        public WorkingRegisters(byte SlaveAddress, InterfaceRequestList RequestList)
            : base(SlaveAddress, RequestList, (ushort)wr_address_t.aT_IN, wr_memory_size)
        {
        }

        protected override void Decode()
        {
            t_in = BitConverter.ToSingle(_ReadData, (int)wr_index_t.iT_IN);
            t_cj = BitConverter.ToSingle(_ReadData, (int)wr_index_t.iT_CJ);
            v_in = BitConverter.ToSingle(_ReadData, (int)wr_index_t.iV_IN);
        }
    }
}
