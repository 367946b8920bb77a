/*
 * Carries out register reads and multi-register writes against an NFC tag through a PC/SC card
 * reader, using the same request and status model as the other Pelbemex interfaces. SendRequest
 * sends each request to ReadParams or WriteParams and doubles the quantity to get a byte count.
 * Both methods reopen the reader connection when it is not open. Reads complete synchronously and
 * leave the status idle. A successful write instead starts a one-second timer whose _TimeOut
 * handler polls page 4 of the tag up to five times before it reports success or timeout. A failed
 * write gets its timeout status from _ErrorTimeOut half a second later.
 */
using PrinorixTimers;
using System;

namespace RalsaRo
{
	public class NFC_Interface : PelbemexInterface
	{
		private Timeout _NFCTimer;
		/// <summary>
		/// Counts the failed polls of page 4 since the last successful write; _TimeOut gives up
		/// when it reaches 5.
		/// </summary>
		protected int TimerCount;
		/// <summary>
		/// True only while both the reader context and the card connection are held; every transfer
		/// and Dispose checks it first.
		/// </summary>
		protected bool opened;
		protected int hContext;
		protected int hCard;
		protected int Protocol;
		protected string _CardReader;
		/// <summary>
		/// Reused for every transfer; ReadParams stores each 16-byte read at the next 16-byte
		/// offset of ReceiveBuffer.
		/// </summary>
		private byte[] SendBuffer;
		private byte[] ReceiveBuffer;
		private bool disposedValue;

		public NFC_Interface(string CardReader)
		{
			_CardReader = CardReader;
			_NFCTimer = new Timeout();
			SendBuffer = new byte[256];
			ReceiveBuffer = new byte[256];
			Connect(_CardReader);
		}

		/// <summary>
		/// If the context cannot be established, all handles are zeroed. If the card connection
		/// fails, the context just obtained is released, so a failed attempt holds no handles.
		/// </summary>
		protected void Connect(string CardReader)
		{
			if (ModWinsCard.SCardEstablishContext(0, 0, 0, ref hContext) != 0)
			{
				opened = false;
				hCard = 0;
				Protocol = 0;
				hContext = 0;
			}
			else
			{
				if (ModWinsCard.SCardConnect(hContext, CardReader, 2, 3, ref hCard, ref Protocol) != 0)
				{
					// The next try establishes a context of its own.
					ModWinsCard.SCardReleaseContext(hContext);
					opened = false;
					hContext = 0;
				}
				else
				{
					opened = true;
				}
			}
		}

		/// <summary>
		/// Commands other than MB_RD and MB_MW are ignored and leave the status unchanged.
		/// </summary>
		public override void SendRequest(InterfaceRequest request)
		{
			if (request.command == (int)Interface_Commands.MB_RD)
			{
				ReadParams(request.address1, 2 * request.quantity1, request.data1, request.index1);
			}
			else if (request.command == (int)Interface_Commands.MB_MW)
			{
				WriteParams(request.address2, 2 * request.quantity2, request.data2, request.index2);
			}
		}

		private void WriteParams(int address, int length, byte[] data, int index)
		{
			status.mode = Interface_Modes.M_MB_SF;
			status.command = Interface_Commands.MB_WR;
			status.return_code = Interface_Returns.R_MB_INIT;

			if (!opened)
			{
				Connect(_CardReader);
			}

			if (!opened)
			{
				status.return_code = Interface_Returns.R_MB_TO;
				status.mode = Interface_Modes.M_MB_IDLE;
				return;
			}
			ModWinsCard.SCARD_IO_REQUEST pioSendRequest;
			pioSendRequest.cbPciLength = 8;	// correct value from SCARD_PCI defines
			pioSendRequest.dwProtocol = Protocol;

			// Pages hold 4 bytes, so n is the byte count rounded up to whole pages: 8 bytes gives
			// n = 2, and 10 bytes gives n = 3.
			int n = length / 4;
			if (length % 4 != 0) n++;

			bool success = true;
			// Pages are written from the last to the first; with n = 2 the loop writes page
			// address+1 before page address. A transfer error or any status word other than 90 00
			// stops the loop.
			for (int i = n - 1; i >= 0; i--)
			{
				int sendLength;
				SendBuffer[0] = 0xFF;   // Class
				SendBuffer[1] = 0xD6;   // INS
				SendBuffer[2] = 0x00;   // P1
				SendBuffer[3] = (byte)(address + i);    // P2
				SendBuffer[4] = 4;      // Lc == 4 bytes
				SendBuffer[5] = data[index + i * 4];  // Data[0]
				SendBuffer[6] = data[index + i * 4 + 1];  // Data[1]
				SendBuffer[7] = data[index + i * 4 + 2];  // Data[2]
				SendBuffer[8] = data[index + i * 4 + 3];  // Data[3]
				sendLength = 9;
				int receiveLength = 2;
				if (ModWinsCard.SCardTransmit(hCard, ref pioSendRequest, ref (SendBuffer[0]), sendLength, ref pioSendRequest, ref (ReceiveBuffer[0]), ref receiveLength) != 0)
				{
					success = false;
					break;
				}
				else
				{
					// check for correct response 
					if ((ReceiveBuffer[0] != 0x90) || (ReceiveBuffer[1] != 0x00))
					{
						success = false;
						break;
					}
				}
			}

			// The write only counts as complete once _TimeOut has read page 4 and found the
			// expected marker, so the mode stays busy until then.
			if (success)
			{
				status.mode = Interface_Modes.M_MB_PRO;
				_NFCTimer.attach(_TimeOut, 1.0f);
				TimerCount = 0;
			}
			else
			{
				status.mode = Interface_Modes.M_MB_WAIT;
				_NFCTimer.attach(_ErrorTimeOut, 0.5f);
			}
		}

		/// <summary>
		/// Runs once, 0.5 s after a failed write, so callers watching the status see the wait mode
		/// before the timeout.
		/// </summary>
		protected void _ErrorTimeOut(object sender, System.Timers.ElapsedEventArgs e)
		{
			status.return_code = Interface_Returns.R_MB_TO;
			status.mode = Interface_Modes.M_MB_IDLE;
		}

		/// <summary>
		/// The handler attaches the timer again after each unsuccessful poll, which keeps polling
		/// at one-second intervals.
		/// </summary>
		protected void _TimeOut(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (!opened)
			{
				Connect(_CardReader);
			}

			if (!opened)
			{
				status.return_code = Interface_Returns.R_MB_TO;
				status.mode = Interface_Modes.M_MB_IDLE;
				_NFCTimer.detach();
				return;
			}
			ModWinsCard.SCARD_IO_REQUEST pioSendRequest;
			pioSendRequest.cbPciLength = 8;	// correct value from SCARD_PCI defines
			pioSendRequest.dwProtocol = Protocol;
			int sendLength;
			bool success = true;
			status.mode = Interface_Modes.M_MB_WAIT;
			SendBuffer[0] = 0x30;  // Read page
			SendBuffer[1] = 0x04;  // Page number - page 04
			sendLength = 2;
			int receiveLength = 16;
			if (ModWinsCard.SCardTransmit(hCard, ref pioSendRequest, ref SendBuffer[0], sendLength, ref pioSendRequest, ref ReceiveBuffer[0], ref receiveLength) != 0)
			{
				success = false;
			}
			else if (receiveLength < 16)
			{
				success = false;
			}
			// check the tag
			if (success && (ReceiveBuffer[8] == 0x50) && (ReceiveBuffer[9] == 0x54) && (ReceiveBuffer[10] == 0x4D))
			{
				status.return_code = Interface_Returns.R_MB_OK;
				status.mode = Interface_Modes.M_MB_IDLE;
				_NFCTimer.detach();
			}
			else
			{
				// After five unsuccessful polls, about five seconds after the write, the timer is
				// detached and the request is reported as timed out.
				TimerCount++;
				if (TimerCount >= 5)
				{
					_NFCTimer.detach();
					status.return_code = Interface_Returns.R_MB_TO;
					status.mode = Interface_Modes.M_MB_IDLE;
				}
				else
				{
					_NFCTimer.attach(_TimeOut, 1.0f);
				}
			}
		}

		/// <summary>
		/// Unlike writes, reads finish before the method returns, and the mode always ends idle. A
		/// failure leaves data untouched and sets R_MB_TO.
		/// </summary>
		private void ReadParams(int address, int length, byte[] data, int index)
		{
			status.mode = Interface_Modes.M_MB_SF;
			status.command = Interface_Commands.MB_RD;
			status.return_code = Interface_Returns.R_MB_INIT;

			if (!opened)
			{
				Connect(_CardReader);
			}

			if (!opened)
			{
				status.return_code = Interface_Returns.R_MB_TO;
			}
			else
			{
				ModWinsCard.SCARD_IO_REQUEST pioSendRequest;
				pioSendRequest.cbPciLength = 8;	// correct value from SCARD_PCI defines
				pioSendRequest.dwProtocol = Protocol;
				int sendLength;

				// One page read returns 16 bytes (four pages), so 40 bytes needs n = 3 reads.
				int n = length / 16;
				if (length % 16 != 0) n++;

				bool success = true;

				for (int i = 0; i < n; i++)
				{
					status.mode = Interface_Modes.M_MB_WAIT;
					SendBuffer[0] = 0x30;  // Read page
					// The page number advances by 4 per read because each read covers four 4-byte
					// pages: address, address+4, address+8.
					SendBuffer[1] = (byte)(address + i * 4);  // Page number
					sendLength = 2;
					int rcvLength = 16;
					if (ModWinsCard.SCardTransmit(hCard, ref pioSendRequest, ref SendBuffer[0], sendLength, ref pioSendRequest, ref ReceiveBuffer[i * 16], ref rcvLength) != 0)
					{
						status.return_code = Interface_Returns.R_MB_TO;
						success = false;
						break;
					}
					else
					{
						if (rcvLength < 16)
						{
							// Change the return code to transmission failure
							status.return_code = Interface_Returns.R_MB_TO;
							success = false;
							break;
						}
					}
				}

				if (success)
				{
					status.return_code = Interface_Returns.R_MB_OK;

					// Only the requested byte count is copied. For 40 bytes, the last 8 bytes of
					// the third 16-byte read are dropped.
					for (int i = 0; i < length; i++)
					{
						data[index + i] = ReceiveBuffer[i];
					}
				}
			}
			status.mode = Interface_Modes.M_MB_IDLE;
		}

		#region IDisposable Support
		/// <summary>
		/// Card handles are released only when opened is true, so a failed Connect leaves nothing
		/// to free here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (_NFCTimer != null)
				{
					_NFCTimer.Dispose();
					_NFCTimer = null;
				}
				if (opened)
				{
					ModWinsCard.SCardDisconnect(hCard, 0);
					ModWinsCard.SCardReleaseContext(hContext);
					opened = false;
				}
				SendBuffer = null;
				ReceiveBuffer = null;
				disposedValue = true;
			}
		}

		~NFC_Interface()
		{
			Dispose(false);
		}

		public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable Support
	}
}
