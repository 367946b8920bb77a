using System;
using RalsaRo;

namespace Excelog.One
{
    /// <summary>
    /// The mode register, the one that the Excelog 6's unlock writes too.
    /// </summary>
    public class Mode : RegisterBlock
    {
        private const int mode_memory_size = 2;

        public enum mode_address_t
        {
            aMode = 0x008A
        }

        public enum mode_index_t
        {
            iMode = 0
        }

        public ushort mode;

        public Mode(byte SlaveAddress, InterfaceRequestList RequestList)
            : base(SlaveAddress, RequestList, (ushort)mode_address_t.aMode, mode_memory_size)
        {
        }

        protected override void Decode()
        {
            mode = BitConverter.ToUInt16(_ReadData, (int)mode_index_t.iMode);
        }

        public void SetupWrite(ushort mode, InterfaceRequestFunction finish)
        {
            Store((int)mode_index_t.iMode, mode);
            QueueWrite((ushort)mode_address_t.aMode, (int)mode_index_t.iMode, 1, finish);
        }
    }
}
