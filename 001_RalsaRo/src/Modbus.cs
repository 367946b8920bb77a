using System;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;


#region Notes
/*
 *The X75G device is capable of Modbus RTU communication, which uses a slightly modified
version of the RS-232 standard for its data transmission.
Within the RS-232 standard, the Modbus uses a master/slave technique in which only one device
(master) can initiate transactions (called queries). The other device (s) (slaves) respond by
supplying the requested data to the master . The X75G device unit acts as a slave device.

RS-232, Asynchronous, Full and Half Duplex - Binary Protocol
Connectors - RS-232 / Std DB-9
Baud Rates - 1200 - 57600 / Software Selectable
Parity - None, Odd, Even/ Software Selectable
Data Limit - 8 Bits Fixed
Stop Bits - 1 Fixed


Mode
Remote Terminal Unit (RTU), Slave

Baud Rate
110, 300, 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600

Data Bits
7, 8

Parity
Even, Odd, None

Stop Bits
1, 2

Error Checking Cyclical Redundancy Check (CRC)

Multidrop
RS-485, up to 64 devices on a bus

N.B. Modbus address 0 is not valid and should not be used !!
*/
#endregion

/// <summary>
/// slave timeout actions:
///
/// after TX, need to wait at least 3.5 chars or 20 msec delay
/// read until data read or 1.5 chars elapsed without TO
/// then if TO timed out - i.e. no data rad
/// wait 3.5 chars and then signal TO
/// 
/// </summary>

namespace RalsaRo
{
    public class Modbus : PelbemexInterface
    {
        #region Private fields

        private byte[] _RxBuffer;                   // Modbus receive buffer
        private byte[] _TxBuffer;                   // Modbus transmit buffer
        private byte[] _ReturnBuffer;               // argument pointer for returned data
        private ushort _ReturnIndex;                // argument index for returned data

        private float _T1_5;                        // Interchar timeout
        private float _T3_5;                        // Interframe timeout
        private float _RxDelay;                     // Additional delay for Rx end
        private int _RxCount;                       // Interchar receive count down counter
        private int _ExpectedRxCount;               // Expected frame length
        private int _TxCount;                       // Length of executed command
        private bool _Echo;                         // Echo enable flags
        private int _EchoCount;                     // Echo character counter
        private bool _PreAmble;                     // Flags whether a preamble is used
        private PrinorixTimers.Timeout _ModbusTimer;    // Modbus timer object
        private InterfaceRequest _request;       // Reference to last request object

        private CRC _CRC;                          // CRC Module
        private Serial _serial;                    // Serial port
        #endregion

        public Modbus(string comport){       // Constructor
            _serial = new Serial(comport);
            _ModbusTimer = new PrinorixTimers.Timeout();    // Create timer object
            // Defaults: 9600 baud, 8 data bits, no parity, one stop bit, no preamble.
            SetSerial(9600, Parity.None, StopBits.One, 8, false); // Default serial port
            SetDelay(0.02f);                 // 20 ms as default
            _RxCount = 0;                    // Init counters
            _ExpectedRxCount = 0;
            _RxBuffer = new byte[256];       // Allocate buffer memory
            _TxBuffer = new byte[256];
            _CRC = new CRC();
            // All receive handling runs through _RxInterrupt from here on.
            _serial.attach(_RxInterrupt);
            _Echo = false;                   // No echo by default
            _EchoCount = 0;
        }
            // Aditional constructor for other device
        #region Constructor


        public Modbus(string comport, int BaudRate, Parity parity, StopBits stopbits, int Bits, bool PreAmble, bool Echo = false)
        {       // Constructor
            _serial = new Serial(comport); 
            _ModbusTimer = new PrinorixTimers.Timeout();    // Create timer object
            SetSerial(BaudRate, parity, stopbits, Bits, PreAmble);
            SetDelay(0.02f);                 // 20 ms as default
            _RxCount = 0;                    // Init counters
            _RxBuffer = new byte[256];       // Allocate buffer memory
            _TxBuffer = new byte[256];
            _CRC = new CRC();
            _serial.attach(_RxInterrupt);
            _Echo = Echo;                    // Optional echo
            _EchoCount = 0;
        }
        #endregion

        #region Private methods
        protected void ClosePort()
        {
            if ((_serial != null) && (_serial.IsOpen()))
            {
                _serial.Close();
            }
        }

        // Spin off all available characters already received from the Serial Buffer - they're not required
        protected void PurgeRX()
        {
            while (_serial.readable())
            {
                _serial.getc();
            }
        }
        #endregion

        #region Public methods
        public void SetSerial(int BaudRate, Parity parity, StopBits stopbits, int Bits, bool PreAmble)
        {
            // Set buadrate
            _serial.baud(BaudRate);

            // Set Parity, Stopbits, Bits, FlowControl
            _serial.format(Bits, stopbits, parity);

            // Set Modbus timout parameters
            _T1_5 = System.Math.Max(16.5f / BaudRate, 750e-6f);
            // Both timings are recomputed whenever the baud rate changes, because they scale with
            // character time.
            _T3_5 = System.Math.Max(38.5f / BaudRate, 1750e-6f);
            _PreAmble = PreAmble;
        }

        // Set delay on receive 
        public void SetDelay(float RxDelay)
        {
            _RxDelay = RxDelay;
        }

        // Place frame into the *SEND* buffer, init the return mode before a call
        protected void _SendFrame(int FrameLength)
        {
            {
                int i;       // Execute command

                status.mode = Interface_Modes.M_MB_TX; // New mode 

                // Bytes left from an earlier exchange would otherwise be counted as part of this
                // reply.
                PurgeRX();          // No stale data

                for (i = 0; i < FrameLength; i++)
                {
                    _serial.putc(_TxBuffer[i]);  // Send data
                }

                // Remove for self test only as a preamble ID cancels crc error
                if (_PreAmble == true)
                {     // Made from value 0xFF which has no effect
                    // After the frame has gone out, the 0xFF preamble is shifted off _TxBuffer so
                    // that index 0 holds the slave address and index 1 the function code, which is
                    // what ProcessRxData compares the reply against.
                    for (i = 0; i < (FrameLength - 1); i++)
                    {
                        _TxBuffer[i] = _TxBuffer[i + 1];
                    }
                }

			    // The receive handler stores bytes only in WAIT or RX, so this mode is set only
			    // after every byte has been queued.
			    status.mode = Interface_Modes.M_MB_WAIT;              // Interrupt routines will wait for commmands
			    // Reply window: _T1_5 / 1.5 is one character time, allowed 7.5 times per expected
			    // byte, plus _RxDelay. At 9600 baud reading 2 words (9 bytes): 1.146 ms x 2.5 x 9
			    // x 3 = 77.3 ms, plus 20 ms gives about 97 ms.
			    float timeout = (_T1_5 / 1.5f) *  2.5f  * _ExpectedRxCount * 3f + _RxDelay;
                _ModbusTimer.attach(_TimeOut, timeout);    // Update the system tick
                _TxCount = FrameLength;                         // Record TX count for comparitor

                if (_Echo)                                      // Add to the TX count on echo
                {
                    // The echo count covers the whole frame as sent, including any preamble byte.
                    _EchoCount = FrameLength;
                }
            }
        }

        // RX Serial Interrupt, through the Serial object
        // The serial event thread and the timer thread both come here; one at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void _RxInterrupt(object sender, SerialDataReceivedEventArgs e)
        {
            if ((status.mode == Interface_Modes.M_MB_WAIT) || (status.mode == Interface_Modes.M_MB_RX))  // Serial or TO interrupt and wait
            {
                while (_serial.readable())                           // Test for serial chars
                {
                    // On an echoing line, the first FrameLength bytes received are our own
                    // transmission and are dropped before anything is stored.
                    if ((_Echo) && (_EchoCount > 0))                 // Must read echoed character
                    {
                        _serial.getc();                              // Ignore any echo
                        _EchoCount--;
                    }
                    else
                    {
                        // A null from getc is stored as 0, so the byte count stays in step with
                        // the bytes read.
                        byte rxByte = _serial.getc() ?? 0;
                        // Bytes beyond 256 are read and thrown away, so _RxCount never exceeds the
                        // buffer length.
                        if (_RxCount < _RxBuffer.Length)             // Discard anything beyond the buffer size
                        {
                            _RxBuffer[_RxCount] = rxByte;            // Get data into buffer
                            _RxCount++;                              // Increment counter
                        }

                    }
                }

                if (status.mode == Interface_Modes.M_MB_WAIT)        // First character received
                {
                    // After the first bytes arrive, the timer is restarted without _RxDelay, which
                    // only covers the slave's initial response time.
                    float timeout = (_T1_5 / 1.5f) * 2.5f  * _ExpectedRxCount * 3f; // Allow enough time for next Rx Interrupt
                    _ModbusTimer.attach(_TimeOut, timeout);
                    status.mode = Interface_Modes.M_MB_RX;
                }
            }
            else                                                     // Flush input
            {
                // Outside WAIT and RX, every byte is discarded; echo bytes consumed here still
                // count down _EchoCount.
                while (_serial.readable()) 
                {
                    _serial.getc();
                    if (_Echo) 
                    { 
                        _EchoCount--; 
                    }
                }
            }

            // Check for overall complete frame
            // Only process in interrupt due to differing length frames depending on command
            if (_RxCount == _ExpectedRxCount)
            {
                ProcessRxData();
            }
        }


        // Timeout on the Modbus system tick
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void _TimeOut(object sender, ElapsedEventArgs e)
        {
            // check for timeout after INIT - new command, previous command over T3.5, reset system
            if (status.mode == Interface_Modes.M_MB_INIT)
            {
                // IDLE is reached only after T3.5 of silence following a completed or failed
                // exchange.
                status.mode = Interface_Modes.M_MB_IDLE;             // Quietly drop back to IDLE state ready for a retry
                _ModbusTimer.detach();                               // Finished with timer
            }

            // process TO for interchar or receive delay                  
            else if (status.mode == Interface_Modes.M_MB_WAIT)      // TO in wait mode on RX delay
            {
                if (_serial.readable())                             // Data available rather than a pure TO
                {
                    // _RxInterrupt does not use its event args, so passing null is accepted. It
                    // drains the pending bytes and moves the mode to RX.
                    _RxInterrupt(sender, null); // Should clear out character count, then goto mode = _MB_RX
                }
                else                                                // Normal TO as no chars received for T1.5
                {
                    // No byte has arrived within the reply window. The result is R_MB_TO, and
                    // after a further T3.5 the INIT branch drops the state to IDLE.
                    status.mode = Interface_Modes.M_MB_INIT;
                    status.return_code = Interface_Returns.R_MB_TO;
                    _ModbusTimer.attach(_TimeOut, _T3_5);

                }
            }
            // Data may have been received but the receive is not complete based on chars received
            // Calculate CRC & check.  If good, undo any frame mangling and return true
            // RxCount needs to be reset before a new transaction
            else if (status.mode == Interface_Modes.M_MB_RX)
            {
                if (_serial.readable())                             // Data available rather than a pure TO
                {
                    _RxInterrupt(sender, null);
                }
                else                                                // Normal TO as no chars received for T1.5
                {
                    // The line has gone quiet mid-frame, so the bytes received so far are judged
                    // as they stand: CRC, exception, or too short.
                    ProcessRxData();
                }
            }
            else                                                    // Some other problem
            {
                // A timer firing in any other mode (SF, TX, PRO, IDLE) reports R_MB_INIT and
                // starts a new T3.5 quiet period.
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_INIT;
                _ModbusTimer.attach(_TimeOut, _T3_5);

            }
        }
        #endregion



        #region Public Commands

        // Uses the interface request queue and converts to calls to the Modbus functions

        public override void SendRequest(InterfaceRequest request)
        {
            if (request == null)
            {
                // No request information just return
                return;
            }

            // The request is kept so ProcessRxData copies data only when a request has been made.
            // A null request leaves the previous one in place.
            _request = request;

            if (request.command == (byte)Interface_Commands.MB_RD)
            {
                // The cast keeps only the low 8 bits of quantity1; MB_Read checks the range on the
                // cast value.
                MB_Read(request.slave, request.address1, (byte)request.quantity1, request.data1, request.index1);
            }
            else if (request.command == (byte)Interface_Commands.MB_RC)
            {
                MB_ReadCoils(request.slave, request.address1, request.quantity1, request.data1, request.index1);
            }
            else if (request.command == (byte)Interface_Commands.MB_RW)
            {
                MB_ReadWrite(request.slave, request.address1, (byte)request.quantity1, request.data1, request.index1, request.address2, (byte)request.quantity2, request.data2, request.index2);
            }
            else if (request.command == (byte)Interface_Commands.MB_WR)
            {
                MB_Write(request.slave, request.address2, request.data2, request.index2);
            }
            else if (request.command == (byte)Interface_Commands.MB_MW)
            {
                MB_MultipleWrite(request.slave, request.address2, (byte)request.quantity2, request.data2, request.index2);
            }
            else if (request.command == (byte)Interface_Commands.MB_WC)
            {
                MB_WriteCoils(request.slave, request.address2, request.quantity2, request.data2, request.index2);
            }
            else if (request.command == (byte)Interface_Commands.MB_UC)
            {
                MB_Unlock(request.slave);
            }
            else
            {
                // Unsupported command - ignore
            }
        }


           // Read Holding Registers 03 (0x03)
        protected void MB_Read(byte Slave, ushort Address, byte NoOfWords, byte[] DataStorage, ushort DataIndex)
        {
            // Out-of-range counts return without touching status or sending anything.
            if ((NoOfWords < 1) || (NoOfWords > 125))
            {
                return;                                   // 1.. 125 values
            }
            else
            {
                status.mode = Interface_Modes.M_MB_SF;                // First action, set mode
                status.command = Interface_Commands.MB_RD;            // Record command for protocol verification
                status.return_code = Interface_Returns.R_MB_INIT;     // Set intial verification status - overwritten
                 
                // The buffer is written later from the receive or timeout handler, not during this
                // call, so it must stay valid until the exchange ends.
                _ReturnBuffer = DataStorage;

                _ReturnIndex = DataIndex;

                PurgeRX();

                _RxCount = 0;                               // Reset receive count
                // Reply length: slave, function, byte count, 2 bytes per word, then 2 CRC bytes.
                // For 2 words: 5 + 4 = 9. The 125 limit gives 255 bytes, within the 256-byte
                // receive buffer.
                _ExpectedRxCount = 5 + (NoOfWords * 2);     // 2 x 2Byte words, plus header, plus CRC

                int i = 0;                  // Index for serial transmission frame

                if (_PreAmble)              // Preamble based on value FF which doesn't commplicate the CRC test
                {
                    _TxBuffer[i++] = 0xFF;  // So spare pre-amble char otherwise CRC failure
                }

                _TxBuffer[i++] = Slave;                             // Start building message
                _TxBuffer[i++] = (byte)Interface_Commands.MB_RD;    // Function code = Read holding register
                _TxBuffer[i++] = (byte)((Address & 0xFF00) >> 8);   // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(Address & 0x00FF);          // LSB
                // The quantity is at most 125, so its high byte is 0.
                _TxBuffer[i++] = 0x00;                              // Nprt - Always 0
                _TxBuffer[i++] = NoOfWords;                         // Nwords

                _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                      // Close message with CRC

                _SendFrame(i);                                      // Common tidy up
            }
        }

        // Read Coils (0x01) 
        protected void MB_ReadCoils(byte Slave, ushort Address, ushort NoOfCoils, byte[] DataStorage, ushort DataIndex)
        {
            if ((NoOfCoils < 1) || (NoOfCoils > 2000))
            {
                return;                                   // 1.. 2000 coils
            }
            else
            {
                status.mode = Interface_Modes.M_MB_SF;                // First action, set mode
                status.command = Interface_Commands.MB_RC;            // Record command for protocol verification
                status.return_code = Interface_Returns.R_MB_INIT;     // Set intial verification status - overwritten

                _ReturnBuffer = DataStorage;
                _ReturnIndex = DataIndex;

                PurgeRX();

                _RxCount = 0;                               // Reset receive count
                // Reply length: slave, function, byte count, one bit per coil packed into bytes,
                // then 2 CRC bytes. 2000 coils give 250 data bytes, 255 in all.
                _ExpectedRxCount = 5 + ((NoOfCoils + 7) / 8);

                int i = 0;                  // Index for serial transmission frame

                if (_PreAmble)              // Preamble based on value FF which doesn't commplicate the CRC test
                {
                    _TxBuffer[i++] = 0xFF;  // So spare pre-amble char otherwise CRC failure
                }

                _TxBuffer[i++] = Slave;                             // Start building message
                _TxBuffer[i++] = (byte)Interface_Commands.MB_RC;    // Function code = Read coils
                _TxBuffer[i++] = (byte)((Address & 0xFF00) >> 8);   // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(Address & 0x00FF);          // LSB
                _TxBuffer[i++] = (byte)((NoOfCoils & 0xFF00) >> 8); // Ncoils - MSB
                _TxBuffer[i++] = (byte)(NoOfCoils & 0x00FF);        // LSB

                _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                      // Close message with CRC

                _SendFrame(i);                                      // Common tidy up
            }
        }

        // WRite Holding Register 06 (0x06)
        protected void MB_Write(byte Slave, ushort Address, byte[] WriteData, ushort WriteIndex)
        {
            status.mode = Interface_Modes.M_MB_SF;                     // First action, set mode
            status.command = Interface_Commands.MB_WR;                 // Record command for protocol verification
            status.return_code = Interface_Returns.R_MB_INIT;          // Set intial verification status - overwritten

            PurgeRX();

            _RxCount = 0;
            // A single-register write reply repeats the request: slave, function, 2-byte address,
            // 2-byte value and 2-byte CRC.
            _ExpectedRxCount = 8;                       // Full packet always returned

            int i = 0;                            // Index for serial transmission frame

            if (_PreAmble)                        // Preamble based on value FF which doesn't commplicate the CRC test
            {
                _TxBuffer[i++] = 0xFF;            // So spare pre-amble char otherwise CRC failure
            }

            _TxBuffer[i++] = Slave;                             // Start building message
            _TxBuffer[i++] = (byte)Interface_Commands.MB_WR;    // Function code = Write holding register
            _TxBuffer[i++] = (byte)((Address & 0xFF00) >> 8);   // 16 bit address - MSB
            _TxBuffer[i++] = (byte)(Address & 0x00FF);          // LSB
            // The caller's buffer holds each 16-bit value low byte first, while Modbus sends the
            // high byte first. WriteData must have at least WriteIndex + 2 bytes.
            _TxBuffer[i++] = WriteData[WriteIndex + 1];             // MSB - note reversed word order in 16bit value
            _TxBuffer[i++] = WriteData[WriteIndex + 0];             // LSB 

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);           // Close message with CRC
            _SendFrame(i);                              // Common tidy up
        }

        // WRite Multiple Holding Registers 16 (0x10)
        protected void MB_MultipleWrite(byte Slave, ushort Address, byte NoOfWords, byte[] WriteData, ushort WriteIndex)
        {
            if ((NoOfWords < 1) || (NoOfWords > 123))
            {
                return;                                    // Max of 123 16 bit values: with the preamble, 256 bytes fill _TxBuffer
            }
            else
            {
                status.mode = Interface_Modes.M_MB_SF;                   // First action, set mode
                status.command = Interface_Commands.MB_MW;               // Record command for protocol verification
                status.return_code = Interface_Returns.R_MB_INIT;        // Set intial verification status - overwritten

                PurgeRX();

                _RxCount = 0;
                // A multiple-write reply is also 8 bytes: slave, function, address, quantity and
                // CRC, without the data.
                _ExpectedRxCount = 8;                      // Full packet always returned

                int i = 0;                           // Index for serial transmission frame

                if (_PreAmble)                       // Preamble based on value FF which doesn't commplicate the CRC test
                {
                    _TxBuffer[i++] = 0xFF;           // So spare pre-amble char otherwise CRC failure
                }

                _TxBuffer[i++] = Slave;                             // Start building message
                _TxBuffer[i++] = (byte)Interface_Commands.MB_MW;    // Function code = write multiple registers
                _TxBuffer[i++] = (byte)((Address & 0xFF00) >> 8);   // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(Address & 0x00FF);          // LSB
                _TxBuffer[i++] = 0x00;                              // Nwords - MSB always zero
                _TxBuffer[i++] = NoOfWords;                         // Nwords - LSB
                // The byte count is at most 250 and so fits in one byte.
                _TxBuffer[i++] = (byte)(NoOfWords * 2);             // Bytes to follow - same as Nw * 2 for 16 bit values
                for (int j = 0; j < NoOfWords; j++)                 // Data packet of U16 words
                {
                    // The same swap applies for each word: word j takes bytes WriteIndex + 2j and
                    // + 1, so WriteData needs WriteIndex + 2 * NoOfWords bytes.
                    _TxBuffer[i++] = WriteData[WriteIndex + 2 * j + 1];   // MSB - note reversed word order
                    _TxBuffer[i++] = WriteData[WriteIndex + 2 * j + 0];   // LSB 
                }

                _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);           // Close message with CRC

                _SendFrame(i);                              // Common tidy up

            }
        }

        // Write Coils 15 (0x0F)
        protected void MB_WriteCoils(byte Slave, ushort Address, ushort NoOfCoils, byte[] WriteData, ushort WriteIndex)
        {
            if ((NoOfCoils < 1) || (NoOfCoils > 1968))
            {
                return;                                    // Max of 1968 coils
            }
            else
            {
                status.mode = Interface_Modes.M_MB_SF;                   // First action, set mode
                status.command = Interface_Commands.MB_MC;               // Record command for protocol verification
                status.return_code = Interface_Returns.R_MB_INIT;        // Set intial verification status - overwritten

                PurgeRX();

                _RxCount = 0;
                // The reply is slave, function, address, quantity and CRC: 8 bytes.
                _ExpectedRxCount = 8;                      // Full packet always returned

                int i = 0;                           // Index for serial transmission frame

                if (_PreAmble)                       // Preamble based on value FF which doesn't commplicate the CRC test
                {
                    _TxBuffer[i++] = 0xFF;           // So spare pre-amble char otherwise CRC failure
                }

                int NoOfBytes = (NoOfCoils + 7) / 8;                // One bit per coil, packed as they are read

                _TxBuffer[i++] = Slave;                             // Start building message
                _TxBuffer[i++] = (byte)Interface_Commands.MB_MC;    // Function code = write multiple coils
                _TxBuffer[i++] = (byte)((Address & 0xFF00) >> 8);   // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(Address & 0x00FF);          // LSB
                _TxBuffer[i++] = (byte)((NoOfCoils & 0xFF00) >> 8); // Ncoils - MSB
                _TxBuffer[i++] = (byte)(NoOfCoils & 0x00FF);        // LSB
                _TxBuffer[i++] = (byte)NoOfBytes;                   // Bytes to follow
                for (int j = 0; j < NoOfBytes; j++)                 // Bit packed bytes sent as held
                {
                    _TxBuffer[i++] = WriteData[WriteIndex + j];
                }

                _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);           // Close message with CRC

                _SendFrame(i);                              // Common tidy up
            }
        }

        // Command: Read/write Multiple registers (0x17)
        protected void MB_ReadWrite(byte Slave, ushort ReadAddress, byte NoOfReadWords, byte[] DataStorage, ushort DataIndex, ushort WriteAddress, byte NoOfWriteWords, byte[] WriteData, ushort WriteIndex)
        { 
            if ((NoOfReadWords < 1) || (NoOfReadWords > 125))
            {
                return;                                   // R: 1.. 125 values
            }
            // The read/write request carries at most 121 write words alongside the 125-word read
            // limit.
            if ((NoOfWriteWords < 1) || (NoOfWriteWords > 121))
            {
                return;                                   // W: 1.. 121 values
            }
            else
            {
                _ReturnBuffer = DataStorage;
                _ReturnIndex = DataIndex;
                status.mode = Interface_Modes.M_MB_SF;                        // First action, set mode
                status.command = Interface_Commands.MB_RW;                    // Record command for protocol verification
                status.return_code = Interface_Returns.R_MB_INIT;             // Set intial verification status - overwritten

                PurgeRX();

                _RxCount = 0;                               // Reset receive count
                // Only the read part comes back, so the reply length follows the read word count
                // alone.
                _ExpectedRxCount = 5 + (NoOfReadWords * 2); // 2 x 2Byte words, plus header, plus CRC
                int i = 0;                                  // Index for serial transmission frame

                if (_PreAmble)                              // Preamble based on value FF which doesn't commplicate the CRC test
                {
                    _TxBuffer[i++] = 0xFF;                  // So spare pre-amble char otherwise CRC failure
                }

                _TxBuffer[i++] = Slave;                                           // Start building message
                _TxBuffer[i++] = (byte)Interface_Commands.MB_RW;                  // Function code = Read/write multiple registers
                _TxBuffer[i++] = (byte)((ReadAddress & 0xFF00) >> 8);               // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(ReadAddress & 0x00FF);                      // LSB
                _TxBuffer[i++] = 0x00;                                            // Read Nwords - Always 0
                _TxBuffer[i++] = NoOfReadWords;                                      // Nwords
                _TxBuffer[i++] = (byte)((WriteAddress & 0xFF00) >> 8);              // 16 bit address - MSB
                _TxBuffer[i++] = (byte)(WriteAddress & 0x00FF);                     // LSB
                _TxBuffer[i++] = 0x00;                                            // Write Nwords - Always 0
                _TxBuffer[i++] = NoOfWriteWords;                                     // Nwords
                _TxBuffer[i++] = (byte)(NoOfWriteWords * 2);                         // Bytes to follow - same as Nw * 2 for 16 bit values
                for (int j = 0; j < NoOfWriteWords; j++)                              // Write Data packet of U16 words
                {
                    _TxBuffer[i++] = WriteData[WriteIndex + 2 * j + 1];   // MSB - note reversed word order
                    _TxBuffer[i++] = WriteData[WriteIndex + 2 * j + 0];   // LSB 
                }
                _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                     // Close message with CRC

                _SendFrame(i);                              // Common tidy up
            }

        }

        // Unlock Command for the Locked Modbus Registers
        protected void MB_Unlock(byte Slave)
        {
            status.mode = Interface_Modes.M_MB_SF;          // First action, set mode
            status.command = Interface_Commands.MB_UC;      // Record command for protocol verification
            status.return_code = Interface_Returns.R_MB_INIT; // Set intial verification status - overwritten

            PurgeRX();

            _RxCount = 0;
            // Five bytes including the 2-byte CRC.
            _ExpectedRxCount = 5;                            // Special case!  No data byte so shorter than a normal read        

            int i = 0;                                       // Index for serial transmission frame

            if (_PreAmble)                                   // Preamble based on value FF which doesn't commplicate the CRC test
            {
                _TxBuffer[i++] = 0xFF;                       // So spare pre-amble char otherwise CRC failure
            }

            _TxBuffer[i++] = Slave;                          // Start building message
            _TxBuffer[i++] = (byte)Interface_Commands.MB_UC; // Function code = Unlock registers
            _TxBuffer[i++] = (byte)Interface_Commands.MB_UK; // Fixed value

            _CRC.Append_CRC(_TxBuffer, ref i, _PreAmble);                       // Close message with CRC

            _SendFrame(i);                                   // Common tidy up
        }

        #endregion

        #region Return messages

        // Final section of interrupt or timout routines - common processing once message received / error
        protected void ProcessRxData()
        {
            // Calculate CRC and respond accordingly
            status.mode = Interface_Modes.M_MB_PRO;

            status.exception_code = Interface_Exception_Codes.NoException; // Assume no fault

            // Zero bytes means the slave never answered, which is reported as a timeout rather
            // than a CRC failure.
            if (_RxCount == 0)
            {
                // No data in buffer, probably from TO - OK if no sensor attached
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_TO;
                _ModbusTimer.attach(_TimeOut, _T3_5);
            }
            else if (_CRC.Check_CRC(_RxBuffer, _RxCount) == false)  // CRC fail
            {
                status.return_code = Interface_Returns.R_MB_CRC;
            }
            else if ((_RxBuffer[1] & 0x80) != 0) // Fault code return
            {
                status.return_code = Interface_Returns.R_MB_EX;
                status.exception_code = (Interface_Exception_Codes)_RxBuffer[2];
            }
            else if (_RxCount < _ExpectedRxCount)  // Data rx is shorter than frame length
            {
                // Reset time out timer for next frame
                status.mode = Interface_Modes.M_MB_INIT;
                status.return_code = Interface_Returns.R_MB_TO;
                _ModbusTimer.attach(_TimeOut, _T3_5);
            }
            else if ((_RxBuffer[0] != _TxBuffer[0]) || (_RxBuffer[1] != _TxBuffer[1])) // Slave or function codes differ
            {
                status.return_code = Interface_Returns.R_MB_MM;
            }
            else if ((_RxCount == _TxCount - (_PreAmble ? 1 : 0)) && _RxBuffer.Take(_RxCount).SequenceEqual(_TxBuffer.Take(_RxCount)) && (status.command != Interface_Commands.MB_MK) && (status.command != Interface_Commands.MB_WC) &&
                (status.command != Interface_Commands.MB_WR) && (status.command != Interface_Commands.MB_UC))
            {
                status.return_code = Interface_Returns.R_MB_MM;
            }
            else  // Correct data received
            {
                status.return_code = Interface_Returns.R_MB_OK;

                // Read - allows breaks from routine so loop removes mangled bytes in return
                if ((status.command == Interface_Commands.MB_RD) || (status.command == Interface_Commands.MB_RR) || (status.command == Interface_Commands.MB_RW))
                {
                    if (_request != null)
                    {
                        // The first data byte is at index 3, after slave, function and byte count.
                        // Each register arrives MSB first and is stored LSB first, so reply bytes
                        // 0x12, 0x34 become return[idx] = 0x34, return[idx + 1] = 0x12.
                        for (int i = 0; i < (_RxCount - 5); i += 2)  // MSByte first in returned return_data
                        {
                            // Copying stops once the pair would pass the byte count the slave sent
                            // in _RxBuffer[2].
                            if ((i + 1) >= _RxBuffer[2])             // Ignore overhang added to 16 bit buffer
                            {
                                break;
                            }

                            // Copying also stops before any pair that would run past the caller's
                            // buffer, so a short buffer gets only the leading registers.
                            if ((_ReturnIndex + i + 1) >= _ReturnBuffer.Length)  // Stop at the end of the caller's buffer
                            {
                                break;
                            }

                            _ReturnBuffer[_ReturnIndex + i] = _RxBuffer[i + 4];
                            _ReturnBuffer[_ReturnIndex + i + 1] = _RxBuffer[i + 3];

                        }
                    }
                }
                else if ((status.command == Interface_Commands.MB_RC) || (status.command == Interface_Commands.MB_RI))
                {
                    if (_request != null)
                    {
                        for (int j = 0; j < _RxBuffer[2]; j++)       // Bit packed bytes copied as received
                        {
                            // Coil bytes are copied only up to the CRC (the last 2 bytes) and the
                            // end of the caller's buffer.
                            if (((j + 3) >= (_RxCount - 2)) || ((_ReturnIndex + j) >= _ReturnBuffer.Length))
                            {
                                break;
                            }
                            _ReturnBuffer[_ReturnIndex + j] = _RxBuffer[j + 3];
                        }
                    }
                }

            }

            // Every outcome ends in INIT with a T3.5 timer, whose expiry returns the state to
            // IDLE.
            status.mode = Interface_Modes.M_MB_INIT;

            _ModbusTimer.attach(_TimeOut, _T3_5);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!disposedValue)
            {
                if (_serial != null)
                {
                    ClosePort();
                    _serial.Dispose();
                    _serial = null;
                }


                if(_ModbusTimer != null)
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

        ~Modbus()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public override void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Cleanup has already run, so the finaliser is not needed.
            GC.SuppressFinalize(this);
        }
        #endregion


    }
}
