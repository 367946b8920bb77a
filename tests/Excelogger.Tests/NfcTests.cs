using RalsaRo;
using Xunit;

public class NfcTests
{
    [Fact]
    public void ReadAndWriteThroughTheList()
    {
        for (int i = 0; i < ModWinsCard.Tag.Length; i++)
            ModWinsCard.Tag[i] = (byte)i;
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("reader")))
        {
            byte[] data = new byte[20];
            Interface_Status read_status = Interface_Status.StatusIdle;
            list.InsertAtEnd(new InterfaceRequest { command = 3, address1 = 8, quantity1 = 10, data1 = data, onfinish = a => { read_status = list.Status(); return 0; } });
            Assert.True(Pump.Until(() => read_status != Interface_Status.StatusIdle, 2000));
            Assert.Equal(Interface_Status.StatusOK, read_status);
            Assert.Equal(32, data[0]);
            Assert.Equal(51, data[19]);

            Interface_Status write_status = Interface_Status.StatusIdle;
            list.InsertAtEnd(new InterfaceRequest { command = 16, address2 = 40, quantity2 = 3, data2 = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, onfinish = a => { write_status = list.Status(); return 0; } });
            Assert.True(Pump.Until(() => write_status != Interface_Status.StatusIdle, 4000));
            Assert.Equal(Interface_Status.StatusOK, write_status);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new System.ArraySegment<byte>(ModWinsCard.Tag, 160, 8));
        }
    }

    [Fact]
    public void EmptyReaderNameTimesOut()
    {
        int contexts = ModWinsCard.Contexts.Count;
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("")))
        {
            Interface_Status status = Interface_Status.StatusIdle;
            list.InsertAtEnd(new InterfaceRequest { command = 3, quantity1 = 2, data1 = new byte[4], onfinish = a => { status = list.Status(); return 1; } });
            Assert.True(Pump.Until(() => status != Interface_Status.StatusIdle, 2000));
            Assert.Equal(Interface_Status.StatusTimeout, status);
        }
        // Each failed connect releases the context it established.
        Assert.Equal(contexts, ModWinsCard.Contexts.Count);
    }
}
