/*
 * Polls one six-channel Modbus logger through a shared InterfaceRequestList and decodes each reply
 * into the public wr, s, dr and cal structs and into loggertime. The constructor queues several
 * requests: repeating reads of the clock, alarm triggers and calibration; a one-off write to the
 * mode register; and the first segment of the settings and live-reading blocks. For those two
 * blocks, each completion callback decodes its segment, moves s_index or wr_index on and queues
 * the next segment. Command and Get are the string-keyed entry points. Setters stage bytes in
 * shared write buffers and count themselves in _WritePending, and their callbacks set post-write
 * flags that a later successful read of the same block clears.
 */
using RalsaRo;
using System;
using System.Text;

namespace Excelogger
{
    internal class PrinorixExcelog6 : GenericModbusDevice
    {
        /// <summary>
        /// Sizes are in bytes. Each request's register count is half the size, because a Modbus
        /// register holds 2 bytes. This 24 sizes _ReadData and _WriteData.
        /// </summary>
        private const int excelog6_memory_size  = 24;
        private const int excelog6_time_memory_size = 24;
        /// <summary>
        /// 308 bytes reaches the end of ChannelSetNo, whose 4 bytes start at offset 304. The block
        /// is fetched in three segment requests rather than one.
        /// </summary>
        private const int excelog6_wr_memory_size = 308;
        /// <summary>
        /// 276 bytes is the settings block from register 0 through the six UserOffset floats:
        /// offset 0xFC (252) plus 6 times 4 bytes. It is read in two requests of 42 and 96
        /// registers.
        /// </summary>
        private const int excelog6_s_memory_size = 276;
        private const int excelog6_dr_memory_size = 24;
        /// <summary>
        /// One register, carrying the 2 bytes of _UnlockWriteData.
        /// </summary>
        private const int excelog6_unlock_memory_size = 2;
        /// <summary>
        /// 116 bytes runs from register 0x90 to the end of the 4-byte SerialNo at offset 112, which
        /// is 58 registers.
        /// </summary>
        private const int excelog6_cal_memory_size = 116;
        /// <summary>
        /// Lower limits indexed by input type, the value held in s.ChannelType.
        /// GetTemperatureString compares T_DISP against the entry and shows the below-range marker
        /// when T_DISP is under it. Both limit tables hold 15 entries, so type indexes 0 to 14 are
        /// usable, which is the range Command accepts for SetInputType.
        /// </summary>
        public static readonly float[] InputMin = new float[15] { -200.0f, -200.0f, -200.0f, 0.0f, -200.0f, 0.0f, 0.0f, -200.0f, -200.0f, -200.0f, -200.0f, -200.0f, -200.0f, -200.0f, -200.0f };
        /// <summary>
        /// Upper limits in the same order as InputMin. For type 0, a T_DISP above 1372 is shown as
        /// the over-range marker instead of a number.
        /// </summary>
        public static readonly float[] InputMax = new float[15] { 1372.0f, 1200.0f, 400.0f, 1300.0f, 1000.0f, 1768.0f, 1768.0f, 850.0f, 850.0f, 850.0f, 850.0f, 850.0f, 850.0f, 850.0f, 850.0f };

        /// <summary>
        /// Alarm-trigger block: six single-register values per alarm, 12 registers in all, read by
        /// one request that starts at aAlarm1Triggered.
        /// </summary>
        public enum excelog6_dr_address_t
        {
            aAlarm1Triggered = 0x105C,
            aAlarm2Triggered = 0x1062
        }

        /// <summary>
        /// Byte offsets into _DRReadData. 0x1062 minus 0x105C is 6 registers, which is 12 bytes, so
        /// the Alarm2Triggered values start at 12.
        /// </summary>
        public enum excelog6_dr_index_t
        {
            iAlarm1Triggered = 0,
            iAlarm2Triggered = 12
        }

        /// <summary>
        /// Only the first clock register is named. The repeating read and SynchroniseTime's write
        /// both span 12 registers from here.
        /// </summary>
        public enum excelog6_time_address_t
        {
            aSeconds = 0x1100
        }

        /// <summary>
        /// Each clock value takes 4 bytes, two registers, so the offsets step by 4 up to the year
        /// at 20. ProcessTime and SynchroniseTime both use this layout.
        /// </summary>
        public enum excelog6_time_index_t
        {
            iSeconds = 0,
            iMinutes = 4,
            iHours = 8,
            iDays = 12,
            iMonth = 16,
            iYear = 20
        }

        /// <summary>
        /// The live readings block is 308 bytes and is fetched in three segments that start at
        /// T_IN, V_IN_CAL and Q. Process decodes each field from its index here. The second
        /// segment runs to the end of T_AVG at byte 240 and the third starts at 224: each is
        /// decoded as soon as it is read, so the 16 bytes they share do no harm.
        /// </summary>
        public enum excelog6_wr_address_t
        {
            aT_IN = 0x0200,
            aT_n_1 = 0x020C,
            aT_MATHS = 0x0218,
            aT_CJ = 0x0224,
            aV_CJ = 0x022C,
            aV_IN = 0x0234,
            aV_IN_CAL = 0x023C,
            aV_IN_COMP = 0x0244,
            aR_IN = 0x024C,
            aR_IN_CAL = 0x0250,
            aT_MAX = 0x0254,
            aT_MIN = 0x0260,
            aT_AVG = 0x026C,
            aQ = 0x0278,
            aT_STD = 0x0284,
            aT_DISP = 0x0290,
            aV_BATT = 0x029C,
            aChannelNo = 0x029E,
            aChannelSetNo = 0x02A0
        }
        /// <summary>
        /// Offsets into _WRReadData. Up to T_AVG, each offset is twice the register distance from
        /// aT_IN: 0x026C minus 0x0200 is 108 registers, so 216 bytes. From Q on, the offsets are
        /// measured from aQ, which is placed at 224. T_STD is 12 registers past Q, so 224 plus 24
        /// gives 248.
        /// </summary>
        public enum excelog6_wr_index_t
        {
            iT_IN = 0,
            iT_n_1 = 24,
            iT_MATHS = 48,
            iT_CJ = 72,
            iV_CJ = 88,
            iV_IN = 104,
            iV_IN_CAL = 120,
            iV_IN_COMP = 136,
            iR_IN = 152,
            iR_IN_CAL = 160,
            iT_MAX = 168,
            iT_MIN = 192,
            iT_AVG = 216,
            iQ = 224,
            iT_STD = 248,
            iT_DISP = 272,
            iV_BATT = 296,
            iChannelNo = 300,
            iChannelSetNo = 304
        }

        /// <summary>
        /// Register addresses of the settings block, which starts at register 0. Fields that hold
        /// arrays take six consecutive registers for one-register values such as DisplayTemp, and
        /// twelve for the 2-register floats such as Setpoint1 and UserGain.
        /// </summary>
        public enum excelog6_s_address_t
        {
            aSamplePeriod = 0x0,
            aNoOfSamples = 0x0002,
            adaPrimed = 0x0004,
            adaHours = 0x0005,
            adaMins = 0x0006,
            adaSecs = 0x0007,
            adaDay = 0x0008,
            adaMonth = 0x0009,
            adaYear = 0x000A,
            aAlarmLog = 0x000B,

            aDisplayTemp = 0x000C,
            aDisplayInterval = 0x0012,

            aColdJunction = 0x0018,

            aGraphData1 = 0x001C,
            aGraphData2 = 0x001D,
            aGraphInterval = 0x001E,

            aPowerSavingEnable = 0x0020,
            aMaxTimeSinceTouch = 0x0021,

            aDegC = 0x0022,
            aLanguageSetting = 0x0023,

            aHours = 0x0024,
            aMins = 0x0025,
            aSecs = 0x0026,
            aDay = 0x0027,
            aMonth = 0x0028,
            aYear = 0x0029,

            aChannelType = 0x002A,
            aChannelMaths = 0x0030,

            aSetpoint1 = 0x0036,
            aSetpoint2 = 0x0042,

            aHysteresis1 = 0x004E,
            aHysteresis2 = 0x005A,

            aAlarmStatus1 = 0x0066,
            aAlarmStatus2 = 0x006C,

            aUserGain = 0x0072,
            aUserOffset = 0x007E
        };

        /// <summary>
        /// Byte offsets into _SReadData and _SWriteData. The block starts at register 0, so each
        /// offset is twice its address: aSetpoint1 0x36 becomes 0x6C and aUserOffset 0x7E becomes
        /// 0xFC.
        /// </summary>
        public enum excelog6_s_index_t
        {
            iSamplePeriod = 0x0,
            iNoOfSamples = 0x0004,
            idaPrimed = 0x0008,
            idaHours = 0x000A,
            idaMins = 0x000C,
            idaSecs = 0x000E,
            idaDay = 0x0010,
            idaMonth = 0x0012,
            idaYear = 0x0014,
            iAlarmLog = 0x0016,

            iDisplayTemp = 0x0018,
            iDisplayInterval = 0x0024,

            iColdJunction = 0x0030,

            iGraphData1 = 0x0038,
            iGraphData2 = 0x003A,
            iGraphInterval = 0x003C,

            iPowerSavingEnable = 0x0040,
            iMaxTimeSinceTouch = 0x0042,

            iDegC = 0x0044,
            iLanguageSetting = 0x0046,

            iHours = 0x0048,
            iMins = 0x004A,
            iSecs = 0x004C,
            iDay = 0x004E,
            iMonth = 0x0050,
            iYear = 0x0052,

            iChannelType = 0x0054,
            iChannelMaths = 0x0060,

            iSetpoint1 = 0x006C,
            iSetpoint2 = 0x0084,

            iHysteresis1 = 0x009C,
            iHysteresis2 = 0x00B4,

            iAlarmStatus1 = 0x00CC,
            iAlarmStatus2 = 0x00D8,

            iUserGain = 0x00E4,
            iUserOffset = 0x00FC
        };

        /// <summary>
        /// The mode register is 0x8A, the first register after the settings block, which ends at
        /// 0x89.
        /// </summary>
        public enum excelog6_unlock_address_t
        {
            aMode = 0x008A
        }

        public enum excelog6_unlock_index_t
        {
            iMode = 0,
        }

        /// <summary>
        /// Calibration block, read in one 58-register request from attGainx. The four tt values
        /// take 2 registers each. Gain, Offset, Gain32 and Offset32 each hold six 2-register
        /// floats, one per channel.
        /// </summary>
        public enum excelog6_cal_address_t
        {
            attGainx = 0x0090,
            attOffsetx = 0x0092,
            attGainy = 0x0094,
            attOffsety = 0x0096,
            aGain = 0x0098,
            aOffset = 0x00A4,
            aGain32 = 0x00B0,
            aOffset32 = 0x00BC,
            aSerialNo = 0x00C8
        }

        /// <summary>
        /// Offsets into _CalReadData, twice the register distance from 0x90. aSerialNo 0xC8 is 56
        /// registers on, so its offset is byte 112.
        /// </summary>
        public enum excelog6_cal_index_t
        {
            ittGainx = 0,
            ittOffsetx = 4,
            ittGainy = 8,
            ittOffsety = 12,
            iGain = 16,
            iOffset = 40,
            iGain32 = 64,
            iOffset32 = 88,
            iSerialNo = 112
        }

        /// <summary>
        /// Handed out by GetReadDataAddress. Every other buffer belongs to one block, and the array
        /// reference itself is placed in that block's requests, so requests and decoders work on
        /// the same bytes.
        /// </summary>
        protected Byte[] _ReadData;
        protected Byte[] _WriteData;

        /// <summary>
        /// The read buffer is filled by the repeating clock request. The write buffer is staged in
        /// full by SynchroniseTime before its request is queued.
        /// </summary>
        protected Byte[] _TimeReadData;
        protected Byte[] _TimeWriteData;

        /// <summary>
        /// All three live-reading segments share this buffer. Each segment's request targets only
        /// its own byte range, and Process decodes that range before it queues the next segment.
        /// </summary>
        protected Byte[] _WRReadData;

        /// <summary>
        /// _SReadData receives both settings segments. _SWriteData holds each setter's staged bytes
        /// at the same offset a read would use, so every write request sends from that field's own
        /// index.
        /// </summary>
        protected Byte[] _SReadData;
        protected Byte[] _SWriteData;

        protected Byte[] _DRReadData;

        /// <summary>
        /// Two fixed bytes, assigned in the constructor and sent once to aMode.
        /// </summary>
        protected Byte[] _UnlockWriteData;

        protected Byte[] _CalReadData;
        protected Byte[] _CalWriteData;

        /// <summary>
        /// Device clock as last decoded by ProcessTime. After ten or more failed clock reads it
        /// becomes DateTime.MinValue.
        /// </summary>
        public DateTime loggertime;

        /// <summary>
        /// Decoded live readings, one array entry per channel. T_CJ, V_CJ, V_IN, V_IN_CAL and
        /// V_IN_COMP have 16-byte slots and get four entries. R_IN and R_IN_CAL have 8-byte slots
        /// and get two. The remaining entries stay 0 unless a failure sets them to NaN.
        /// </summary>
        public struct excelog6_wr_t
        {
            public float[] T_IN;          //0x0200
            public float[] T_n_1;         //0x020C
            public float[] T_MATHS;       //0x0218
            public float[] T_CJ;          //0x0224
            public float[] V_CJ;          //0x022C
            public float[] V_IN;          //0x0234
            public float[] V_IN_CAL;      //0x023C
            public float[] V_IN_COMP;     //0x0244
            public float[] R_IN;          //0x024C
            public float[] R_IN_CAL;      //0x0250
            public float[] T_MAX;         //0x0254
            public float[] T_MIN;         //0x0260
            public float[] T_AVG;         //0x026C
            public float[] Q;             //0x0278
            public float[] T_STD;         //0x0284
            public float[] T_DISP;        //0x0290
            public float V_BATT;          //0x029C
            public uint ChannelNo;        //0x029E
            public uint ChannelSetNo;     //0x02A0
        }
        public excelog6_wr_t wr;
        /// <summary>
        /// Each flag is set when its segment decodes, and all three are cleared together after ten
        /// failures. All three must be true before data_valid can be true and before
        /// _PostWritePending clears.
        /// </summary>
        private Boolean wr1_valid;
        private Boolean wr2_valid;
        private Boolean wr3_valid;

        /// <summary>
        /// Decoded settings. SamplePeriod, NoOfSamples and GraphInterval each span two registers
        /// and are read as 32-bit values. Every other scalar is one register read as 16 bits.
        /// </summary>
        public struct excelog6_s_t
        {
            public uint SamplePeriod;   //0x00
            public uint NoOfSamples;    //0x02
            public ushort daPrimed;     //0x04
            public ushort daHours;      //0x05
            public ushort daMins;       //0x06
            public ushort daSecs;       //0x07
            public ushort daDay;        //0x08
            public ushort daMonth;      //0x09
            public ushort daYear;       //0x0A
            public ushort AlarmLog;     //0x0B

            public ushort[] DisplayTemp;      //0x0C  
            public ushort[] DisplayInterval;  //0x12
            public ushort[] ColdJunction;     //0x18

            public ushort GraphData1;         //0x1C
            public ushort GraphData2;         //0x1D
            public uint GraphInterval;        //0x1E

            public ushort PowerSavingEnable;  //0x20
            public ushort MaxTimeSinceTouch;  //0x21
            public ushort DegC;               //0x22
            public ushort LanguageSetting;    //0x23
            public ushort Hours;              //0x24
            public ushort Mins;               //0x25
            public ushort Secs;               //0x26
            public ushort Day;                //0x27
            public ushort Month;              //0x28
            public ushort Year;               //0x29

            public ushort[] ChannelType;      //0x2A
            public ushort[] ChannelMaths;     //0x30

            public float[] Setpoint1;         //0x36
            public float[] Setpoint2;         //0x42

            public float[] Hysteresis1;       //0x4E
            public float[] Hysteresis2;       //0x5A

            public ushort[] AlarmStatus1;     //0x66
            public ushort[] AlarmStatus2;     //0x6C

            public float[] UserGain;          //0x72
            public float[] UserOffset;        //0x7E
        }
        public excelog6_s_t s;
        /// <summary>
        /// s1_valid covers the segment read from register 0. s2_valid covers the segment read from
        /// aChannelType.
        /// </summary>
        private Boolean s1_valid;
        private Boolean s2_valid;

        public struct excelog6_dr_t
        {
            public ushort[] Alarm1Triggered;  //0x105C
            public ushort[] Alarm2Triggered;  //0x1062
        }
        public excelog6_dr_t dr;
        /// <summary>
        /// dr_valid is one of the six flags that make up data_valid.
        /// </summary>
        private Boolean dr_valid;

        public struct excelog6_cal_t
        {
            public float ttGainx;     //0x0090
            public float ttOffsetx;   //0x0092
            public float ttGainy;     //0x0094
            public float ttOffsety;   //0x0096
            public float[] Gain;      //0x0098
            public float[] Offset;    //0x00A4
            public float[] Gain32;    //0x00B0
            public float[] Offset32;  //0x00BC
            public UInt32 SerialNo;   //0x00C8
        }
        public excelog6_cal_t cal;
        /// <summary>
        /// cal_valid is set and cleared by ProcessCal, but no data_valid expression reads it.
        /// </summary>
        private Boolean cal_valid;

        /// <summary>
        /// Writes queued but not yet settled by their callbacks. Each setter adds 1 before queuing,
        /// and its write callback subtracts 1 on success or when it gives up after five failures.
        /// </summary>
        protected int _WritePending = 0;
        /// <summary>
        /// Post-write flags, one per block, raised by the write callbacks. Process clears
        /// _PostWritePending, ProcessTime clears _TimePostWritePending, ProcessSettings clears
        /// _SettingsPostWritePending and ProcessCal clears _CalPostWritePending, each on a later
        /// successful read. Until then WritePending reports true.
        /// </summary>
        protected bool _PostWritePending = false;
        protected bool _TimePostWritePending = false;
        protected bool _SettingsPostWritePending = false;
        protected bool _ModePostWritePending = false;
        protected bool _CalPostWritePending = false;

        /// <summary>
        /// Latched by a write callback that gives up after five failures. WriteError returns the
        /// flag and resets it.
        /// </summary>
        protected bool _WriteError = false;

        /// <summary>
        /// Segment cursors for the live readings and the settings. The Setup methods read them to
        /// choose which request to queue, and the callbacks read them to choose which offsets to
        /// decode. They must therefore stay fixed while a segment request is outstanding. Only the
        /// callbacks and the default branch of SetupWRRead change them.
        /// </summary>
        int wr_index = 0;
        int s_index = 0;
        /// <summary>
        /// data_valid starts false. It turns true only after both settings segments, all three
        /// reading segments and the alarm block have each decoded at least once.
        /// </summary>
        public PrinorixExcelog6(byte SlaveAddress, InterfaceRequestList RequestList)
        {

            id = OEM.Instance.Excelog6_Name;
            data_valid = false;
            wr = new excelog6_wr_t();
            s = new excelog6_s_t();
            dr = new excelog6_dr_t();
            cal = new excelog6_cal_t();

            // Six entries per channel array; the decoders fill the ones their block holds.
            wr.T_IN = new float[6];
            wr.T_n_1 = new float[6];
            wr.T_MATHS = new float[6];
            wr.T_CJ = new float[6];
            wr.V_CJ = new float[6];
            wr.V_IN = new float[6];
            wr.V_IN_CAL = new float[6];
            wr.V_IN_COMP = new float[6];
            wr.R_IN = new float[6];
            wr.R_IN_CAL = new float[6];
            wr.T_MAX = new float[6];
            wr.T_MIN = new float[6];
            wr.T_AVG = new float[6];
            wr.Q = new float[6];
            wr.T_STD = new float[6];
            wr.T_DISP = new float[6];
            s.DisplayTemp = new ushort[6];
            s.DisplayInterval = new ushort[6];
            s.ColdJunction = new ushort[6];
            s.ChannelType = new ushort[6];
            s.ChannelMaths = new ushort[6];
            s.AlarmStatus1 = new ushort[6];
            s.AlarmStatus2 = new ushort[6];
            s.Setpoint1 = new float[6];
            s.Setpoint2 = new float[6];
            s.Hysteresis1 = new float[6];
            s.Hysteresis2 = new float[6];
            s.UserGain = new float[6];
            s.UserOffset = new float[6];
            dr.Alarm1Triggered = new ushort[6];
            dr.Alarm2Triggered = new ushort[6];
            cal.Gain = new float[6];
            cal.Offset = new float[6];
            cal.Gain32 = new float[6];
            cal.Offset32 = new float[6];

            // Both fields must be set before SetupSRead and SetupWRRead run, because those methods
            // build their requests from _SlaveAddress and _RequestList rather than from the
            // parameters.
            _SlaveAddress = SlaveAddress;

            _RequestList = RequestList;

            _ReadData = new Byte[excelog6_memory_size];
            _WriteData = new Byte[excelog6_memory_size];

            _TimeReadData = new Byte[excelog6_time_memory_size];
            _TimeWriteData = new Byte[excelog6_time_memory_size];

            _WRReadData = new Byte[excelog6_wr_memory_size];

            _SReadData = new Byte[excelog6_s_memory_size];
            _SWriteData = new Byte[excelog6_s_memory_size];

            _DRReadData = new Byte[excelog6_dr_memory_size];

            // Fixed payload for the one-off write to aMode. With quantity 1, exactly these 2 bytes
            // are sent.
            _UnlockWriteData = new Byte[2] { 0xD2, 0x04 };

            _CalReadData = new Byte[excelog6_cal_memory_size];
            _CalWriteData = new Byte[excelog6_cal_memory_size];

            // s_index and wr_index start at 0, so these calls queue the first segment of each
            // block. Every later segment is queued by the callback for the segment before it.
            SetupSRead();
            SetupWRRead();

            // Reads the 12-register clock block into _TimeReadData from offset iSeconds.
            InterfaceRequest req = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_RD,
                slave = SlaveAddress,
                address1 = (ushort)excelog6_time_address_t.aSeconds,
                data1 = _TimeReadData,
                index1 = (ushort)excelog6_time_index_t.iSeconds,
                quantity1 = excelog6_time_memory_size / 2,
                onfinish = new InterfaceRequestFunction(ProcessTime),
                repeat = true,
                attempt = 0
            };
            // Unlike the segmented reads, which set repeat false and are queued again by their
            // callbacks, this request has repeat true. ProcessTime always decodes from offset 0.
            _RequestList.InsertAtEnd(req);

            InterfaceRequest req2 = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_RD,
                slave = SlaveAddress,
                address1 = (ushort)excelog6_dr_address_t.aAlarm1Triggered,
                data1 = _DRReadData,
                index1 = (ushort)excelog6_dr_index_t.iAlarm1Triggered,
                quantity1 = excelog6_dr_memory_size / 2,
                onfinish = new InterfaceRequestFunction(ProcessDR),
                repeat = true,
                attempt = 0
            };
            // Both alarm arrays come from one 12-register request into _DRReadData, which
            // ProcessDR decodes. repeat is true, as it is for the clock read.
            _RequestList.InsertAtEnd(req2);


            // MB_WR writes a single register: the 2 bytes of _UnlockWriteData. repeat is
            // false, so it is sent once per instance.
            InterfaceRequest req3 = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_WR,
                slave = SlaveAddress,
                address2 = (ushort)excelog6_unlock_address_t.aMode,
                data2 = _UnlockWriteData,
                index2 = (ushort)excelog6_unlock_index_t.iMode,
                quantity2 = excelog6_unlock_memory_size / 2,
                onfinish = new InterfaceRequestFunction(ProcessUnlock),
                repeat = false,
                attempt = 0
            };
            // Queued with InsertNext, as every write in this class is, while all the reads use
            // InsertAtEnd.
            _RequestList.InsertNext(req3);

            InterfaceRequest req4 = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_RD,
                slave = SlaveAddress,
                address1 = (ushort)excelog6_cal_address_t.attGainx,
                data1 = _CalReadData,
                index1 = (ushort)excelog6_cal_index_t.ittGainx,
                quantity1 = excelog6_cal_memory_size / 2,
                onfinish = new InterfaceRequestFunction(ProcessCal),
                repeat = true,
                attempt = 0
            };
            // 58 registers, 116 bytes, from 0x90 through the end of SerialNo. ProcessCal decodes
            // every field from this one buffer.
            _RequestList.InsertAtEnd(req4);

        }

        /// <summary>
        /// Queues the read for the current segment of the live readings block. Segment 0 reads 60
        /// registers (bytes 0 to 119). Segment 1 reads 60 registers (bytes 120 to 239). Segment 2
        /// reads 42 registers (bytes 224 to 307, the end of the 308-byte buffer). Any other value
        /// of wr_index restarts at segment 0.
        /// </summary>
        void SetupWRRead()
        {
            InterfaceRequest req;
            // Example: after Process decodes segment 0, it sets wr_index to 1, so the next call
            // here queues 60 registers from aV_IN_CAL into byte 120 of the same buffer.
            switch (wr_index)
            {
                case 0:
                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_wr_address_t.aT_IN,
                        data1 = _WRReadData,
                        index1 = (ushort)excelog6_wr_index_t.iT_IN,
                        quantity1 = 60,
                        onfinish = new InterfaceRequestFunction(Process),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
                case 1:

                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_wr_address_t.aV_IN_CAL,
                        data1 = _WRReadData,
                        index1 = (ushort)excelog6_wr_index_t.iV_IN_CAL,
                        quantity1 = 60,
                        onfinish = new InterfaceRequestFunction(Process),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
                case 2:

                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_wr_address_t.aQ,
                        data1 = _WRReadData,
                        index1 = (ushort)excelog6_wr_index_t.iQ,
                        quantity1 = 42,
                        onfinish = new InterfaceRequestFunction(Process),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
                default:
                    // The cursor is reset here as well, so Process, which reads wr_index when the
                    // reply arrives, decodes that reply as segment 0.
                    wr_index = 0;
                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_wr_address_t.aT_IN,
                        data1 = _WRReadData,
                        index1 = (ushort)excelog6_wr_index_t.iT_IN,
                        quantity1 = 60,
                        onfinish = new InterfaceRequestFunction(Process),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
            }
        }

        /// <summary>
        /// Queues the read for the current settings segment. Segment 0 is 42 registers from
        /// register 0, bytes 0 to 83, ending after Year. Segment 1 starts at aChannelType, byte 84,
        /// with (276 minus 84) over 2, that is 96 registers, to the end of the buffer. The default
        /// case reads segment 0 but leaves s_index alone; ProcessSettings then resets s_index to 0
        /// without decoding that reply.
        /// </summary>
        void SetupSRead()
        {
            InterfaceRequest req;
            switch (s_index)
            {
                case 0:
                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_s_address_t.aSamplePeriod,
                        data1 = _SReadData,
                        index1 = (ushort)excelog6_s_index_t.iSamplePeriod,
                        quantity1 = 42,
                        onfinish = new InterfaceRequestFunction(ProcessSettings),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
                case 1:
                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_s_address_t.aChannelType,
                        data1 = _SReadData,
                        index1 = (ushort)excelog6_s_index_t.iChannelType,
                        quantity1 = (excelog6_s_memory_size - (int)excelog6_s_index_t.iChannelType) / 2,
                        onfinish = new InterfaceRequestFunction(ProcessSettings),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);

                    break;

                default:
                    req = new InterfaceRequest
                    {
                        command = (byte)Interface_Commands.MB_RD,
                        slave = _SlaveAddress,
                        address1 = (ushort)excelog6_s_address_t.aSamplePeriod,
                        data1 = _SReadData,
                        index1 = (ushort)excelog6_s_index_t.iSamplePeriod,
                        quantity1 = 42,
                        onfinish = new InterfaceRequestFunction(ProcessSettings),
                        repeat = false,
                        attempt = 0
                    };
                    _RequestList.InsertAtEnd(req);
                    break;
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the instance. It removes the requests queued
        /// for this slave address from the shared list, then drops the references to the buffers.
        /// </summary>
        ~PrinorixExcelog6()
        {
            _RequestList.RemoveSlave(_SlaveAddress);
            _ReadData = null;
            _WriteData = null;

            _TimeReadData = null;
            _TimeWriteData = null;

            _WRReadData = null;

            _SReadData = null;
            _SWriteData = null;

            _DRReadData = null;
        }

        /// <summary>
        /// Returns the _ReadData array itself, not a copy, so a caller that writes into it changes
        /// this object's buffer.
        /// </summary>
        public byte[] GetReadDataAddress()
        {
            return _ReadData;
        }

        /// <summary>
        /// Raises every post-write flag, so WritePending reports true until the reads that clear
        /// those flags have run.
        /// </summary>
        protected void Refresh()
        {
            _PostWritePending = true;
            _TimePostWritePending = true;
            _SettingsPostWritePending = true;
            _ModePostWritePending = true;
            _CalPostWritePending = true;
        }

        /// <summary>
        /// True while any write is still counted in _WritePending or any post-write flag is raised.
        /// Command exposes it under the name WritePending.
        /// </summary>
        protected bool WritePending()
        {
            if ((_WritePending > 0) || _PostWritePending || _TimePostWritePending ||
                _SettingsPostWritePending || _ModePostWritePending || _CalPostWritePending)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Read-and-clear: returns true once after a write has given up, then false until another
        /// write gives up.
        /// </summary>
        protected bool WriteError()
        {
            if (_WriteError == true)
            {
                _WriteError = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes all six 4-byte clock values in one MB_MW request of 12 registers. The byte
        /// layout follows excelog6_time_index_t. Seconds go at offset 0, minutes at 4, hours at 8,
        /// day at 12, month minus 1 at 16, and year minus 1900 at 20. For example, a month of 12 is
        /// sent as 11.
        /// </summary>
        protected void SynchroniseTime()
        {
            // Every field comes from the one moment, so a call that crosses a second or minute
            // boundary cannot mix values from two.
            DateTime now = DateTime.Now;
            // BitConverter produces the bytes in the machine's byte order, which is the same order
            // ProcessTime uses with ToInt32 to read them back.
            Byte[] yearbyte = BitConverter.GetBytes((uint)(now.Year - 1900));
            Byte[] monthbyte = BitConverter.GetBytes((uint)(now.Month - 1));
            Byte[] daybyte = BitConverter.GetBytes((uint)now.Day);
            Byte[] hourbyte = BitConverter.GetBytes((uint)now.Hour);
            Byte[] minutebyte = BitConverter.GetBytes((uint)now.Minute);
            Byte[] secondbyte = BitConverter.GetBytes((uint)now.Second);

            _TimeWriteData[20] = yearbyte[0];
            _TimeWriteData[21] = yearbyte[1];
            _TimeWriteData[22] = yearbyte[2];
            _TimeWriteData[23] = yearbyte[3];
            _TimeWriteData[16] = monthbyte[0];
            _TimeWriteData[17] = monthbyte[1];
            _TimeWriteData[18] = monthbyte[2];
            _TimeWriteData[19] = monthbyte[3];
            _TimeWriteData[12] = daybyte[0];
            _TimeWriteData[13] = daybyte[1];
            _TimeWriteData[14] = daybyte[2];
            _TimeWriteData[15] = daybyte[3];
            _TimeWriteData[8] = hourbyte[0];
            _TimeWriteData[9] = hourbyte[1];
            _TimeWriteData[10] = hourbyte[2];
            _TimeWriteData[11] = hourbyte[3];
            _TimeWriteData[4] = minutebyte[0];
            _TimeWriteData[5] = minutebyte[1];
            _TimeWriteData[6] = minutebyte[2];
            _TimeWriteData[7] = minutebyte[3];
            _TimeWriteData[0] = secondbyte[0];
            _TimeWriteData[1] = secondbyte[1];
            _TimeWriteData[2] = secondbyte[2];
            _TimeWriteData[3] = secondbyte[3];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_MW,
                data2 = _TimeWriteData,
                index2 = (ushort)excelog6_time_index_t.iSeconds,
                address2 = (ushort)excelog6_time_address_t.aSeconds,
                quantity2 = excelog6_time_memory_size / 2,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessTimeWrite)
            };
            // The write is counted before it is queued. ProcessTimeWrite subtracts it again and
            // raises _TimePostWritePending, which the next successful clock read clears.
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Stages one 16-bit register in _SWriteData at the field's own offset and sends it with
        /// MB_WR. There is no range check here, because Command limits the channel to 0 to 5 and
        /// the type to 0 to 14 first. Example: channel 5 gives byte 0x54 + 10 = 94 and register
        /// 0x2A + 5 = 0x2F.
        /// </summary>
        protected void SetInputType(int channel, int inputtype)
        {
            int i, j;
            // The cast keeps only the low 16 bits of the int, so an unchecked value would be
            // truncated rather than rejected.
            Byte[] valuebytes = BitConverter.GetBytes((UInt16)inputtype);

            // A register is 2 bytes, so the buffer offset steps by 2 per channel while the address
            // steps by 1.
            i = (int)excelog6_s_index_t.iChannelType + (channel * 2);
            j = (int)excelog6_s_address_t.aChannelType + channel;

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Same single-register pattern as SetInputType, applied to the DisplayTemp registers.
        /// Channel 2 writes bytes 28 and 29, which is 0x18 plus 4, to register 0x0E.
        /// </summary>
        protected void SetDisplayTemp(int channel, int displaytemp)
        {
            int i, j;
            Byte[] valuebytes = BitConverter.GetBytes((UInt16)displaytemp);

            i = (int)excelog6_s_index_t.iDisplayTemp + (channel * 2);
            j = (int)excelog6_s_address_t.aDisplayTemp + channel;

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Same single-register write for the cold-junction setting. Channel 3, the last of the
        /// four, is byte 0x30 + 6 = 54 and register 0x1B, just before GraphData1 at 0x1C.
        /// </summary>
        protected void SetColdJunction(int channel, int coldjunction)
        {
            int i, j;
            Byte[] valuebytes = BitConverter.GetBytes((UInt16)coldjunction);

            i = (int)excelog6_s_index_t.iColdJunction + (channel * 2);
            j = (int)excelog6_s_address_t.aColdJunction + channel;

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Writes the channel paired with this one, which GetChannelString reads when DisplayTemp
        /// is 2. Channel 1 with value 3 puts 3 into register 0x31, staged at byte 96 + 2 = 98.
        /// </summary>
        protected void SetChannelMaths(int channel, int maths)
        {
            int i, j;
            Byte[] valuebytes = BitConverter.GetBytes((UInt16)maths);

            i = (int)excelog6_s_index_t.iChannelMaths + (channel * 2);
            j = (int)excelog6_s_address_t.aChannelMaths + channel;

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Channel 4 goes to byte 0x24 + 8 = 44 and register 0x12 + 4 = 0x16. Command accepts only
        /// values 1 to 60.
        /// </summary>
        protected void SetDisplayInterval(int channel, int interval)
        {
            int i, j;
            Byte[] valuebytes = BitConverter.GetBytes((UInt16)interval);

            i = (int)excelog6_s_index_t.iDisplayInterval + (channel * 2);
            j = (int)excelog6_s_address_t.aDisplayInterval + channel;

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// A float takes 4 bytes and 2 registers, so the buffer steps by 4 per channel and the
        /// address by 2. Channel 2 is byte 228 + 8 = 236 and address 0x72 + 4 = 0x76. MB_MW is
        /// used because 2 registers are written.
        /// </summary>
        protected void SetUserGain(int channel, float gain)
        {
            int i, j;
            // The float's 4 bytes are staged in BitConverter order, the order ProcessSettings
            // reads them back with ToSingle.
            Byte[] valuebytes = BitConverter.GetBytes(gain);

            i = (int)excelog6_s_index_t.iUserGain + (channel * 4);
            j = (int)excelog6_s_address_t.aUserGain + (channel * 2);

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];
            _SWriteData[i + 2] = valuebytes[2];
            _SWriteData[i + 3] = valuebytes[3];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_MW,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 2,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Same float write as SetUserGain, applied to the UserOffset slots. Channel 0 is bytes 252
        /// to 255 and registers 0x7E and 0x7F. Command limits the offset to -10 to 10.
        /// </summary>
        protected void SetUserOffset(int channel, float offset)
        {
            int i, j;
            Byte[] valuebytes = BitConverter.GetBytes(offset);

            i = (int)excelog6_s_index_t.iUserOffset + (channel * 4);
            j = (int)excelog6_s_address_t.aUserOffset + (channel * 2);

            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];
            _SWriteData[i + 2] = valuebytes[2];
            _SWriteData[i + 3] = valuebytes[3];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_MW,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 2,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Writes two adjacent settings in one MB_MW request of 2 registers. Register 0x20, the
        /// power-saving flag, is bytes 64 and 65. Register 0x21, the idle time, is bytes 66 and 67.
        /// ProcessSettings reads them back as PowerSavingEnable and MaxTimeSinceTouch.
        /// </summary>
        protected void WritePowerOptions(ushort idle_time, bool enable)
        {
            Byte[] valuebytes = BitConverter.GetBytes(idle_time);

            int i = (int)excelog6_s_index_t.iPowerSavingEnable;
            int j = (int)excelog6_s_address_t.aPowerSavingEnable;

            if (enable)
                _SWriteData[i] = 1;
            else
                _SWriteData[i] = 0;


            // The flag register takes 1 or 0 in its first byte and 0 in its second, leaving no
            // stale byte from an earlier staging.
            _SWriteData[i + 1] = 0;
            // idle_time is already a ushort, so GetBytes yields exactly the 2 bytes that fill
            // register 0x21.
            _SWriteData[i+2] = valuebytes[0];
            _SWriteData[i+3] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_MW,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 2,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Writes the 32-bit serial number as two registers at 0xC8, staged at _CalWriteData offset
        /// 112. ProcessCalWrite then raises _CalPostWritePending, which the next successful
        /// calibration read clears.
        /// </summary>
        protected void WriteSerialNo(uint serialno)
        {
            Byte[] valuebytes = BitConverter.GetBytes(serialno);

            int i = (int)excelog6_cal_index_t.iSerialNo;
            int j = (int)excelog6_cal_address_t.aSerialNo;


            _CalWriteData[i] = valuebytes[0];
            _CalWriteData[i + 1] = valuebytes[1];
            _CalWriteData[i + 2] = valuebytes[2];
            _CalWriteData[i + 3] = valuebytes[3];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_MW,
                data2 = _CalWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 2,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessCalWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Single-register write of the language setting at byte 0x46 (70) and register 0x23. No
        /// range is checked here or in Command.
        /// </summary>
        protected void WriteLanguage(ushort language)
        {
            Byte[] valuebytes = BitConverter.GetBytes(language);

            int i = (int)excelog6_s_index_t.iLanguageSetting;
            int j = (int)excelog6_s_address_t.aLanguageSetting;


            _SWriteData[i] = valuebytes[0];
            _SWriteData[i + 1] = valuebytes[1];

            InterfaceRequest req = new InterfaceRequest()
            {
                slave = _SlaveAddress,
                command = (byte)Interface_Commands.MB_WR,
                data2 = _SWriteData,
                index2 = (ushort)i,
                address2 = (ushort)j,
                quantity2 = 1,
                repeat = false,
                attempt = 0,
                onfinish = new InterfaceRequestFunction(ProcessSettingsWrite)
            };
            _WritePending += 1;
            _RequestList.InsertNext(req);
        }

        protected void StartUpdate(string Filename)
        { }

        /// <summary>
        /// With no failures the write is settled: the counter drops and the post-write flag is
        /// raised. At five or more failures it settles the same way, but it also latches
        /// _WriteError and returns 1. With one to four failures it changes nothing, and the write
        /// stays counted in _WritePending.
        /// </summary>
        protected UInt32 ProcessTimeWrite(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                --_WritePending;
                _TimePostWritePending = true;
                return 0x00;
            }
            else if (_RequestList.FailCount() >= 5)
            {
                _WriteError = true;
                --_WritePending;
                _TimePostWritePending = true;
                return 0x01;
            }
            return 0x00;

        }

        /// <summary>
        /// Same outcome rules as ProcessTimeWrite, for the settings setters, raising
        /// _SettingsPostWritePending. ProcessSettings clears that flag once both segments are
        /// valid.
        /// </summary>
        protected UInt32 ProcessSettingsWrite(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                --_WritePending;
                _SettingsPostWritePending = true;
                return 0x00;
            }
            else if (_RequestList.FailCount() >= 5)
            {
                _WriteError = true;
                --_WritePending;
                _SettingsPostWritePending = true;
                return 0x01;
            }
            return 0x00;

        }

        /// <summary>
        /// Same outcome rules, for WriteSerialNo, raising _CalPostWritePending.
        /// </summary>
        protected UInt32 ProcessCalWrite(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                --_WritePending;
                _CalPostWritePending = true;
                return 0x00;
            }
            else if (_RequestList.FailCount() >= 5)
            {
                _WriteError = true;
                --_WritePending;
                _CalPostWritePending = true;
                return 0x01;
            }
            return 0x00;

        }



        /// <summary>
        /// Returns values last decoded by ProcessSettings, which are 0 before the first settings
        /// read. Names are compared exactly, case included. Any other name throws
        /// ArgumentException, with the name passed as the parameter name.
        /// </summary>
        public override object Get(string Name)
        {
            // Both are boxed ushorts: the idle time in seconds and the power saving flag.
            if (string.Equals(Name, "IdleTime"))
                return s.MaxTimeSinceTouch;

            if (string.Equals(Name, "PowerSavingEnable"))
                return s.PowerSavingEnable;

            throw new ArgumentException("Invalid name", Name);
        }

        /// <summary>
        /// String-keyed dispatcher whose names match exactly, case included. Arguments are unboxed
        /// with plain casts, so each must be boxed as the exact type it is cast to: int for
        /// channels, float for gain and offset, ushort for idle time and language, uint for the
        /// serial number. Anything else throws InvalidCastException. Setters validate and queue a
        /// write, then return null. Getters return cached values and do not start a read.
        /// </summary>
        public override object Command(string command, params object[] args)
        {
            // Calling this clears the error flag, so only the first caller after a failed write
            // sees true.
            if (string.Equals(command, "WriteError"))
                return WriteError();

            if (string.Equals(command, "WritePending"))
                return WritePending();

            if (string.Equals(command, "Get_T_DISP"))
            {
                // T_DISP is filled by the third live-reading segment and becomes NaN after ten
                // failed reads.
                int channel = (int)args[0];

                // 0 to 5 matches the six entries of every per-channel array.
                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid index", command);
                }
                return wr.T_DISP[channel];
            }

            if (string.Equals(command, "GetInputType"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid index", command);
                }
                return s.ChannelType[channel];
            }

            if (string.Equals(command, "SetInputType"))
            {
                int channel = (int)args[0];
                int inputtype = (int)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                // InputMin, InputMax and L_Types hold 15 types.
                if ((inputtype < 0) || (inputtype > 14))
                {
                    throw new ArgumentException("Invalid input type", command);
                }
                SetInputType(channel, inputtype);
                return null;
            }

            if (string.Equals(command, "GetDisplayTemp"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.DisplayTemp[channel];
            }

            if (string.Equals(command, "SetDisplayTemp"))
            {
                int channel = (int)args[0];
                int displaytemp = (int)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                // 1 selects the L_Avg label and 2 selects the difference label in
                // GetChannelString; 2 also selects FormatDiff in GetTemperatureString. Any other
                // value gives the plain form.
                if ((displaytemp < 0) || (displaytemp > 2))
                {
                    throw new ArgumentException("Invalid display temp", command);
                }
                SetDisplayTemp(channel, displaytemp);
                return null;
            }

            if (string.Equals(command, "GetColdJunction"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.ColdJunction[channel];
            }

            if (string.Equals(command, "SetColdJunction"))
            {
                int channel = (int)args[0];
                int coldjunction = (int)args[1];

                // Only channels 1 to 4 have a cold-junction register; GraphData1 follows them.
                if ((channel < 0) || (channel > 3))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                if ((coldjunction < 0) || (coldjunction > 3))
                {
                    throw new ArgumentException("Invalid cold junction", command);
                }
                SetColdJunction(channel, coldjunction);
                return null;
            }

            if (string.Equals(command, "GetDisplayInterval"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.DisplayInterval[channel];
            }

            if (string.Equals(command, "SetDisplayInterval"))
            {
                int channel = (int)args[0];
                int interval = (int)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                if ((interval < 1) || (interval > 60))
                {
                    throw new ArgumentException("Invalid interval", command);
                }
                SetDisplayInterval(channel, interval);
                return null;
            }

            if (string.Equals(command, "GetChannelMaths"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.ChannelMaths[channel];
            }

            if (string.Equals(command, "SetChannelMaths"))
            {
                int channel = (int)args[0];
                int maths = (int)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                // The paired channel must be 0 to 5. If it equals the channel itself,
                // GetChannelString shows ΔT/t instead of a CHn-CHm pair.
                if ((maths < 0) || (maths > 5))
                {
                    throw new ArgumentException("Invalid differential channel", command);
                }
                SetChannelMaths(channel, maths);
                return null;
            }

            if (string.Equals(command, "GetUserGain"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.UserGain[channel];
            }

            if (string.Equals(command, "SetUserGain"))
            {
                int channel = (int)args[0];
                float gain = (float)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                // Gain must lie within 0.5 to 2.0, inclusive at both ends.
                if ((gain < 0.5f) || (gain > 2.0f))
                {
                    throw new ArgumentException("Invalid gain", command);
                }
                SetUserGain(channel, gain);
                return null;
            }

            if (string.Equals(command, "GetUserOffset"))
            {
                int channel = (int)args[0];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                return s.UserOffset[channel];
            }

            if (string.Equals(command, "SetUserOffset"))
            {
                int channel = (int)args[0];
                float offset = (float)args[1];

                if ((channel < 0) || (channel > 5))
                {
                    throw new ArgumentException("Invalid channel", command);
                }
                if ((offset < -10.0f) || (offset > 10.0f))
                {
                    throw new ArgumentException("Invalid offset", command);
                }
                SetUserOffset(channel, offset);
                return null;
            }

            // Builds a channel's label from the cached settings, numbering channels from 1 in the
            // text. Example: index 1 with DisplayTemp 2 and ChannelMaths 3 gives CH2-CH4, while
            // ChannelMaths 1 gives CH2 ΔT/t plus the type suffix. With longchannel set, the suffix
            // is the input type's name in brackets.
            if (string.Equals(command, "GetChannelString"))
            {
                int index = (int)args[0];
                bool longchannel = (bool)args[1];
                string chanstr;
                string typestr;

                if ((index < 0) || (index > 5))
                {
                    throw new ArgumentException("Invalid index", command);
                }

                ushort channelmaths = s.ChannelMaths[index];
                // ChannelType comes from the device and indexes L_Types directly, so it must be a
                // valid type index whenever longchannel is true.
                ushort inputtype = s.ChannelType[index];
                typestr = "";
                chanstr = "";
                if (longchannel)
                {
                    if (index < 4)
                    {
                        typestr = " (" + Translation.Instance.L_Types[inputtype] + ")";
                    }
                    else
                    {
                        typestr = " (" + Translation.Instance.L_Types[inputtype] + ")";
                    }
                }

                if (s.DisplayTemp[index] == 1)
                {
                    // The format string ends in a space, which separates the channel number from
                    // the L_Avg text.
                    chanstr = "CH" + string.Format("{0:D} ", index + 1) + Translation.Instance.L_Avg + typestr;
                }
                else if (s.DisplayTemp[index] == 2)
                {
                    if (channelmaths != index)
                    {
                        // The pair form carries no type suffix, even when longchannel is set.
                        chanstr = string.Format("CH{0:D}-CH{1:D}", index + 1, channelmaths + 1);
                    }
                    else
                        chanstr = "CH" + string.Format("{0:D}", index + 1) + " ΔT/t" + typestr;
                }
                else
                    chanstr = "CH" + string.Format("{0:D}", index + 1) +typestr;
                return chanstr;
            }

            // Returns five dashes until data_valid is true, which also covers the NaN readings
            // left after repeated read failures. Otherwise T_DISP is checked against the limits
            // for the channel's input type: above InputMax gives the up markers and below InputMin
            // gives the down markers. Example: type 0 with T_DISP at 1400 exceeds 1372 and shows
            // the up markers.
            if (string.Equals(command, "GetTemperatureString"))
            {
                int index = (int)args[0];
                string output;

                if ((index < 0) || (index > 5))
                {
                    throw new ArgumentException("Invalid index", command);
                }
                if (!data_valid)
                {
                    output = "-----";
                }
                else
                {
                    ushort inputtype = s.ChannelType[index];
                    if (wr.T_DISP[index] > InputMax[inputtype])
                    {
                        output = "˄˄˄˄˄";
                    }
                    else if (wr.T_DISP[index] < InputMin[inputtype])
                    {
                        output = "˅˅˅˅˅";
                    }
                    else
                    {
                        // Difference mode formats through FormatDiff and every other mode through
                        // Format. In both cases F1 then keeps one decimal place.
                        if (s.DisplayTemp[index] == 2)
                        {
                            output = string.Format("{0:F1}", Units.Instance.FormatDiff(wr.T_DISP[index]));
                        }
                        else
                        {
                            // Change output to be formatted in the units being used
                            output = string.Format("{0:F1}", Units.Instance.Format(wr.T_DISP[index]));
                        }
                    }
                }

                return output;
            }

            // There is no range check, so an index outside 0 to 5 throws IndexOutOfRangeException.
            // Only a register value of exactly 1 counts as triggered.
            if (string.Equals(command, "GetAlarm1Triggered"))
            {
                int i = (int)args[0];

                if (dr.Alarm1Triggered[i] == 1)
                    return true;
                else
                    return false;
            }

            if (string.Equals(command, "GetAlarm2Triggered"))
            {
                int i = (int)args[0];

                if (dr.Alarm2Triggered[i] == 1)
                    return true;
                else
                    return false;
            }

            if (string.Equals(command, "SynchroniseTime"))
            {
                SynchroniseTime();
                return null;
            }

            if (string.Equals(command, "WritePowerOptions"))
            {
                // Both arguments are unboxed as ushort and bool. The idle time has no range check.
                ushort idle_time = (ushort)args[0];
                bool enable = (bool)args[1];

                WritePowerOptions(idle_time, enable);
                return null;
            }

            if (string.Equals(command, "WriteSerialNo"))
            {
                uint serialno = (uint)args[0];

                WriteSerialNo(serialno);
                return null;
            }

            if (string.Equals(command, "WriteLanguage"))
            {
                ushort language = (ushort)args[0];

                WriteLanguage(language);
                return null;
            }

            throw new ArgumentException("Invalid command", command);
        }


        /// <summary>
        /// Same outcome rules as ProcessTimeWrite, raising _ModePostWritePending instead.
        /// </summary>
        protected UInt32 ProcessModeWrite(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                --_WritePending;
                _ModePostWritePending = true;
                return 0x00;
            }
            else if (_RequestList.FailCount() >= 5)
            {
                _WriteError = true;
                --_WritePending;
                _ModePostWritePending = true;
                return 0x01;
            }
            return 0x00;
        }

        /// <summary>
        /// Same outcome rules, raising _PostWritePending. Process clears that flag on a successful
        /// segment once all three segments are valid.
        /// </summary>
        protected UInt32 ProcessWrite(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                --_WritePending;
                _PostWritePending = true;
                return 0x00;
            }
            else if (_RequestList.FailCount() >= 5)
            {
                _WriteError = true;
                --_WritePending;
                _PostWritePending = true;
                return 0x01;
            }
            return 0x00;

        }

        /// <summary>
        /// Callback for each live-reading segment. On success it decodes the range named by
        /// wr_index, marks that segment valid, advances the cursor from 0 to 1 to 2 and back to 0,
        /// and queues the next segment, so one segment request of this block is in the list at a
        /// time. After ten or more failures it sets the readings to NaN, clears the segment flags
        /// and queues nothing. With one to nine failures it does nothing.
        /// </summary>
        protected override UInt32 Process(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                if (wr_index == 0)
                {
                    //Get the read values into the local variables
                    for (int i = 0; i < 6; i++)
                    {
                        wr.T_IN[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_IN + (i * 4)));
                        wr.T_n_1[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_n_1 + (i * 4)));
                        wr.T_MATHS[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_MATHS + (i * 4)));
                    }
                    // The cold-junction and voltage slots are 16 bytes each, so only four channels
                    // are decoded here.
                    for (int i = 0; i < 4; i++)
                    {
                        wr.T_CJ[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_CJ + (i * 4)));
                        wr.V_CJ[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iV_CJ + (i * 4)));
                        wr.V_IN[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iV_IN + (i * 4)));
                    }
                    wr1_valid = true;
                    wr_index = 1;
                }
                else if (wr_index == 1)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        wr.T_MAX[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_MAX + (i * 4)));
                        wr.T_MIN[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_MIN + (i * 4)));
                        wr.T_AVG[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_AVG + (i * 4)));
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        wr.V_IN_CAL[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iV_IN_CAL + (i * 4)));
                        wr.V_IN_COMP[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iV_IN_COMP + (i * 4)));
                    }
                    // R_IN and R_IN_CAL have 8-byte slots, which hold two floats each.
                    for (int i = 0; i < 2; i++)
                    {
                        wr.R_IN[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iR_IN + (i * 4)));
                        wr.R_IN_CAL[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iR_IN_CAL + (i * 4)));
                    }
                    wr2_valid = true;
                    wr_index = 2;
                }
                else if (wr_index == 2)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        wr.Q[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iQ + (i * 4)));
                        wr.T_STD[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_STD + (i * 4)));
                        wr.T_DISP[i] = BitConverter.ToSingle(_WRReadData, (int)(excelog6_wr_index_t.iT_DISP + (i * 4)));
                    }
                    wr.V_BATT = BitConverter.ToSingle(_WRReadData, (int)excelog6_wr_index_t.iV_BATT);
                    // ChannelNo and ChannelSetNo are read as 32-bit values, 4 bytes each, ending
                    // exactly at byte 308.
                    wr.ChannelNo = BitConverter.ToUInt32(_WRReadData, (int)excelog6_wr_index_t.iChannelNo);
                    wr.ChannelSetNo = BitConverter.ToUInt32(_WRReadData, (int)excelog6_wr_index_t.iChannelSetNo);
                    wr3_valid = true;
                    wr_index = 0;
                }
                else
                {
                    wr_index = 0;
                }
                // The next request is queued only on success, and by now wr_index already names
                // the next segment.
                SetupWRRead();
                // Once all three segments have ever been valid, any successful segment clears the
                // flag, not only a fresh full pass.
                if (wr1_valid && wr2_valid && wr3_valid)
                {
                    _PostWritePending = false;
                }

                // Temperatures is raised only when every block is valid, so listeners never see a
                // partial first read.
                data_valid = s1_valid && s2_valid && wr1_valid && wr2_valid && wr3_valid && dr_valid;
                if (data_valid)
                    OnPropertyChanged("Temperatures");
            }
            else if (_RequestList.FailCount() >= 10)
            {
                for (int i = 0; i < 6; i++)
                {
                    wr.T_IN[i] = float.NaN;
                    wr.T_n_1[i] = float.NaN;
                    wr.T_MATHS[i] = float.NaN;

                    wr.T_MAX[i] = float.NaN;
                    wr.T_MIN[i] = float.NaN;
                    wr.T_AVG[i] = float.NaN;

                    wr.Q[i] = float.NaN;
                    wr.T_STD[i] = float.NaN;
                    wr.T_DISP[i] = float.NaN;
                }
                for (int i = 0; i < 4; i++)
                {
                    wr.T_CJ[i] = float.NaN;
                    wr.V_CJ[i] = float.NaN;
                    wr.V_IN[i] = float.NaN;

                    wr.V_IN_CAL[i] = float.NaN;
                    wr.V_IN_COMP[i] = float.NaN;
                }
                for (int i = 0; i < 2; i++)
                {
                    wr.R_IN[i] = float.NaN;
                    wr.R_IN_CAL[i] = float.NaN;
                }

                wr.V_BATT = float.NaN;

                wr.ChannelNo = 0;
                wr.ChannelSetNo = 0;

                wr1_valid = false;
                wr2_valid = false;
                wr3_valid = false;
                // The event fires only on the change from valid to invalid, not on each later
                // failure.
                if (data_valid)
                {
                    data_valid = false;
                    OnPropertyChanged("Temperatures");
                }
            }


            return 0x00;

        }

        /// <summary>
        /// Decodes six 32-bit clock values. Month is stored counting from 0 and the year as years
        /// since 1900, so a raw month of 11 becomes 12 and 1900 is added to the raw year.
        /// </summary>
        protected UInt32 ProcessTime(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                int second = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iSeconds);
                int minute = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iMinutes);
                int hour = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iHours);
                int day = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iDays);
                int month = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iMonth) + 1;
                int year = BitConverter.ToInt32(_TimeReadData, (int)excelog6_time_index_t.iYear) + 1900;
                // DateTime's constructor throws ArgumentOutOfRangeException if any field is out of
                // range, such as a day of 0, and nothing in this callback catches it.
                loggertime = new DateTime(year, month, day, hour, minute, second);
                OnPropertyChanged("ExcelogTime");

                if (_TimePostWritePending == true)
                {
                    _TimePostWritePending = false;
                }
            }
            else if (_RequestList.FailCount() >= 10)
            {
                // The reset value is DateTime.MinValue, announced under the name Time, while a
                // successful read announces ExcelogTime.
                loggertime = new DateTime();
                OnPropertyChanged("Time");
            }

            return 0x00;

        }

        /// <summary>
        /// Callback for both settings segments. On success it decodes the segment named by s_index,
        /// marks it valid, flips the cursor between 0 and 1 and queues the next read. After ten or
        /// more failures it clears both settings flags and data_valid.
        /// </summary>
        protected UInt32 ProcessSettings(UInt32 arg)
        {

            if (_RequestList.FailCount() == 0)
            {
                if (s_index == 0)
                {
                    //Get the read values into the local variables
                    s.SamplePeriod = BitConverter.ToUInt32(_SReadData, (int)excelog6_s_index_t.iSamplePeriod);
                    s.NoOfSamples = BitConverter.ToUInt32(_SReadData, (int)excelog6_s_index_t.iNoOfSamples);
                    s.daPrimed = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaPrimed);
                    s.daHours = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaHours);
                    s.daMins = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaMins);
                    s.daSecs = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaSecs);
                    s.daDay = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaDay);
                    s.daMonth = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaMonth);
                    s.daYear = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.idaYear);
                    s.AlarmLog = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iAlarmLog);

                    for (int i = 0; i < 6; i++)
                    {
                        s.DisplayTemp[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iDisplayTemp + (i * 2)));
                        s.DisplayInterval[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iDisplayInterval + (i * 2)));

                        // Only four cold-junction registers exist, 0x18 to 0x1B, before GraphData1
                        // at 0x1C.
                        if (i < 4)
                        {
                            s.ColdJunction[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iColdJunction + (i * 2)));
                        }
                    }

                    s.GraphData1 = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iGraphData1);
                    s.GraphData2 = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iGraphData2);
                    s.GraphInterval = BitConverter.ToUInt32(_SReadData, (int)excelog6_s_index_t.iGraphInterval);

                    s.PowerSavingEnable = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iPowerSavingEnable);
                    s.MaxTimeSinceTouch = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iMaxTimeSinceTouch);

                    s.DegC = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iDegC);
                    s.LanguageSetting = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iLanguageSetting);

                    s.Hours = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iHours);
                    s.Mins = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iMins);
                    s.Secs = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iSecs);
                    s.Day = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iDay);
                    s.Month = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iMonth);
                    s.Year = BitConverter.ToUInt16(_SReadData, (int)excelog6_s_index_t.iYear);

                    s1_valid = true;
                    s_index = 1;
                }
                else if (s_index == 1)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        s.ChannelType[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iChannelType + (i * 2)));
                        s.ChannelMaths[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iChannelMaths + (i * 2)));

                        s.Setpoint1[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iSetpoint1 + (i * 4)));
                        s.Setpoint2[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iSetpoint2 + (i * 4)));

                        s.Hysteresis1[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iHysteresis1 + (i * 4)));
                        s.Hysteresis2[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iHysteresis2 + (i * 4)));

                        s.AlarmStatus1[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iAlarmStatus1 + (i * 2)));
                        s.AlarmStatus2[i] = BitConverter.ToUInt16(_SReadData, (int)(excelog6_s_index_t.iAlarmStatus2 + (i * 2)));

                        s.UserGain[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iUserGain + (i * 4)));
                        s.UserOffset[i] = BitConverter.ToSingle(_SReadData, (int)(excelog6_s_index_t.iUserOffset + (i * 4)));
                    }

                    s2_valid = true;
                    s_index = 0;
                }
                else
                {
                    s_index = 0;
                }

                // Queued after every success, including the reset branch, which then leads to a
                // segment 0 read.
                SetupSRead();
                if (s1_valid && s2_valid)
                {
                    _SettingsPostWritePending = false;
                }

                data_valid = s1_valid && s2_valid && wr1_valid && wr2_valid && wr3_valid && dr_valid;

                // Settings is raised after each successful segment, whether or not data_valid is
                // true.
                OnPropertyChanged("Settings");
            }
            else if (_RequestList.FailCount() >= 10)
            {
                // Nothing is queued again and no event is raised here, and the cached values keep
                // their last decoded contents.
                s1_valid = false;
                s2_valid = false;

                data_valid = false;
            }

            return 0x00;
        }

        /// <summary>
        /// Decodes the six values of each alarm array from the repeating 12-register read and
        /// raises AlarmTriggers on every success. After ten or more failures it clears dr_valid and
        /// data_valid and leaves the last values in place.
        /// </summary>
        private UInt32 ProcessDR(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    dr.Alarm1Triggered[i] = BitConverter.ToUInt16(_DRReadData, (int)(excelog6_dr_index_t.iAlarm1Triggered + (i * 2)));
                    dr.Alarm2Triggered[i] = BitConverter.ToUInt16(_DRReadData, (int)(excelog6_dr_index_t.iAlarm2Triggered + (i * 2)));

                }

                dr_valid = true;

                data_valid = s1_valid && s2_valid && wr1_valid && wr2_valid && wr3_valid && dr_valid;

                OnPropertyChanged("AlarmTriggers");
            }
            else if (_RequestList.FailCount() >= 10)
            {
                dr_valid = false;

                data_valid = false;
            }

            return 0;
        }

        /// <summary>
        /// Decodes the calibration block in one pass: four tt values, the serial number and four
        /// six-entry float arrays. On success it raises Calibration and clears
        /// _CalPostWritePending. After ten or more failures it clears only cal_valid.
        /// </summary>
        private UInt32 ProcessCal(UInt32 arg)
        {
            if (_RequestList.FailCount() == 0)
            {
                cal.ttGainx = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.ittGainx));
                cal.ttOffsetx = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.ittOffsetx));
                cal.ttGainy = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.ittGainy));
                cal.ttOffsety = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.ittOffsety));

                cal.SerialNo = BitConverter.ToUInt32(_CalReadData, (int)(excelog6_cal_index_t.iSerialNo));

                for (int i = 0; i < 6; i++)
                {
                    cal.Gain[i] = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.iGain + (i * 4)));
                    cal.Offset[i] = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.iOffset + (i * 4)));
                    cal.Gain32[i] = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.iGain32 + (i * 4)));
                    cal.Offset32[i] = BitConverter.ToSingle(_CalReadData, (int)(excelog6_cal_index_t.iOffset32 + (i * 4)));
                }


                cal_valid = true;

                // cal_valid is not part of this expression, so calibration reads have no effect on
                // data_valid.
                data_valid = s1_valid && s2_valid && wr1_valid && wr2_valid && wr3_valid && dr_valid;

                if (_CalPostWritePending == true)
                    _CalPostWritePending = false;

                OnPropertyChanged("Calibration");
            }
            else if (_RequestList.FailCount() >= 10)
            {
                cal_valid = false;
            }

            return 0;
        }

        /// <summary>
        /// Completion callback for the one-off mode write. It does not look at the outcome and
        /// always returns 0.
        /// </summary>
        private UInt32 ProcessUnlock(UInt32 arg)
        {
            return 0;
        }
    }
}
