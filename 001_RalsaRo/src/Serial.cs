using System;
using System.IO.Ports;

namespace RalsaRo
{
	/// <summary>
	/// The serial port that class Modbus talks through, byte by byte.
	/// </summary>
	public class Serial : IDisposable
	{
		private SerialPort _port;

		/// <summary>
		/// Opens the named port at once.
		/// </summary>
		public Serial(string comport)
		{
			_port = new SerialPort(comport);
			_port.Open();
		}

		public void baud(int BaudRate)
		{
			_port.BaudRate = BaudRate;
		}

		public void format(int Bits, StopBits stopbits, Parity parity)
		{
			_port.DataBits = Bits;
			_port.StopBits = stopbits;
			_port.Parity = parity;
		}

		/// <summary>
		/// The handler is called when data arrives.
		/// </summary>
		public void attach(SerialDataReceivedEventHandler handler)
		{
			_port.DataReceived += handler;
		}

		public void putc(byte c)
		{
			_port.Write(new byte[] { c }, 0, 1);
		}

		/// <summary>
		/// The next byte received, or null when none is waiting.
		/// </summary>
		public byte? getc()
		{
			if (_port.BytesToRead > 0)
			{
				return (byte)_port.ReadByte();
			}
			return null;
		}

		public bool readable()
		{
			return _port.BytesToRead > 0;
		}

		public bool IsOpen()
		{
			return _port.IsOpen;
		}

		public void Close()
		{
			_port.Close();
		}

		public void Dispose()
		{
			_port.Dispose();
		}
	}
}
