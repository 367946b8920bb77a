using System;
using System.Threading;
using RalsaRo;
using Xunit;

public class Modbus2Tests
{
    static Interface_Returns Exchange(Modbus2 modbus, InterfaceRequest request)
    {
        modbus.SendRequest(request);
        DateTime end = DateTime.Now.AddSeconds(3);
        while (!(modbus.GetMode() == Interface_Modes.M_MB_IDLE && modbus.GetStatus() != Interface_Returns.R_MB_INIT) && DateTime.Now < end)
            Thread.Sleep(5);
        return modbus.GetStatus();
    }

    [Fact]
    public void ReadsAndWritesTheSlave()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 64))
        using (Modbus2 modbus = new Modbus2(pty.A))
        {
            slave.Registers[2] = 0x1234;
            slave.Registers[3] = 0xABCD;
            byte[] data = new byte[4];
            Assert.Equal(Interface_Returns.R_MB_OK, Exchange(modbus, new InterfaceRequest { command = 3, slave = 1, address1 = 2, quantity1 = 2, data1 = data }));
            Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB }, data);

            Assert.Equal(Interface_Returns.R_MB_OK, Exchange(modbus, new InterfaceRequest { command = 16, slave = 1, address2 = 5, quantity2 = 2, data2 = new byte[] { 0x44, 0x33, 0x66, 0x55 } }));
            Assert.Equal(0x3344, slave.Registers[5]);
            Assert.Equal(0x5566, slave.Registers[6]);

            Assert.Equal(Interface_Returns.R_MB_OK, Exchange(modbus, new InterfaceRequest { command = 6, slave = 1, address2 = 4, data2 = new byte[] { 0x22, 0x11 } }));
            Assert.Equal(0x1122, slave.Registers[4]);

            // Reading 5 words while writing 1 gives a reply as long as the request: 15 bytes.
            data = new byte[10];
            Assert.Equal(Interface_Returns.R_MB_OK, Exchange(modbus, new InterfaceRequest { command = 0x17, slave = 1, address1 = 2, quantity1 = 5, data1 = data, address2 = 7, quantity2 = 1, data2 = new byte[] { 0x88, 0x77 } }));
            Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB, 0x22, 0x11, 0x44, 0x33, 0x66, 0x55 }, data);
            Assert.Equal(0x7788, slave.Registers[7]);
        }
    }

    [Fact]
    public void ExceptionReplyAfterTheEchoIsRead()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 16) { Echo = true })
        using (Modbus2 modbus = new Modbus2(pty.A, 9600, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, 8, false, true))
        {
            Assert.Equal(Interface_Returns.R_MB_EX, Exchange(modbus, new InterfaceRequest { command = 3, slave = 1, address1 = 100, quantity1 = 2, data1 = new byte[4] }));
            Assert.Equal(Interface_Exception_Codes.IllegalDataAddress, modbus.GetExceptionCode());
        }
    }
}
