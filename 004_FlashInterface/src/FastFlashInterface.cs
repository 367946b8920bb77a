/*
 * Defines a contract for block flash reads and writes that finish through a callback carrying
 * bytes, a status and a count, with progress observable through property change notifications.
 */
namespace FlashInterface {
    using System;
    using RalsaRo;
    using System.ComponentModel;
    public class FastFlashEventArgs : EventArgs {
        public Interface_Status Status { get; set; }
        public int Count { get; set; }
    }
    public delegate void FastFlashReadComplete(byte[] Data, FastFlashEventArgs Args);

    public interface IFastFlash : INotifyPropertyChanged {


        void SetupFastFlashRead (int StartAddress, int Size, FastFlashReadComplete finish);
        /// <summary>
        /// Writes report completion through the same delegate type as reads.
        /// </summary>
        void SetupFastFlashWrite (Byte[] Data, int StartAddress, int Size, FastFlashReadComplete finish);
        void SetWindow (int StartAddress, int Size, bool Wrap);
        void Abort ();
        float Progress { get; }
    }
}
