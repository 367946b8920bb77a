// Stand-in for a data logger on a serial line (a device): a Modbus RTU slave at one slave
// address over a SerialPort, with plain register and coil memory of a size given when it is
// made. It answers functions 01, 03, 06, 0F, 10, 17 and the unlock command 50 with correct
// frames and CRC, replies with an exception (function | 0x80) of code 2 for an address beyond
// its memory and code 1 for an unknown function, and stays silent for a frame to another slave
// address or with a bad CRC. A frame ends after 5 ms of silence on the line. With Echo set, the
// line echoes: every frame sent to it comes back ahead of any reply.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

public class ModbusSlave : IDisposable
{
	public ushort[] Registers;
	public bool[] Coils;
	/// <summary>
	/// Set by the unlock command (50 AA).
	/// </summary>
	public bool Unlocked;
	public bool Echo;

	private readonly byte _address;
	private readonly SerialPort _port;
	private readonly Thread _thread;
	private volatile bool _running = true;

	public ModbusSlave(string port, byte address, int size)
	{
		_address = address;
		Registers = new ushort[size];
		Coils = new bool[size];
		_port = new SerialPort(port, 9600, Parity.None, 8, StopBits.One);
		_port.Open();
		_thread = new Thread(Run) { IsBackground = true };
		_thread.Start();
	}

	private void Run()
	{
		List<byte> frame = new List<byte>();
		DateTime last = DateTime.Now;
		while (_running)
		{
			int count = _port.BytesToRead;
			if (count > 0)
			{
				byte[] data = new byte[count];
				count = _port.Read(data, 0, count);
				for (int i = 0; i < count; i++)
					frame.Add(data[i]);
				last = DateTime.Now;
			}
			else if (frame.Count > 0 && (DateTime.Now - last).TotalMilliseconds > 5)
			{
				byte[] reply = Answer(frame.ToArray());
				if (Echo)
					_port.Write(frame.ToArray(), 0, frame.Count);
				frame.Clear();
				if (reply != null)
					_port.Write(reply, 0, reply.Length);
			}
			else
			{
				Thread.Sleep(1);
			}
		}
	}

	private static ushort Crc(byte[] data, int count)
	{
		ushort crc = 0xFFFF;
		for (int i = 0; i < count; i++)
		{
			crc ^= data[i];
			for (int bit = 0; bit < 8; bit++)
				crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
		}
		return crc;
	}

	private static byte[] Close(List<byte> reply)
	{
		ushort crc = Crc(reply.ToArray(), reply.Count);
		reply.Add((byte)(crc & 0xFF));
		reply.Add((byte)(crc >> 8));
		return reply.ToArray();
	}

	private static int Word(byte[] f, int i)
	{
		return (f[i] << 8) | f[i + 1];
	}

	private byte[] Exception(byte function, byte code)
	{
		return Close(new List<byte> { _address, (byte)(function | 0x80), code });
	}

	private byte[] Answer(byte[] f)
	{
		if (f.Length < 4 || f[0] != _address)
			return null;
		ushort crc = Crc(f, f.Length - 2);
		if (f[f.Length - 2] != (byte)(crc & 0xFF) || f[f.Length - 1] != (byte)(crc >> 8))
			return null;
		byte function = f[1];
		List<byte> reply = new List<byte> { _address, function };
		switch (function)
		{
			case 0x01:
			{
				int address = Word(f, 2), quantity = Word(f, 4);
				if (address + quantity > Coils.Length)
					return Exception(function, 2);
				int bytes = (quantity + 7) / 8;
				reply.Add((byte)bytes);
				for (int b = 0; b < bytes; b++)
				{
					byte packed = 0;
					for (int bit = 0; bit < 8 && b * 8 + bit < quantity; bit++)
						if (Coils[address + b * 8 + bit])
							packed |= (byte)(1 << bit);
					reply.Add(packed);
				}
				return Close(reply);
			}
			case 0x03:
			{
				int address = Word(f, 2), quantity = Word(f, 4);
				if (address + quantity > Registers.Length)
					return Exception(function, 2);
				reply.Add((byte)(quantity * 2));
				for (int r = 0; r < quantity; r++)
				{
					reply.Add((byte)(Registers[address + r] >> 8));
					reply.Add((byte)(Registers[address + r] & 0xFF));
				}
				return Close(reply);
			}
			case 0x06:
			{
				int address = Word(f, 2);
				if (address >= Registers.Length)
					return Exception(function, 2);
				Registers[address] = (ushort)Word(f, 4);
				reply.AddRange(new byte[] { f[2], f[3], f[4], f[5] });
				return Close(reply);
			}
			case 0x0F:
			{
				int address = Word(f, 2), quantity = Word(f, 4);
				if (address + quantity > Coils.Length)
					return Exception(function, 2);
				for (int c = 0; c < quantity; c++)
					Coils[address + c] = (f[7 + c / 8] & (1 << (c % 8))) != 0;
				reply.AddRange(new byte[] { f[2], f[3], f[4], f[5] });
				return Close(reply);
			}
			case 0x10:
			{
				int address = Word(f, 2), quantity = Word(f, 4);
				if (address + quantity > Registers.Length)
					return Exception(function, 2);
				for (int r = 0; r < quantity; r++)
					Registers[address + r] = (ushort)Word(f, 7 + 2 * r);
				reply.AddRange(new byte[] { f[2], f[3], f[4], f[5] });
				return Close(reply);
			}
			case 0x17:
			{
				int read = Word(f, 2), read_quantity = Word(f, 4);
				int write = Word(f, 6), write_quantity = Word(f, 8);
				if (read + read_quantity > Registers.Length || write + write_quantity > Registers.Length)
					return Exception(function, 2);
				// The write is carried out before the read.
				for (int r = 0; r < write_quantity; r++)
					Registers[write + r] = (ushort)Word(f, 11 + 2 * r);
				reply.Add((byte)(read_quantity * 2));
				for (int r = 0; r < read_quantity; r++)
				{
					reply.Add((byte)(Registers[read + r] >> 8));
					reply.Add((byte)(Registers[read + r] & 0xFF));
				}
				return Close(reply);
			}
			case 0x50:
				Unlocked = true;
				reply.Add(f[2]);
				return Close(reply);
			default:
				return Exception(function, 1);
		}
	}

	public void Dispose()
	{
		_running = false;
		_thread.Join();
		_port.Close();
	}
}
