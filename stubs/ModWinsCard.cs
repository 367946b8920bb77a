// Stand-in for the PC/SC smart-card API (winscard) that NFC_Interface calls through ModWinsCard.
// No package serves it and a reader with a tag behind it is a device, so this plain replacement
// keeps one NFC tag of 4-byte pages in memory behind one reader, whatever its name.
using System;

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

	public static int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref int phContext)
	{
		phContext = 1;
		return SCARD_S_SUCCESS;
	}

	/// <summary>
	/// Fails for an empty reader name; any other name is the one reader.
	/// </summary>
	public static int SCardConnect(int hContext, string szReaderName, int dwShareMode, int dwPrefProtocol, ref int phCard, ref int ActiveProtocol)
	{
		if (string.IsNullOrEmpty(szReaderName))
		{
			return SCARD_E_UNKNOWN_READER;
		}
		phCard = 1;
		ActiveProtocol = dwPrefProtocol & 2;
		return SCARD_S_SUCCESS;
	}

	/// <summary>
	/// "30 page" answers the 16 bytes from that page on. "FF D6 00 page 04 d0 d1 d2 d3" writes the
	/// page and answers 90 00; as the logger does once it has taken new parameters, an accepted
	/// write leaves 'P','T','M' at the start of page 6.
	/// </summary>
	public static unsafe int SCardTransmit(int hCard, ref SCARD_IO_REQUEST pioSendRequest, ref byte SendBuff, int SendBuffLen, ref SCARD_IO_REQUEST pioRecvRequest, ref byte RecvBuff, ref int RecvBuffLen)
	{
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
