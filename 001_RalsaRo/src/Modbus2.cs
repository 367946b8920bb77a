using System;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Math;
using System.Timers;
using PrinorixTimers;

namespace RalsaRo
{
    /// <summary>
    /// Modbus RTU master on a SerialPort with one request outstanding at a time. Buffers and
    /// counters are shared by the frame builders, the DataReceived handler and the timer.
    /// status.mode moves SF, TX, WAIT, RX, PRO, INIT, IDLE.
    /// </summary>
    public class Modbus2 : PelbemexInterface
    {
        byte[] _RxBuffer;
        byte[] _TxBuffer;
        byte[] _ReturnBuffer;
        /// <summary>
        /// Offset in _ReturnBuffer where returned data is written.
        /// </summary>
        UInt16 _ReturnIndex;

        float _T1_5;
        float _T3_5;
        float _RxDelay;
        
        int _RxCount;
        int _ExpectedRxCount;
        int _TxCount;
        bool _Echo;
        int _EchoCount;

        bool _PreAmble;
        
        Timeout _ModbusTimer;
        InterfaceRequest _request;

        CRC _CRC;

        SerialPort _serial;

        public Modbus2(String comport)
        {
            _serial = new SerialPort(comport);
            _serial.Open();
            _ModbusTimer = new Timeout();
            SetSerial(9600, Parity.None, StopBits.One, 8, false);
            SetDelay(0.02f);                                                // Used simple results for now - Ive had issues with timeout being below 10mS

            _RxCount = 0;
            _ExpectedRxCount = 0;
            _RxBuffer = new byte[256];
            _TxBuffer = new byte[256];

            _CRC = new CRC();

            _serial.DataReceived += this._RxInterrupt;

            _Echo = false;
            _EchoCount = 0;
        }

        public Modbus2(String comport,
               		    int BaudRate, Parity parity, StopBits stopbits, int Bits, bool PreAmble, bool Echo = false)
        {
            _serial = new SerialPort(comport);
            _serial.Open();
            _ModbusTimer = new Timeout();
            SetSerial(BaudRate, parity, stopbits, Bits, PreAmble);
            SetDelay(0.02f);                                                // Used simple results for now - Ive had issues with timeout being below 10mS

            _RxCount = 0;

            _RxBuffer = new byte[256];                                      // Allows room for 2 frames, incase the echo pulse is slow...
            _TxBuffer = new byte[256];

            _CRC = new CRC();

            _serial.DataReceived += this._RxInterrupt;

            _Echo = Echo;
            _EchoCount = 0;
        }

        protected void ClosePort()
        {
            if (_serial != null)
            {
                if (_serial.IsOpen)
                {
                    _serial.Close();
                }
            }
        }

        protected void PurgeRX()
        {
            // Discards both unread input and unsent output.
            _serial.DiscardInBuffer();
            _serial.DiscardOutBuffer();
        }

        public void SetSerial(int BaudRate,
                               Parity parity, StopBits stopbits, int Bits, bool PreAmble)            // Create the serial link
        {
            _serial.BaudRate = BaudRate;
            _serial.DataBits = Bits;
            _serial.Parity = parity;
            _serial.StopBits = stopbits;
            _PreAmble = PreAmble;

            // Both values are in seconds: 1.5 and 3.5 character times of 11 bits (16.5 = 1.5 × 11,
            // 38.5 = 3.5 × 11). The fixed floors of 0.75 ms and 1.75 ms take over above 22000
            // baud. At 9600 baud they are 0.00172 s and 0.00401 s.
            _T1_5 = Max(16.5f / BaudRate, 0.75f / 1000.0f);
            _T3_5 = Max(38.5f / BaudRate, 1.75f / 1000.0f);
        }

        public void SetDelay(float RxDelay)
        {
            _RxDelay = RxDelay;
        }

        protected void _SendFrame(int FrameLength)             // Send the frame - RX is triggered by data interrupt
        {
            status.mode = Interface_Modes.M_MB_TX;

            PurgeRX();

            _TxCount = FrameLength;

            if (_Echo == true)
            {
                // The echo count covers the whole sent frame, including any preamble byte.
                _EchoCount = FrameLength;
            }

            // The timeout computed below allows 7.5 character times per expected reply byte plus
            // _RxDelay, where _T1_5 / 1.5 is one character time. At 9600 baud a 10-word read
            // expects 25 bytes: 0.001146 × 2.5 × 25 × 3 ≈ 0.215 s, plus 0.02 ≈ 0.235 s.
            status.mode = Interface_Modes.M_MB_WAIT;               // We have send out data, wait for reply
             
            // Ridiculous delay which should always allow the 255 char Rx frame to complete...

            float timeout = ((_T1_5 / 1.5f) * 2.5f * _ExpectedRxCount * 3.0f) + _RxDelay;

            // DataReceived fires only once the echoed request and the full expected reply are
            // buffered. A shorter reply, such as a 5-byte exception, never reaches this threshold
            // and is picked up by the timer instead.
            _serial.ReceivedBytesThreshold = _ExpectedRxCount + _EchoCount;

            _serial.Write(_TxBuffer, 0, FrameLength);

            // After the write, the preamble is shifted out of _TxBuffer so that _TxBuffer[0] and
            // [1] hold slave and function when ProcessRxData compares them with the reply.
            if (_PreAmble)
            {
                for (int i = 0; i < FrameLength-1; i++)
                {
                    _TxBuffer[i] = _TxBuffer[i + 1];
                }
            }

            _ModbusTimer.attach(_TimeOut, timeout);                 // Normally, the serial packet will be received before the timer tops out if all is well
        }

        // The serial event thread and the timer thread both come here; one at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void _RxInterrupt(object sender, SerialDataReceivedEventArgs e)
        {
            // e is null when _TimeOut calls this handler directly.
            if (e != null)
            {
                if (e.EventType == SerialData.Eof)
                {
                    return;
                }
            }

            // Data arriving outside a wait or receive phase is discarded so it cannot be taken as
            // the reply to a later request.
            if (status.mode == Interface_Modes.M_MB_WAIT ||                   // Abort the operation if so required
                 status.mode == Interface_Modes.M_MB_RX)                      
            {
                // All other modes will trash the 3.5 character timer, so restarting is important

                status.mode = Interface_Modes.M_MB_RX;

                // The echoed request is read into the start of _RxBuffer and then overwritten by
                // the reply read below. With no echo this reads zero bytes.
                _serial.Read(_RxBuffer, 0, _EchoCount);                     // Read across the echo count (zero if no echo)

                // Read may return fewer bytes than asked for. A short count still goes to
                // ProcessRxData, which rejects it.
                _RxCount = _serial.Read(_RxBuffer, 0, _ExpectedRxCount);

                if (_RxCount == _ExpectedRxCount)
                {
                    status.mode = Interface_Modes.M_MB_PRO;

                }

                ProcessRxData();
            }
            else
            {
                PurgeRX();
            }
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void _TimeOut(object sender, ElapsedEventArgs e)       // Timeout interrupt - for either the 3.5 frame delay and the response timeout
        {
            // INIT expires after 3.5 character times of silence, which marks the line idle, and
            // the timer stops.
            if (status.mode == Interface_Modes.M_MB_INIT)
            {
                // Timeout should run continuously at 3.5 times the char period, where no activity can be assumed to mean end of frame
                // This bypasses the data processing unti a receive frame is in place

                status.mode = Interface_Modes.M_MB_IDLE;
                _ModbusTimer.detach();
            }
            else if (status.mode == Interface_Modes.M_MB_WAIT)
            {
                // 5 bytes is the size of an exception reply (slave, function with top bit set,
                // code, two CRC bytes), which follows the echo when there is one. It stays below
                // the receive threshold, so the buffer is read here rather than waiting for an
                // event.
                if (_serial.BytesToRead == _EchoCount + _ExpectedRxCount ||        // Sometimes an echoed frame is directly received after a dIfferent length request frame.
                                                                                    // This forces reading of the buffer if necessary.
                    _serial.BytesToRead == _EchoCount + 5)                          // If there is no aswer, there should be 5 bytes anyway, cancel the request,
                {
                    _RxInterrupt(sender, null);
                }
                else
                {
                    // Nothing usable arrived, so this reports a timeout and falls back to the
                    // 3.5-character timer.
                    status.mode = Interface_Modes.M_MB_INIT;
                    status.return_code = Interface_Returns.R_MB_TO;

                    _ModbusTimer.attach(_TimeOut, _T3_5);
                }
            }
            else if (status.mode == Interface_Modes.M_MB_RX)
            {
                // Timeout while RX mode and not all chars have been received indicates that 3.5 char
                // period has elapsed => end of frame, receive phase expires
                // A full buffer indicates that a full quantity of data has to be ready for processing.

                // This situation arises when reading an expectedrxcount of 5, but not all chars are there...

                if (_serial.BytesToRead == _EchoCount + _ExpectedRxCount)
                    _RxInterrupt(sender, null);
                else
                    ProcessRxData();
            }
            else
            {
                // Any other mode restarts the inter-frame timer from INIT.
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_INIT;
                _ModbusTimer.attach(_TimeOut, _T3_5);
            }
        }

        public override void SendRequest(InterfaceRequest request)
        {
            // A null request is ignored and the previous state is kept.
            if (request == null) return;
            _request = request;                                                                               // Store the request for later

            if (request.command == (byte)Interface_Commands.MB_RD)                                                  // Analyse the request and send out a frame to suit
                MB_Read(request.slave, request.address1, (byte)request.quantity1, request.data1, request.index1);
            else if (request.command == (byte)Interface_Commands.MB_RC)
                MB_ReadCoils(request.slave, request.address1, request.quantity1, request.data1, request.index1);
            else if (request.command == (byte)Interface_Commands.MB_RW)
                MB_ReadWrite(request.slave, request.address1, (byte)request.quantity1, request.data1, request.index1, request.address2, (byte)request.quantity2, request.data2, request.index2);
            else if (request.command == (byte)Interface_Commands.MB_WR)
                MB_Write(request.slave, request.address2, request.data2, request.index2);
            else if (request.command == (byte)Interface_Commands.MB_MW)
                MB_MultipleWrite(request.slave, request.address2, (byte)request.quantity2, request.data2, request.index2);
            else if (request.command == (byte)Interface_Commands.MB_WC)
                MB_WriteCoils(request.slave, request.address2, request.quantity2, request.data2, request.index2);
            else if (request.command == (byte)Interface_Commands.MB_UC)
                MB_Unlock(request.slave);
        }

        protected void MB_Unlock(byte Slave)
        {
            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_UC;
            status.return_code = Interface_Returns.R_MB_INIT;

            // Clears leftover bytes so they cannot be counted as part of this reply.
            PurgeRX();

            _RxCount = 0;
            // The expected reply is 5 bytes.
            _ExpectedRxCount = 5;

            int i = 0;

            if (_PreAmble == true)
            {
                // The preamble byte goes before the slave address, and _PreAmble is passed to
                // Append_CRC as well.
                _TxBuffer[i] = 0xFF; i++;                                                   // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_UC; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_UK; i++;

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);

            _SendFrame(i);
        }

        protected void MB_ReadCoils(byte Slave, UInt16 Address, UInt16 NoOfCoils, byte[] DataStorage, UInt16 DataIndex)
        {
            // 2000 coils keeps the reply byte count (250) within one byte.
            if (NoOfCoils < 1 || NoOfCoils > 2000)
                return;

            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_RC;
            status.return_code = Interface_Returns.R_MB_INIT;

            _ReturnBuffer = DataStorage;
            _ReturnIndex = DataIndex;

            PurgeRX();                                                                     // Empty any potential data...

            _RxCount = 0;                                                                  // Setup frame
            // The reply is slave, function, byte count, one bit per coil packed into bytes and 2
            // CRC bytes, so 10 coils give 7 bytes.
            _ExpectedRxCount = (5 + (NoOfCoils + 7) / 8);

            int i = 0;

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                                   // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;                                                     // Build frame
            _TxBuffer[i] = (byte)Interface_Commands.MB_RC; i++;
            _TxBuffer[i] = (byte)((Address & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(Address & 0xFF); i++;
            _TxBuffer[i] = (byte)((NoOfCoils & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(NoOfCoils & 0xFF); i++;

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                                  // Place CRC at the end

            _SendFrame(i);                                                                 // Send the frame
        }

        protected void MB_Read(byte Slave, UInt16 Address, byte NoOfWords, byte[] DataStorage, UInt16 DataIndex)
        {
            // 125 words keeps the reply byte count (250) within one byte.
            if (NoOfWords < 1 || NoOfWords > 125)
                return;

            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_RD;
            status.return_code = Interface_Returns.R_MB_INIT;

            _ReturnBuffer = DataStorage;
            _ReturnIndex = DataIndex;

            PurgeRX();                                                                     // Empty any potential data...

            _RxCount = 0;                                                                  // Setup frame
            // The reply is slave, function, byte count, 2 bytes per word and 2 CRC bytes, so 10
            // words give 25 bytes.
            _ExpectedRxCount = (5 + NoOfWords * 2);

            int i = 0;

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                                   // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;                                                     // Build frame
            _TxBuffer[i] = (byte)Interface_Commands.MB_RD; i++;
            _TxBuffer[i] = (byte)((Address & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(Address & 0xFF); i++;
            _TxBuffer[i] = 0x00; i++;
            _TxBuffer[i] = NoOfWords; i++;
            
            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                                  // Place CRC at the end

            _SendFrame(i);                                                                 // Send the frame
        }


        protected void MB_Write(byte Slave, UInt16 Address, byte[] WriteData, UInt16 WriteIndex)
        {
            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_WR;
            status.return_code = Interface_Returns.R_MB_INIT;

            PurgeRX();

            _RxCount = 0;                                                                  // Setup frame
            // The reply to a single write repeats slave, function, address and value plus CRC: 8
            // bytes.
            _ExpectedRxCount = 8;

            int i = 0;                                                                     // Build frame

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                                  // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_WR; i++;
            _TxBuffer[i] = (byte)((Address & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(Address & 0xFF); i++;
            // WriteData holds each word LSB first at the even index, while the frame sends it MSB
            // first.
            _TxBuffer[i] = WriteData[WriteIndex + 1]; i++;
            _TxBuffer[i] = WriteData[WriteIndex + 0]; i++;

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);

            _SendFrame(i);                                                                 // Send the frame
        }

        protected void MB_MultipleWrite(byte Slave, UInt16 Address, byte NoOfWords, byte[] WriteData, UInt16 WriteIndex)
        {
            // 123 words is the most that fits _TxBuffer: 1 preamble + 7 header bytes + 246 data
            // bytes + 2 CRC = 256.
            if (NoOfWords < 1 || NoOfWords > 123)
                return;

            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_MW;
            status.return_code = Interface_Returns.R_MB_INIT;

            PurgeRX();

            _RxCount = 0;                                                                  // Setup frame
            // The reply repeats slave, function, start address and quantity plus CRC: 8 bytes.
            _ExpectedRxCount = 8;

            int i = 0;                                                                     // Build frame

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                                  // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_MW; i++;
            _TxBuffer[i] = (byte)((Address & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(Address & 0xFF); i++;
            _TxBuffer[i] = 0x00; i++;
            _TxBuffer[i] = NoOfWords; i++;
            // Byte count of the data that follows, two per word.
            _TxBuffer[i] = (byte)(NoOfWords * 2); i++;

            for (int count = 0; count < NoOfWords; count++)                                 // Add the associated data
            {
                // Same byte swap per word: MSB from the odd index first, then LSB.
                _TxBuffer[i] = WriteData[WriteIndex + 2 * count + 1]; i++;
                _TxBuffer[i] = WriteData[WriteIndex + 2 * count + 0]; i++;
            }

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);

            _SendFrame(i);                                                                  // Send the frame
        }
    

        protected void MB_WriteCoils(byte Slave, UInt16 Address, UInt16 NoOfCoils, byte[] WriteData, UInt16 WriteIndex)
        {
            if (NoOfCoils < 1 || NoOfCoils > 1968)
                return;

            status.mode = Interface_Modes.M_MB_SF;                                         // Setup frame
            status.command = Interface_Commands.MB_MC;
            status.return_code = Interface_Returns.R_MB_INIT;

            PurgeRX();

            _RxCount = 0;                                                                  // Setup frame
            // The reply repeats slave, function, start address and quantity plus CRC: 8 bytes.
            _ExpectedRxCount = 8;

            int NoOfBytes = (NoOfCoils + 7) / 8;

            int i = 0;                                                                     // Build frame

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                                  // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_MC; i++;
            _TxBuffer[i] = (byte)((Address & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(Address & 0xFF); i++;
            _TxBuffer[i] = (byte)((NoOfCoils & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(NoOfCoils & 0xFF); i++;
            _TxBuffer[i] = (byte)NoOfBytes; i++;

            for (int count = 0; count < NoOfBytes; count++)                                 // Bit packed coils, sent as held
            {
                _TxBuffer[i] = WriteData[WriteIndex + count]; i++;
            }

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);

            _SendFrame(i);                                                                  // Send the frame
        }

        protected void MB_ReadWrite(byte Slave, UInt16 ReadAddress, byte NoOfReadWords, byte[] DataStorage, UInt16 DataIndex, 
                                                UInt16 WriteAddress, byte NoOfWriteWords, byte[] WriteData, UInt16 WriteIndex)
        {
            if (NoOfReadWords < 1 || NoOfReadWords > 125)
                return;

            // 121 write words is the most that fits _TxBuffer: 1 preamble + 11 header bytes + 242
            // data bytes + 2 CRC = 256.
            if (NoOfWriteWords < 1 || NoOfWriteWords > 121)
                return;

            _ReturnBuffer = DataStorage;                                    // Store returndata for later!
            _ReturnIndex = DataIndex;

            status.mode = Interface_Modes.M_MB_SF;                          // Setup frame
            status.command = Interface_Commands.MB_RW;
            status.return_code = Interface_Returns.R_MB_INIT;

            PurgeRX();

            _RxCount = 0;                                                   // Setup frame
            _ExpectedRxCount = 5 + NoOfReadWords * 2;

            int i = 0;                                                      // Build frame

            if (_PreAmble == true)
            {
                _TxBuffer[i] = 0xFF; i++;                                   // Add the preamble if we are TRANSMITTING TO A SERIAL DEVCE!!!!!!
            }

            _TxBuffer[i] = Slave; i++;
            _TxBuffer[i] = (byte)Interface_Commands.MB_RW; i++;
            _TxBuffer[i] = (byte)((ReadAddress & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(ReadAddress & 0xFF); i++;
            _TxBuffer[i] = 0x00; i++;
            _TxBuffer[i] = NoOfReadWords; i++;
            _TxBuffer[i] = (byte)((WriteAddress & 0xFF00) >> 8); i++;
            _TxBuffer[i] = (byte)(WriteAddress & 0xFF); i++;
            _TxBuffer[i] = 0x00; i++;
            _TxBuffer[i] = NoOfWriteWords; i++;
            _TxBuffer[i] = (byte)(NoOfWriteWords * 2); i++;

            for (int count = 0; count < NoOfWriteWords; count++)           // Add the associated data
            {
                _TxBuffer[i] = WriteData[WriteIndex + 2 * count + 1]; i++;
                _TxBuffer[i] = WriteData[WriteIndex + 2 * count + 0]; i++;
            }

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);

            _SendFrame(i);                                                  // Send the frame
        }

        /// <summary>
        /// The checks run in a fixed order. The CRC is checked before any byte is trusted. The
        /// exception bit is checked before length, since a 5-byte exception reply is shorter than
        /// most expected replies. Then length, then slave and function. Every path ends in INIT
        /// with the 3.5-character timer re-armed.
        /// </summary>
        protected void ProcessRxData()
        {
            // Stops the response timer so it cannot fire while this reply is being evaluated.
            _ModbusTimer.detach();
            status.mode = Interface_Modes.M_MB_PRO;
            status.exception_code = Interface_Exception_Codes.NoException;

            if (_RxCount == 0)
            {                                                                   // Timed out - perhaps wrong slave selected
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_TO;
                _ModbusTimer.attach(_TimeOut, _T3_5);
            }
            else if (_CRC.Check_CRC(_RxBuffer, _RxCount) == false)
            {                                                                   // CRC received fails - noise!
                status.return_code = Interface_Returns.R_MB_CRC;
            }
            else if ((_RxBuffer[1] & 0x80) != 0)
            {                                                                   // Exception code returned - incorrect command
                status.return_code = Interface_Returns.R_MB_EX;
                status.exception_code = (Interface_Exception_Codes)_RxBuffer[2];
            }
            else if (_RxCount < _ExpectedRxCount)
            {                                                                   // Data has not been received within time limit...
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_TO;
                _ModbusTimer.attach(_TimeOut, _T3_5);
            }
            else if (_RxBuffer[0] != _TxBuffer[0] || _RxBuffer[1] != _TxBuffer[1])
            {
                // _TxBuffer[0] and [1] hold slave and function here because any preamble was
                // shifted out after sending.
                status.return_code = Interface_Returns.R_MB_MM;                 // Message does not match the command sent...
            }
            else if (_RxCount == _TxCount - (_PreAmble ? 1 : 0) && _RxBuffer.Take(_RxCount).SequenceEqual(_TxBuffer.Take(_RxCount)) && status.command != Interface_Commands.MB_MK && status.command != Interface_Commands.MB_WC &&          // MAKE SURE DATA DOESNT ECHO!!!
                                           status.command != Interface_Commands.MB_WR && status.command != Interface_Commands.MB_UC)        
            {
                // A reply that repeats the sent frame (without its preamble) byte for byte is taken
                // as the request echoed back. The listed commands are exempt because their genuine
                // reply repeats the request.
                status.return_code = Interface_Returns.R_MB_MM;                 // Message does not match the command sent...
            }
            else
            {
                // DATA RECEIVED TO CORRECT REQUEST - STORE IT TO BUFFER

                status.return_code = Interface_Returns.R_MB_OK;                         

                if (status.command == Interface_Commands.MB_RD ||                     // Anay`se the returned command and parse the returned msg
                     status.command == Interface_Commands.MB_RR ||
                     status.command == Interface_Commands.MB_RW)
                {                                                                       // Words are stord MSB first, LSB last...
                    // Data is copied only when a request has been stored by SendRequest.
                    if (_request != null)
                    {
                        // Data starts at index 3, after slave, function and byte count. The last 2
                        // bytes are CRC, hence _RxCount - 5. Each register arrives MSB first and
                        // is stored LSB first. Example with 2 words: _RxCount 9 and byte count 4
                        // store RxBuffer[4],[3],[6],[5] into ReturnBuffer[idx..idx+3].
                        for (int count = 0; count < _RxCount - 5; count += 2)           // Received data
                        {
                            // Stops at the byte count the device reported, even if more bytes
                            // arrived.
                            if (count + 1 >= _RxBuffer[2]) break;
                            // Stops rather than writing past the end of the caller's buffer.
                            if (_ReturnIndex + count + 1 >= _ReturnBuffer.Length) break;
                        
                            _ReturnBuffer[_ReturnIndex + count] = _RxBuffer[count + 4];
                            _ReturnBuffer[_ReturnIndex + count + 1] = _RxBuffer[count + 3];
                        }
                    }
                }
                else if (status.command == Interface_Commands.MB_RC ||                      // Anay`se the returned command and parse the returned msg
                         status.command == Interface_Commands.MB_RI)
                {                                                                     // Received data - one bit per coil, so use byte pairing!
                    if (_request != null)
                    {
                        // Coil and input bits are copied byte for byte, bounded by the reported
                        // byte count, the received length and the return buffer.
                        for (int count = 0; count < _RxBuffer[2] && count < _RxCount - 5; count++)
                        {
                            if (_ReturnIndex + count >= _ReturnBuffer.Length) break;
                            _ReturnBuffer[_ReturnIndex + count] = _RxBuffer[count + 3];
                        }
                    }
                }
            }

            status.mode = Interface_Modes.M_MB_INIT;
            _ModbusTimer.attach(_TimeOut, _T3_5);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The guard makes repeated calls do nothing. The port is closed before it is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (_serial != null )
                {
                    ClosePort();
                    _serial.Dispose();
                    _serial = null;
                }

                if (_ModbusTimer != null)
                {
                    _ModbusTimer.Dispose();
                    _ModbusTimer = null;
                }

                _request = null;
                _RxBuffer = null;
                _TxBuffer = null;
                _ReturnBuffer = null;
                _CRC = null;

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        ~Modbus2()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public override void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
