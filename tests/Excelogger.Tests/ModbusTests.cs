using System.Collections.Generic;
using RalsaRo;
using Xunit;

public class ModbusTests
{
    static InterfaceRequest Request(byte command, byte slave, InterfaceRequestFunction finish)
    {
        return new InterfaceRequest { command = command, slave = slave, onfinish = finish };
    }

    [Fact]
    public void QueuedReadLandsLsbFirstPerRegister()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 64))
        using (InterfaceRequestList list = new InterfaceRequestList(new Modbus(pty.A)))
        {
            slave.Registers[2] = 0x1234;
            slave.Registers[3] = 0xABCD;
            byte[] data = new byte[4];
            Interface_Status status = Interface_Status.StatusIdle;
            InterfaceRequest read = Request(3, 1, a => { status = list.Status(); return 0; });
            read.address1 = 2; read.quantity1 = 2; read.data1 = data;
            list.InsertAtEnd(read);

            Assert.True(Pump.Until(() => status != Interface_Status.StatusIdle, 3000));
            Assert.Equal(Interface_Status.StatusOK, status);
            Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB }, data);
            Assert.Equal(0, list.SizeOfList());
        }
    }

    [Fact]
    public void WritesCoilsAndUnlockChangeOrReturnSlaveMemory()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 64))
        using (InterfaceRequestList list = new InterfaceRequestList(new Modbus(pty.A)))
        {
            slave.Registers[10] = 0x5555;
            slave.Coils[3] = true;
            slave.Coils[9] = true;
            List<Interface_Status> results = new List<Interface_Status>();
            InterfaceRequestFunction finish = a => { results.Add(list.Status()); return 0; };

            InterfaceRequest single = Request(6, 1, finish);
            single.address2 = 4; single.data2 = new byte[] { 0x22, 0x11 };
            InterfaceRequest multiple = Request(16, 1, finish);
            multiple.address2 = 5; multiple.quantity2 = 2; multiple.data2 = new byte[] { 0x44, 0x33, 0x66, 0x55 };
            // Reading 5 words while writing 1 gives a reply as long as the request: 15 bytes.
            byte[] readback = new byte[10];
            InterfaceRequest readwrite = Request(0x17, 1, finish);
            readwrite.address1 = 10; readwrite.quantity1 = 5; readwrite.data1 = readback;
            readwrite.address2 = 11; readwrite.quantity2 = 1; readwrite.data2 = new byte[] { 0x88, 0x77 };
            byte[] coils = new byte[2];
            InterfaceRequest readcoils = Request(1, 1, finish);
            readcoils.address1 = 0; readcoils.quantity1 = 10; readcoils.data1 = coils;
            InterfaceRequest writecoils = Request(5, 1, finish);
            writecoils.address2 = 20; writecoils.quantity2 = 10; writecoils.data2 = new byte[] { 0x05, 0x02 };
            InterfaceRequest unlock = Request(0x50, 1, finish);
            foreach (InterfaceRequest r in new[] { single, multiple, readwrite, readcoils, writecoils, unlock })
                list.InsertAtEnd(r);

            Assert.True(Pump.Until(() => results.Count == 6, 5000));
            Assert.All(results, r => Assert.Equal(Interface_Status.StatusOK, r));
            Assert.Equal(0x1122, slave.Registers[4]);
            Assert.Equal(0x3344, slave.Registers[5]);
            Assert.Equal(0x5566, slave.Registers[6]);
            Assert.Equal(new byte[] { 0x55, 0x55, 0x88, 0x77, 0, 0, 0, 0, 0, 0 }, readback);
            Assert.Equal(0x7788, slave.Registers[11]);
            Assert.Equal(new byte[] { 0x08, 0x02 }, coils);
            Assert.Equal(new[] { true, false, true, false, false, false, false, false, false, true },
                System.Array.ConvertAll(new[] { 20, 21, 22, 23, 24, 25, 26, 27, 28, 29 }, i => slave.Coils[i]));
            Assert.True(slave.Unlocked);
        }
    }

    [Fact]
    public void ExceptionReplyIsCountedWithItsCode()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 16))
        using (InterfaceRequestList list = new InterfaceRequestList(new Modbus(pty.A)))
        {
            Interface_Status status = Interface_Status.StatusIdle;
            InterfaceRequest read = Request(3, 1, a => { status = list.Status(); return 1; });
            read.address1 = 100; read.quantity1 = 1; read.data1 = new byte[2];
            list.InsertAtEnd(read);

            Assert.True(Pump.Until(() => status != Interface_Status.StatusIdle, 3000));
            Assert.Equal(Interface_Status.StatusException, status);
            Assert.Equal(1, list.Diagnostics.ExceptionCount);
            Assert.Equal(1, list.Diagnostics.IllegalDataAddressCount);
            Assert.Equal(0, list.SizeOfList());
        }
    }

    [Fact]
    public void SilentSlaveTimesOutAndIsRetriedFirstAtTheFrontThenAtTheBack()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 16))
        using (InterfaceRequestList list = new InterfaceRequestList(new Modbus(pty.A)))
        {
            string order = "";
            int silent_calls = 0;
            InterfaceRequest silent = Request(3, 7, a =>
            {
                Assert.Equal(Interface_Status.StatusTimeout, list.Status());
                order += "S";
                return (uint)(++silent_calls == 3 ? 1 : 0);
            });
            silent.quantity1 = 1; silent.data1 = new byte[2];
            InterfaceRequest answered = Request(3, 1, a => { order += "A"; return 0; });
            answered.quantity1 = 1; answered.data1 = new byte[2];
            list.InsertAtEnd(silent);
            list.InsertAtEnd(answered);

            Assert.True(Pump.Until(() => order.Length == 4, 5000));
            Assert.Equal("SSAS", order);
            Assert.Equal(3, list.Diagnostics.TimeoutCount);
            Assert.Equal(2, list.Diagnostics.BadInARowMax);
            Assert.Equal(1, list.Diagnostics.BadInARowCount);
        }
    }
}
