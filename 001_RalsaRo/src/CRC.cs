namespace RalsaRo
{
	/// <summary>
	/// Modbus RTU CRC-16: polynomial 0xA001 (0x8005 reflected), start value 0xFFFF, sent low
	/// byte first.
	/// </summary>
	public class CRC
	{
		protected ushort Calculate(byte[] buffer, int start, int count)
		{
			ushort crc = 0xFFFF;
			for (int i = start; i < start + count; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
				{
					if ((crc & 0x0001) != 0)
						crc = (ushort)((crc >> 1) ^ 0xA001);
					else
						crc = (ushort)(crc >> 1);
				}
			}
			return crc;
		}

		/// <summary>
		/// Appends the CRC of the length bytes in buffer and advances length by 2. With preamble
		/// true the leading 0xFF byte is left out of the CRC.
		/// </summary>
		public void Append_CRC(byte[] buffer, ref int length, bool preamble)
		{
			int start = preamble ? 1 : 0;
			ushort crc = Calculate(buffer, start, length - start);
			buffer[length++] = (byte)(crc & 0x00FF);                 // LSB first
			buffer[length++] = (byte)((crc & 0xFF00) >> 8);          // MSB
		}

		/// <summary>
		/// True when the last two of the count bytes are the CRC of the bytes before them.
		/// </summary>
		public bool Check_CRC(byte[] buffer, int count)
		{
			if (count < 2)
			{
				return false;
			}
			ushort crc = Calculate(buffer, 0, count - 2);
			return (buffer[count - 2] == (byte)(crc & 0x00FF)) && (buffer[count - 1] == (byte)((crc & 0xFF00) >> 8));
		}
	}
}
