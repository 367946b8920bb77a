using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Excelog;
using Excelog.One;
using RalsaRo;
using Xunit;

public class ExcelogTests
{
    static void PutFloat(ModbusSlave slave, int register, float value)
    {
        byte[] b = BitConverter.GetBytes(value);
        slave.Registers[register] = BitConverter.ToUInt16(b, 0);
        slave.Registers[register + 1] = BitConverter.ToUInt16(b, 2);
    }

    [Fact]
    public void SelfTestWritesItsFileAndRestoresTheSettings()
    {
        using (PtyPair pty = new PtyPair())
        using (ModbusSlave slave = new ModbusSlave(pty.B, 1, 0x300))
        using (InterfaceRequestList list = new InterfaceRequestList(new Modbus(pty.A)))
        {
            slave.Registers[0x8A] = 7;                 // mode
            slave.Registers[0] = 1;                    // thermocouple type
            slave.Registers[1] = 0;                    // measure
            PutFloat(slave, 2, 25.0f);                 // temperature out
            slave.Registers[4] = 2;                    // output mode
            slave.Registers[0xC8] = 42;                // serial no.
            PutFloat(slave, 0x200, 100.04f);           // t_in
            PutFloat(slave, 0x202, 21.46f);            // t_cj

            SelfTester tester = new SelfTester(new Settings(1, list), new CalSettings(1, list), new WorkingRegisters(1, list), new Mode(1, list), list);
            bool finished = false;
            tester.Start(a => { finished = true; return 0; });

            Assert.True(Pump.Until(() => finished, 200000));
            Assert.Equal(14, tester.SelfTestFile.Count);
            Assert.Equal("Self-test file", tester.SelfTestFile[0]);
            Assert.Matches(@"^Date/time:,\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", tester.SelfTestFile[1]);
            Assert.Equal("Serial no.:,0203-00042", tester.SelfTestFile[3]);
            Assert.Equal("CJ temperature:,21.5", tester.SelfTestFile[4]);
            Assert.Equal("TC Type,T1,T2,T3,T4,T5", tester.SelfTestFile[6]);
            Assert.Equal("J,100.0,100.0,100.0,100.0,100.0,", tester.SelfTestFile[7]);
            Assert.Equal("E,100.0,100.0,100.0,100.0,100.0,", tester.SelfTestFile[13]);

            Assert.Equal(7, slave.Registers[0x8A]);
            Assert.Equal(1, slave.Registers[0]);
            Assert.Equal(0, slave.Registers[1]);
            Assert.Equal(25.0f, BitConverter.ToSingle(BitConverter.GetBytes(slave.Registers[2] | (slave.Registers[3] << 16)), 0));
            Assert.Equal(2, slave.Registers[4]);

            // A second run on the same tester gives the whole report again.
            finished = false;
            tester.Start(a => { finished = true; return 0; });
            Assert.True(Pump.Until(() => finished, 200000));
            Assert.Equal(14, tester.SelfTestFile.Count);
            Assert.Equal("J,100.0,100.0,100.0,100.0,100.0,", tester.SelfTestFile[7]);
            Assert.Equal(7, slave.Registers[0x8A]);
        }
    }

    class TwoChannelDevice : GenericModbusDevice
    {
        public override object Get(string Name) { throw new ArgumentException(Name); }
        protected override uint Process(uint arg) { return 0; }
        public override object Command(string command, params object[] args)
        {
            if (command == "GetChannelString")
                return "CH" + ((int)args[0] + 1) + ((bool)args[1] ? " (K)" : "");
            return string.Format("{0:F1}", 20 + (int)args[0]);
        }
    }

    [Fact]
    public void DataLoggingWritesOneRowPerPeriodAndStopsAfterNoOfSamples()
    {
        // German writes 20,0 and separates list items with ';'.
        CultureInfo previous = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        DataLogging logging = new DataLogging { _SamplePeriod = 1, _NoOfSamples = 2, _FileName = Path.GetTempFileName() };
        try
        {
            logging.Start(new TwoChannelDevice(), 2);
            Pump.Until(() => false, 3600);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = previous;
        }

        string[] lines = File.ReadAllLines(logging._FileName);
        Assert.Equal(3, lines.Length);
        Assert.Equal("Sample no.;Date;Time;CH1 (K);CH2 (K)", lines[0]);
        Assert.Matches(@"^1;\d{4}-\d\d-\d\d;\d\d:\d\d:\d\d;20,0;21,0$", lines[1]);
        Assert.StartsWith("2;", lines[2]);
        File.Delete(logging._FileName);
    }
}
