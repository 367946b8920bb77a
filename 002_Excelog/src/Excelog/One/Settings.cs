using System;
using RalsaRo;

namespace Excelog.One
{
    /// <summary>
    /// The Excelog-One settings: input type, measure or simulate, the simulated output
    /// temperature and the output mode.
    /// </summary>
    public class Settings : RegisterBlock
    {
        private const int settings_memory_size = 10;

        public enum settings_address_t
        {
            aThermocoupleType = 0x0000,
            aMeasureSimulate = 0x0001,
            aTemperatureOut = 0x0002,
            aOutputMode = 0x0004
        }

        public enum settings_index_t
        {
            iThermocoupleType = 0,
            iMeasureSimulate = 2,
            iTemperatureOut = 4,
            iOutputMode = 8
        }

        public ushort ThermocoupleType;
        public ushort measure_simulate;
        public float TemperatureOut;
        public ushort OutputMode;

        public Settings(byte SlaveAddress, InterfaceRequestList RequestList)
            : base(SlaveAddress, RequestList, (ushort)settings_address_t.aThermocoupleType, settings_memory_size)
        {
        }

        protected override void Decode()
        {
            ThermocoupleType = BitConverter.ToUInt16(_ReadData, (int)settings_index_t.iThermocoupleType);
            measure_simulate = BitConverter.ToUInt16(_ReadData, (int)settings_index_t.iMeasureSimulate);
            TemperatureOut = BitConverter.ToSingle(_ReadData, (int)settings_index_t.iTemperatureOut);
            OutputMode = BitConverter.ToUInt16(_ReadData, (int)settings_index_t.iOutputMode);
        }

        public void WriteOutputMode(ushort mode, InterfaceRequestFunction finish)
        {
            Store((int)settings_index_t.iOutputMode, mode);
            QueueWrite((ushort)settings_address_t.aOutputMode, (int)settings_index_t.iOutputMode, 1, finish);
        }

        /// <summary>
        /// Writes the input type, measure/simulate and the output temperature (registers 0 to 3)
        /// in one request.
        /// </summary>
        public void WriteSelfTest(ushort type, ushort measure_simulate, float temperature, InterfaceRequestFunction finish)
        {
            Store((int)settings_index_t.iThermocoupleType, type);
            Store((int)settings_index_t.iMeasureSimulate, measure_simulate);
            BitConverter.GetBytes(temperature).CopyTo(_WriteData, (int)settings_index_t.iTemperatureOut);
            QueueWrite((ushort)settings_address_t.aThermocoupleType, (int)settings_index_t.iThermocoupleType, 4, finish);
        }
    }
}
