// Stand-in for the PC/SC smart-card API (winscard) that NFC_Interface calls through ModWinsCard.
// No package serves it and a reader with a tag behind it is a device, so this plain replacement
// keeps one NFC tag of 4-byte pages in memory behind one reader, whatever its name, and the
// contexts and card handles that it hands out until they are released.
using System;
using System.Collections.Generic;

public static class ModWinsCard
{
	public struct SCARD_IO_REQUEST
	{
		public int cbPciLength;
		public int dwProtocol;
	}

	/// <summary>
	/// The tag's memory: 256 pages of 4 bytes.
	/// </summary>
	public static byte[] Tag = new byte[256 * 4];

	private const int SCARD_S_SUCCESS = 0;
	private const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);
	private const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004);
	private const int SCARD_E_INVALID_HANDLE = unchecked((int)0x80100003);

	/// <summary>
	/// The contexts established and not yet released, and the card handles connected and not
	/// yet disconnected.
	/// </summary>
	public static readonly HashSet<int> Contexts = new HashSet<int>();
	public static readonly HashSet<int> Cards = new HashSet<int>();
	private static int _next_handle;

	public static int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref int phContext)
	{
		lock (Contexts)
		{
			phContext = ++_next_handle;
			Contexts.Add(phContext);
		}
		return SCARD_S_SUCCESS;
	}

	public static int SCardReleaseContext(int hContext)
	{
		lock (Contexts)
		{
			return Contexts.Remove(hContext) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
		}
	}

	/// <summary>
	/// Fails for an empty reader name; any other name is the one reader.
	/// </summary>
	public static int SCardConnect(int hContext, string szReaderName, int dwShareMode, int dwPrefProtocol, ref int phCard, ref int ActiveProtocol)
	{
		lock (Contexts)
		{
			if (!Contexts.Contains(hContext))
			{
				return SCARD_E_INVALID_HANDLE;
			}
			if (string.IsNullOrEmpty(szReaderName))
			{
				return SCARD_E_UNKNOWN_READER;
			}
			phCard = ++_next_handle;
			Cards.Add(phCard);
		}
		ActiveProtocol = dwPrefProtocol & 2;
		return SCARD_S_SUCCESS;
	}

	public static int SCardDisconnect(int hCard, int dwDisposition)
	{
		lock (Contexts)
		{
			return Cards.Remove(hCard) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
		}
	}

	/// <summary>
	/// "30 page" answers the 16 bytes from that page on. "FF D6 00 page 04 d0 d1 d2 d3" writes the
	/// page and answers 90 00; as the logger does once it has taken new parameters, an accepted
	/// write leaves 'P','T','M' at the start of page 6.
	/// </summary>
	public static unsafe int SCardTransmit(int hCard, ref SCARD_IO_REQUEST pioSendRequest, ref byte SendBuff, int SendBuffLen, ref SCARD_IO_REQUEST pioRecvRequest, ref byte RecvBuff, ref int RecvBuffLen)
	{
		lock (Contexts)
		{
			if (!Cards.Contains(hCard))
			{
				return SCARD_E_INVALID_HANDLE;
			}
		}
		fixed (byte* send = &SendBuff)
		fixed (byte* receive = &RecvBuff)
		{
			if (SendBuffLen == 2 && send[0] == 0x30 && RecvBuffLen >= 16)
			{
				for (int i = 0; i < 16; i++)
				{
					receive[i] = Tag[(send[1] * 4 + i) % Tag.Length];
				}
				RecvBuffLen = 16;
				return SCARD_S_SUCCESS;
			}
			if (SendBuffLen == 9 && send[0] == 0xFF && send[1] == 0xD6 && send[2] == 0x00 && send[4] == 4 && RecvBuffLen >= 2)
			{
				for (int i = 0; i < 4; i++)
				{
					Tag[send[3] * 4 + i] = send[5 + i];
				}
				Tag[24] = (byte)'P';
				Tag[25] = (byte)'T';
				Tag[26] = (byte)'M';
				receive[0] = 0x90;
				receive[1] = 0x00;
				RecvBuffLen = 2;
				return SCARD_S_SUCCESS;
			}
		}
		return SCARD_E_INVALID_PARAMETER;
	}
}
