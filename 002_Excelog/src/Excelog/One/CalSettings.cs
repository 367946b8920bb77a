using System;
using RalsaRo;

namespace Excelog.One
{
    /// <summary>
    /// The calibration block; the serial number sits where the Excelog 6 keeps its own.
    /// </summary>
    public class CalSettings : RegisterBlock
    {
        private const int cal_memory_size = 4;

        public enum cal_address_t
        {
            aSerialNo = 0x00C8
        }

        public enum cal_index_t
        {
            iSerialNo = 0
        }

        public uint SerialNo;

        public CalSettings(byte SlaveAddress, InterfaceRequestList RequestList)
            : base(SlaveAddress, RequestList, (ushort)cal_address_t.aSerialNo, cal_memory_size)
        {
        }

        protected override void Decode()
        {
            SerialNo = BitConverter.ToUInt32(_ReadData, (int)cal_index_t.iSerialNo);
        }
    }
}
