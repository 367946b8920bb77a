using RalsaRo;

namespace Excelog.One
{
    /// <summary>
    /// A block of Excelog-One holding registers at one slave address, read in one request into
    /// _ReadData (LSB first per register) and decoded by the derived block. Writes use MB_MW
    /// only, so NFC_Interface could carry them too.
    /// </summary>
    public abstract class RegisterBlock
    {
        protected byte _SlaveAddress;
        protected InterfaceRequestList _RequestList;
        protected ushort _Address;

        protected byte[] _ReadData;
        protected byte[] _WriteData;

        protected RegisterBlock(byte SlaveAddress, InterfaceRequestList RequestList, ushort Address, int MemorySize)
        {
            _SlaveAddress = SlaveAddress;
            _RequestList = RequestList;
            _Address = Address;
            _ReadData = new byte[MemorySize];
            _WriteData = new byte[MemorySize];
        }

        /// <summary>
        /// Queues one read of the whole block. Its completion handler decodes the registers when
        /// the read succeeded, then calls finish and returns finish's result, so a failed read is
        /// retried as the list does.
        /// </summary>
        public void SetupRead(InterfaceRequestFunction finish)
        {
            InterfaceRequest req = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_RD,
                slave = _SlaveAddress,
                address1 = _Address,
                data1 = _ReadData,
                index1 = 0,
                quantity1 = (ushort)(_ReadData.Length / 2),
                onfinish = delegate (uint arg)
                {
                    if (_RequestList.FailCount() == 0)
                    {
                        Decode();
                    }
                    return finish(arg);
                },
                repeat = false,
                attempt = 0
            };
            _RequestList.InsertAtEnd(req);
        }

        /// <summary>
        /// Writes Quantity registers from _WriteData at Index to Address. Like the Excelog 6's
        /// writes it goes in with InsertNext, ahead of the queued polling reads.
        /// </summary>
        protected void QueueWrite(ushort Address, int Index, int Quantity, InterfaceRequestFunction finish)
        {
            InterfaceRequest req = new InterfaceRequest
            {
                command = (byte)Interface_Commands.MB_MW,
                slave = _SlaveAddress,
                address2 = Address,
                data2 = _WriteData,
                index2 = (ushort)Index,
                quantity2 = (ushort)Quantity,
                onfinish = finish,
                repeat = false,
                attempt = 0
            };
            _RequestList.InsertNext(req);
        }

        /// <summary>
        /// Stores a 16-bit value in _WriteData, LSB first.
        /// </summary>
        protected void Store(int Index, ushort value)
        {
            System.BitConverter.GetBytes(value).CopyTo(_WriteData, Index);
        }

        protected abstract void Decode();
    }
}
