using System;
using RalsaRo;
using Xunit;

/// <summary>
/// The list's rules, driven through NFC_Interface over the PC/SC stand-in: its reads finish
/// inside SendRequest.
/// </summary>
public class RequestListTests
{
    static InterfaceRequest Read(byte slave, InterfaceRequestFunction finish)
    {
        return new InterfaceRequest { command = 3, slave = slave, address1 = 4, quantity1 = 2, data1 = new byte[4], onfinish = finish };
    }

    [Fact]
    public void RepeatingRequestStaysQueuedUntilOnfinishReturnsNonzero()
    {
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("reader")))
        {
            int calls = 0;
            InterfaceRequest read = Read(1, a => (uint)(++calls == 3 ? 1 : 0));
            read.repeat = true;
            list.InsertAtEnd(read);

            Assert.True(Pump.Until(() => calls == 1, 2000));
            Assert.Equal(1, list.SizeOfList());
            Assert.True(Pump.Until(() => list.SizeOfList() == 0, 2000));
            Assert.Equal(3, calls);
            Assert.Equal(3, list.Diagnostics.GoodCommCount);
        }
    }

    [Fact]
    public void RemoveSlaveUnlinksEveryRequestOfThatSlave()
    {
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("reader")))
        {
            foreach (byte slave in new byte[] { 2, 1, 2, 2, 1, 2 })
                list.InsertAtEnd(Read(slave, a => 0));
            list.RemoveSlave(2);

            Assert.Equal(2, list.SizeOfList());
            Assert.Equal("Index,Command,Slave,Attempt,Address1,Quantity1,Address2,Quantity2" + Environment.NewLine +
                "0,3,1,0,4,2,0,0," + Environment.NewLine + "1,3,1,0,4,2,0,0," + Environment.NewLine, list.PrintList());
            list.RemoveSlave(1);
            Assert.Equal("No requests", list.PrintList());
        }
    }

    [Fact]
    public void FailuresAreCountedAndResetClearsTheCounters()
    {
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("")))
        {
            int calls = 0;
            list.InsertAtEnd(Read(1, a => (uint)(++calls == 3 ? 1 : 0)));

            Assert.True(Pump.Until(() => calls == 3, 2000));
            Assert.Equal(3, list.Diagnostics.BadCommCount);
            Assert.Equal(3, list.Diagnostics.TimeoutCount);
            Assert.Equal(3, list.Diagnostics.BadInARowMax);
            Assert.Equal(0, list.Diagnostics.GoodCommCount);

            list.Diagnostics.Reset();
            Assert.Equal(0, list.Diagnostics.BadCommCount + list.Diagnostics.TimeoutCount + list.Diagnostics.BadInARowMax);
        }
    }

    [Fact]
    public void StatusOfARequestThatLeftTheHeadIsNotCreditedToTheNext()
    {
        for (int i = 0; i < ModWinsCard.Tag.Length; i++)
            ModWinsCard.Tag[i] = (byte)i;
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("reader")))
        {
            // The head is removed by RemoveSlave once sent, before the list has taken its reply.
            byte[] data = new byte[4];
            bool done = false;
            list.InsertAtEnd(Read(2, a => 0));
            list.InsertAtEnd(new InterfaceRequest { command = 3, slave = 1, address1 = 4, quantity1 = 2, data1 = data, onfinish = a => { done = true; return 0; } });
            list.Process();
            list.RemoveSlave(2);
            Assert.True(Pump.Until(() => done, 2000));
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, data);

            // The head's callback pauses the list and drops the head; the list is unpaused later.
            data = new byte[4];
            done = false;
            list.InsertAtEnd(Read(1, a => { list.IsPaused = true; return 1; }));
            list.InsertAtEnd(new InterfaceRequest { command = 3, slave = 1, address1 = 4, quantity1 = 2, data1 = data, onfinish = a => { done = true; return 0; } });
            Assert.True(Pump.Until(() => list.IsPaused, 2000));
            list.IsPaused = false;
            Assert.True(Pump.Until(() => done, 2000));
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, data);
        }
    }

    [Fact]
    public void OnfinishMayRemoveItsOwnRequestOrClearTheList()
    {
        for (int i = 0; i < ModWinsCard.Tag.Length; i++)
            ModWinsCard.Tag[i] = (byte)i;
        using (InterfaceRequestList list = new InterfaceRequestList(new NFC_Interface("reader")))
        {
            InterfaceRequest own = null;
            own = Read(1, a => { list.RemoveRequest(own); return 0; });
            byte[] data = new byte[4];
            bool cleared = false;
            list.InsertAtEnd(own);
            list.InsertAtEnd(new InterfaceRequest { command = 3, slave = 1, address1 = 4, quantity1 = 2, data1 = data, onfinish = a => { list.ClearList(); cleared = true; return 0; } });

            Assert.True(Pump.Until(() => cleared, 2000));
            Assert.Equal(new byte[] { 16, 17, 18, 19 }, data);
            Assert.False(Pump.Until(() => list.SizeOfList() != 0, 100));
        }
    }
}
