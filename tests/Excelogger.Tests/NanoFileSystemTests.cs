using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Threading;
using FlashInterface;
using LoggerGraphControl;
using NanoFileSystem;
using RalsaRo;
using Xunit;

/// <summary>
/// A flash image in memory. Each read is answered after SetupFastFlashRead returns, as a real
/// transport does, when Run drains the queue.
/// </summary>
class MemoryFlash : IFastFlash
{
    public byte[] Image = new byte[1024];
    public Interface_Status Status = Interface_Status.StatusOK;
    private readonly Queue<Action> _pending = new Queue<Action>();

    public event PropertyChangedEventHandler PropertyChanged;
    public float Progress { get { return 0; } }

    public void SetupFastFlashRead(int StartAddress, int Size, FastFlashReadComplete finish)
    {
        byte[] data = new byte[Size];
        Array.Copy(Image, StartAddress, data, 0, Size);
        _pending.Enqueue(() => finish(data, new FastFlashEventArgs { Status = Status, Count = Size }));
    }

    public void SetupFastFlashWrite(byte[] Data, int StartAddress, int Size, FastFlashReadComplete finish) { }
    public void SetWindow(int StartAddress, int Size, bool Wrap) { }
    public void Abort() { }

    public void Run()
    {
        while (_pending.Count > 0)
            _pending.Dequeue()();
    }
}

public class NanoFileSystemTests
{
    const int BlockSize = 32, EraseSize = 96;

    static void Put(byte[] image, int at, params ushort[] words)
    {
        for (int i = 0; i < words.Length; i++)
            BitConverter.GetBytes(words[i]).CopyTo(image, at + 2 * i);
    }

    static void Entry(byte[] image, int at, ushort type, ushort block, string name)
    {
        Put(image, at, type, block);
        Encoding.ASCII.GetBytes(name).CopyTo(image, at + 4);
    }

    static void Record(byte[] image, int at, uint timestamp, short t_in, ushort type_cj)
    {
        BitConverter.GetBytes(timestamp).CopyTo(image, at);
        BitConverter.GetBytes(t_in).CopyTo(image, at + 4);
        BitConverter.GetBytes(type_cj).CopyTo(image, at + 6);
    }

    /// <summary>
    /// Root "NanoFS" at 0 with a LOGv2 entry and a directory entry that leads to block 6, where
    /// the CALv1 entry is; the free table at 96 marks blocks 15 on free; LOGv2 data at block 9,
    /// CALv1 data at block 12.
    /// </summary>
    static MemoryFlash Image()
    {
        MemoryFlash flash = new MemoryFlash();
        for (int i = 0; i < flash.Image.Length; i++)
            flash.Image[i] = 0xFF;
        Entry(flash.Image, 0, 1, 0, "NanoFS\0");
        Put(flash.Image, 20, 1, EraseSize, BlockSize, 64);
        Entry(flash.Image, 32, 5, 9, "LOG0001\0");
        Entry(flash.Image, 64, 2, 6, "DIR\0");
        Entry(flash.Image, 192, 6, 12, "CAL\0");
        flash.Image[96] = 0x00;
        flash.Image[97] = 0x80;
        Record(flash.Image, 288, 1000, 235, 0x1FF6);        // 23.5, CJ -1.0
        Record(flash.Image, 296, 0xFFFFFFFF, 0, 0);          // erased
        Record(flash.Image, 304, 0, 0, 0);                   // empty
        Record(flash.Image, 312, 1010, -52, 0x1005);         // -5.2, CJ 0.5
        Array.Clear(flash.Image, 384, 68);
        BitConverter.GetBytes(42u).CopyTo(flash.Image, 388);
        BitConverter.GetBytes(1.5f).CopyTo(flash.Image, 392);
        return flash;
    }

    static NanoFileSystemEventArgs Upload(MemoryFlash flash, ushort block_size, out NanoFileSystemRecoveredFileSystem result)
    {
        FileSystem file_system = new FileSystem(flash);
        file_system.SetupMemory(0, 0, block_size, EraseSize);
        return Upload(file_system, flash, out result);
    }

    static NanoFileSystemEventArgs Upload(FileSystem file_system, MemoryFlash flash, out NanoFileSystemRecoveredFileSystem result)
    {
        NanoFileSystemEventArgs args = null;
        NanoFileSystemRecoveredFileSystem recovered = null;
        file_system.Upload((fs, e) => { recovered = fs; args = e; });
        flash.Run();
        result = recovered;
        return args;
    }

    [Fact]
    public void UploadRecoversTheFilesAsCsv()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        NanoFileSystemRecoveredFileSystem fs;
        Assert.Equal(NanoFileSystemUploadStatus.Complete, Upload(Image(), BlockSize, out fs).Status);

        Assert.Equal(2, fs.file_list.Count);
        NanoFileSystemRecoveredFile log = fs.file_list[0];
        Assert.Equal("LOG0001", log.Filename);
        Assert.Equal(NanoFileSystemFileType.NANO_FS_FILE_LOGv2, log.FileType);
        Assert.Equal(5, log.CSV.Count);
        Assert.EndsWith(",0,23.5,-1.0", log.CSV[2]);
        Assert.EndsWith(",1,-5.2,0.5", log.CSV[3]);

        NanoFileSystemRecoveredFile cal = fs.file_list[1];
        Assert.Equal(NanoFileSystemFileType.NANO_FS_FILE_CALv1, cal.FileType);
        Assert.Contains("Serial no. 000042", cal.CSV);
        Assert.StartsWith("1.5000,0.0000,", cal.CSV[6]);
    }

    [Fact]
    public void BadRootOrFailedReadEndsTheUpload()
    {
        NanoFileSystemRecoveredFileSystem fs;
        MemoryFlash flash = Image();
        flash.Image[4] = (byte)'X';
        FileSystem file_system = new FileSystem(flash);
        file_system.SetupMemory(0, 0, BlockSize, EraseSize);
        Assert.Equal(NanoFileSystemUploadStatus.RootError, Upload(file_system, flash, out fs).Status);
        // The same FileSystem then uploads a good flash whole.
        flash.Image[4] = (byte)'N';
        Assert.Equal(NanoFileSystemUploadStatus.Complete, Upload(file_system, flash, out fs).Status);
        flash = Image();
        flash.Image[0] = 3;
        Assert.Equal(NanoFileSystemUploadStatus.RootError, Upload(flash, BlockSize, out fs).Status);
        Assert.Equal(NanoFileSystemUploadStatus.RootError, Upload(Image(), 64, out fs).Status);

        flash = Image();
        flash.Status = Interface_Status.StatusAborted;
        Assert.Equal(NanoFileSystemUploadStatus.Aborted, Upload(flash, BlockSize, out fs).Status);
        Assert.Null(fs);
        flash.Status = Interface_Status.StatusTimeout;
        Assert.Equal(NanoFileSystemUploadStatus.CommunicationsError, Upload(flash, BlockSize, out fs).Status);
    }

    [Fact]
    public void BatteryAndV1LogsSignExtendTheColdJunction()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        byte[] data = new byte[32];
        Record(data, 0, 0, 0, 0);                          // empty
        Record(data, 16, 500, 1000, 0x2FEC);               // 100.0, CJ -2.0, type 2
        NanoFileSystemRecoveredFile file = new NanoFileSystemRecoveredFile("BATT", NanoFileSystemFileType.NANO_FS_FILE_BATTv1);
        file.SetData(new List<byte>(data));
        file.ConvertToCSV();

        Assert.Equal(4, file.CSV.Count);
        string[] row = file.CSV[2].Split(',');
        Assert.Equal(new[] { "0", "100.000", "-2.0" }, new[] { row[1], row[2], row[3] });
        Assert.Equal("2", row[7]);

        data = new byte[8];
        Record(data, 0, 500, 4100, 0x2FEC);                // 4.100 V, CJ -2.0, charge mode 2
        file = new NanoFileSystemRecoveredFile("LOG", NanoFileSystemFileType.NANO_FS_FILE_LOGv1);
        file.SetData(new List<byte>(data));
        file.ConvertToCSV();
        Assert.EndsWith(",0,-2.0,4.100,2,", file.CSV[2]);
    }

    [Fact]
    public void GraphIntervalOutsideTheEnumFallsBackToOneSecond()
    {
        GraphInterval interval = new GraphInterval(GraphInterval.GraphXIncrement.Inc_1sec);
        Assert.Equal(GraphInterval.GraphXIncrementValue.Inc_10mins_Value, interval.GetGraphXIncrement(GraphInterval.GraphXIncrement.Inc_10mins));
        Assert.Equal(GraphInterval.GraphXIncrementValue.Inc_1sec_Value, interval.GetGraphXIncrement((GraphInterval.GraphXIncrement)7));
        Assert.Equal(GraphInterval.GraphXGridIncrementValue.GridInc_1sec_Value, interval.GetGraphXGridIncrement((GraphInterval.GraphXIncrement)99));
    }
}
