using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;

namespace RalsaRo
{
    /************** InterfaceRequest class *************/
    /// <summary>
    /// A collection of variables, available to the user, to define Modbus requests in a linked list
    /// </summary>
    public class InterfaceRequest
    {
        public InterfaceRequest next;
        public byte command;                            // Modbus funciton to send
        public byte slave;                              // Slave address
        /// <summary>
        /// Counts consecutive failures of this request. Process resets it to 0 on success and
        /// raises it by one per failure, up to 10.
        /// </summary>
        public byte attempt;                            // Processing attempt
        public ushort address1, address2;               // Register address
        public byte[] data1, data2;                     // Data for write operations
        public ushort index1, index2;                   // Index into raw data array (not used by interface)
        public ushort quantity1, quantity2;             // Number of registers to be read or written
        /// <summary>
        /// Process calls this with 0 after every reply, good or bad. A nonzero return removes the
        /// request.
        /// </summary>
        public InterfaceRequestFunction onfinish;       // Call-back function
        /// <summary>
        /// When true, a successful request is requeued at the back with attempt 0 instead of being
        /// removed.
        /// </summary>
        public bool repeat;
        /// <summary>
        /// Constructor to create a Modbus request to send from list
        /// </summary>
        public InterfaceRequest()
        {
            next = null;
            command = 0;
            slave = 0;
            attempt = 0;
            address1 = 0;
            address2 = 0;
            data1 = null;
            data2 = null;
            index1 = 0;
            index2 = 0;
            quantity1 = 0;
            quantity2 = 0;
            onfinish = null;
            repeat = false;
        }
        /// <summary>
        /// Create a modbus request based on existing interface request (for copy ctor)
        /// </summary>
        /// <param name="request">An existing request to copy from</param>
        public InterfaceRequest(InterfaceRequest request)
        {
            // next is cleared so the copy is not linked into the old chain. data1 and data2 are
            // array references, so the copy shares those arrays with the original.
            next = null;
            command = request.command;
            slave = request.slave;
            attempt = request.attempt;
            address1 = request.address1;
            address2 = request.address2;
            data1 = request.data1;
            data2 = request.data2;
            index1 = request.index1;
            index2 = request.index2;
            quantity1 = request.quantity1;
            quantity2 = request.quantity2;
            onfinish = request.onfinish;
            repeat = request.repeat;
        }
    }
    /************** InterfaceDiagnostics class *************/
    public class InterfaceDiagnostics : INotifyPropertyChanged
    {
        private int goodCommCount;                      // Good Communication Counter
        private int badCommCount;                       // Bad Communication Counter
        private int badInARowCount;                     // Bad in a row counter
        private int badInARowMax;                       // Longest string of bad communications
        private int timeoutCount;                       // Timeout Counter
        private int exceptionCount;                     // Exception return from Modbus Request Counter
        private int illegalFunctionCount;               // Exception 1
        private int illegalDataAddressCount;            // Exception 2
        private int illegalDataValueCount;              // Exception 3
        private int slaveFailureCount;                  // Exception 4
        private int cRCMismatchCount;                   // And non-spacific errors
        private int replyMismatchCount;
        private int unknownErrorCount;

        #region Public Accessors

        /// <summary>
        /// Each setter raises PropertyChanged, so every ++ in Process notifies listeners once, on
        /// the thread running Process.
        /// </summary>
        public int GoodCommCount
        {
            get { return goodCommCount; }
            set { goodCommCount = value; RaisePropertyChanged("GoodCommCount"); }
        }
        public int BadCommCount
        {
            get { return badCommCount; }
            set { badCommCount = value; RaisePropertyChanged("BadCommCount"); }
        }
        public int BadInARowCount
        {
            get { return badInARowCount; }
            set { badInARowCount = value; RaisePropertyChanged("BadInARowCount"); }
        }
        public int BadInARowMax
        {
            get { return badInARowMax; }
            set { badInARowMax = value; RaisePropertyChanged("BadInARowMax"); }
        }
        public int TimeoutCount
        {
            get { return timeoutCount; }
            set { timeoutCount = value; RaisePropertyChanged("TimeoutCount"); }
        }
        public int ExceptionCount
        {
            get { return exceptionCount; }
            set { exceptionCount = value; RaisePropertyChanged("ExceptionCount"); }
        }
        public int IllegalFunctionCount
        {
            get { return illegalFunctionCount; }
            set { illegalFunctionCount = value; RaisePropertyChanged("IllegalFunctionCount"); }
        }
        public int IllegalDataAddressCount
        {
            get { return illegalDataAddressCount; }
            set { illegalDataAddressCount = value; RaisePropertyChanged("IllegalDataAddressCount"); }
        }
        public int IllegalDataValueCount
        {
            get { return illegalDataValueCount; }
            set { illegalDataValueCount = value; RaisePropertyChanged("IllegalDataValueCount"); }
        }
        public int SlaveFailureCount
        {
            get { return slaveFailureCount; }
            set { slaveFailureCount = value; RaisePropertyChanged("SlaveFailureCount"); }
        }
        public int CRCMismatchCount
        {
            get { return cRCMismatchCount; }
            set { cRCMismatchCount = value; RaisePropertyChanged("CRCMismatchCount"); }
        }
        public int ReplyMismatchCount
        {
            get { return replyMismatchCount; }
            set { replyMismatchCount = value; RaisePropertyChanged("ReplyMismatchCount"); }
        }
        public int UnknownErrorCount
        {
            get { return unknownErrorCount; }
            set { unknownErrorCount = value; RaisePropertyChanged("UnknownErrorCount"); }
        }

        #endregion

        // Constructor
        public InterfaceDiagnostics()
        {
            Reset(); // set all variables to default 0
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null) // check if there is something listening to the event
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        public void Reset()
        {
            GoodCommCount = 0;
            BadCommCount = 0;
            BadInARowCount = 0;
            BadInARowMax = 0;
            TimeoutCount = 0;
            CRCMismatchCount = 0;
            ReplyMismatchCount = 0;
            ExceptionCount = 0;
            IllegalFunctionCount = 0;
            IllegalDataAddressCount = 0;
            IllegalDataValueCount = 0;
            SlaveFailureCount = 0;
            UnknownErrorCount = 0;
        }
    } // InterfaceDiagnostics Class
    /************** InterfaceRequestList Class **************/
    public class InterfaceRequestList : IDisposable
    {
        protected InterfaceRequest _FirstRequest;
        // The request last handed to the interface: the status it leaves is that request's outcome.
        protected InterfaceRequest _SentRequest;
        protected PelbemexInterface _pelbemex_interface;
        public InterfaceDiagnostics Diagnostics;
        protected bool _IsPaused = false;
        public Boolean IsPaused
        {
            get { return _IsPaused; }
            set { _IsPaused = value; }
        }
        protected Boolean _Finishing;
        #region CTORS
        public InterfaceRequestList(PelbemexInterface pelbemex_interface)
        {
            _FirstRequest = null;
            _pelbemex_interface = pelbemex_interface;
            Diagnostics = new InterfaceDiagnostics();
            Diagnostics.Reset();
            if (dispatcherTimer == null)
            {
                // DispatcherTimer ticks on the dispatcher of the thread that builds this list, so
                // Process touches the list on that thread. That thread needs a running dispatcher
                // or ticks never fire.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);
            }
            // Initialize the timer
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10); // days, hours, minutes, seconds, milliseconds
            dispatcherTimer.Start(); // FIRE IT UP

        }
        #endregion
        #region Events
        private void dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            Process();
        }
        private DispatcherTimer dispatcherTimer;
        #endregion
        #region Handle request linked list
        /// <summary>
        /// Tack a request onto the end of the list
        /// </summary>
        /// <param name="request">Request to tack on the end of the list</param>
        public void InsertAtEnd(InterfaceRequest request)
        {
            request.next = null;
            // On an empty list no exchange is in flight, so the interface status is reset before
            // the new request becomes the head.
            if (_FirstRequest == null)
            {
                _FirstRequest = request;
                _pelbemex_interface.ResetStatus();
            }
            else
            {
                InterfaceRequest current_request = _FirstRequest;
                while (current_request.next != null)
                {
                    current_request = current_request.next;
                }
                current_request.next = request; // link last one to new request
            }
            // Queuing always unpauses the list, and this includes the requeues done inside
            // Process.
            IsPaused = false;
        }
        /// <summary>
        /// Put a request at the very front of the list
        /// </summary>
        /// <param name="request">Request to put at the front of the list</param>
        public void InsertNext(InterfaceRequest request)
        {
            if (_FirstRequest == null)
            {
                request.next = null;
                _FirstRequest = request;
                _pelbemex_interface.ResetStatus();
            }
            else
            {
                // The new request goes second, behind the head, not before it. The head may
                // already be on the wire, and the next status Process reads is credited to the
                // head.
                request.next = _FirstRequest.next;
                _FirstRequest.next = request;
            }
            IsPaused = false;
        }
        /// <summary>
        /// Remove a particular request from the linked list
        /// </summary>
        /// <param name="request">Request to remove from linked list</param>
        public void RemoveRequest(InterfaceRequest request)
        {
            if (_FirstRequest == null)
            {
                return;
            }
            // Matches by reference, not by contents. Only the first occurrence is unlinked, and a
            // request not in the list is ignored.
            if (_FirstRequest == request)
            {
                _FirstRequest = _FirstRequest.next;
                return;
            }
            InterfaceRequest current_request = _FirstRequest;
            while (current_request.next != null)
            {
                if (current_request.next == request)
                {
                    current_request.next = current_request.next.next;
                    return;
                }
                current_request = current_request.next;
            }
        }
        public void RemoveSlave(byte slave_to_remove)
        {
            // An empty list must return here because the do/while reads current before testing it.
            if (_FirstRequest == null)
            {
                return;
            }
            InterfaceRequest current = _FirstRequest;
            InterfaceRequest previous = null;
            do
            {
                // previous only moves forward on kept nodes, so a run of consecutive matching
                // requests is fully unlinked.
                if (current.slave == slave_to_remove)
                {
                    if (previous == null)
                    {
                        _FirstRequest = current.next;
                    }
                    else
                    {
                        previous.next = current.next;
                    }
                    current = current.next;
                }
                else
                {
                    previous = current;
                    current = current.next;
                }
            } while (current != null);
        }
        #endregion
        #region Exectute the linked list
        /// <summary>
        /// Iteratively called function to continually process linked list
        /// </summary>
        public void Process()
        {
            if (_Finishing)
            {
                return;
            }
            if (IsPaused)
            {
                return;
            }
            if (_FirstRequest == null)
            {
                return;
            }
            // The list acts only while the interface rests in IDLE between exchanges; in any other
            // mode an exchange is under way.
            if (_pelbemex_interface.GetMode() == Interface_Modes.M_MB_IDLE)
            {
                // R_MB_INIT means nothing has been sent for the head yet, so send it and wait for
                // a later tick. Every other status is taken as the finished outcome of the head's
                // exchange.
                if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_INIT)
                {
                    if (!IsPaused)
                    {
                        _SentRequest = _FirstRequest;
                        _pelbemex_interface.SendRequest(_FirstRequest);
                    }
                    return;
                }
                // A status left by a request that has since left the head (removed, cleared, or
                // dropped while the list was paused) is not the outcome of this head, which has not
                // been sent: it is cleared, so that the head is sent on the next tick.
                if (_SentRequest != _FirstRequest)
                {
                    _pelbemex_interface.ResetStatus();
                    return;
                }
                if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_OK) // status, not return val
                {
                    Diagnostics.GoodCommCount++;
                    Diagnostics.BadInARowCount = 0;
                    _FirstRequest.attempt = 0;
                }
                else
                {
                    Diagnostics.BadCommCount++;
                    Diagnostics.BadInARowCount++;
                    // Capped at 10 so the byte never wraps round to 0, which the branches below
                    // would read as success. Example: failures 1 to 10 give attempt 1 to 10, and
                    // the 11th failure leaves it at 10.
                    if (_FirstRequest.attempt < 10)
                    {
                        _FirstRequest.attempt++;
                    }
                    // Example: fail, fail, OK, fail, fail, fail leaves BadInARowCount at 3 and
                    // BadInARowMax at 3.
                    if (Diagnostics.BadInARowCount > Diagnostics.BadInARowMax)
                    {
                        Diagnostics.BadInARowMax = Diagnostics.BadInARowCount;
                    }
                    // error returned
                    if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_TO) // timeout
                    {
                        Diagnostics.TimeoutCount++;
                    }
                    else if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_MM) // mismatched reply
                    {
                        Diagnostics.ReplyMismatchCount++;
                    }
                    else if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_CRC) // CRC mismatch
                    {
                        Diagnostics.CRCMismatchCount++;
                    }
                    else if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_EX) // exception return
                    {
                        // Exception codes other than these four are counted only in
                        // ExceptionCount.
                        Diagnostics.ExceptionCount++;
                        Interface_Exception_Codes exc = _pelbemex_interface.GetExceptionCode();
                        if (exc == Interface_Exception_Codes.IllegalFunction)
                        {
                            Diagnostics.IllegalFunctionCount++;
                        }
                        else if (exc == Interface_Exception_Codes.IllegalDataAddress)
                        {
                            Diagnostics.IllegalDataAddressCount++;
                        }
                        else if (exc == Interface_Exception_Codes.IllegalDataValue)
                        {
                            Diagnostics.IllegalDataValueCount++;
                        }
                        else if (exc == Interface_Exception_Codes.SlaveFailure)
                        {
                            Diagnostics.SlaveFailureCount++;
                        }
                    }
                    else // any status return other than ok or error
                    {
                        Diagnostics.UnknownErrorCount++;
                    }
                }
                uint onfinish_return = 0;
                if (_FirstRequest.onfinish != null)
                {
                    // _Finishing blocks Process while the callback runs, so a tick that fires
                    // during the callback (for example when it pumps the dispatcher) cannot send
                    // or finish the head a second time. The head is still first here, so the
                    // callback can read Status() and FailCount() for it, with attempt already
                    // updated for this reply.
                    _Finishing = true;
                    onfinish_return = _FirstRequest.onfinish(0);
                    _Finishing = false;
                    // The callback may have removed the head itself or cleared the list: it is
                    // then done with.
                    if (_FirstRequest != _SentRequest)
                    {
                        return;
                    }
                }
                // A nonzero return from onfinish drops the request whatever the outcome. Otherwise
                // only a successful non-repeating request is removed; a failed one is always
                // requeued by a branch below, since a failure leaves attempt at 1 or more.
                if ((onfinish_return != 0) || (!_FirstRequest.repeat && _pelbemex_interface.GetStatus() == Interface_Returns.R_MB_OK))
                {
                    RemoveRequest(_FirstRequest);
                }
                else if (_FirstRequest.attempt == 1)
                {
                    InterfaceRequest new_request = new InterfaceRequest(_FirstRequest);
                    // copy 1st request instance
                    InsertNext(new_request); // put copy at the first position of queue, fire right away
                    RemoveRequest(_FirstRequest); // now remove original request
                }
                else if (_FirstRequest.attempt > 1)
                {
                    InterfaceRequest new_request = new InterfaceRequest(_FirstRequest);
                    // copy 1st request instance
                    InsertAtEnd(new_request); // put copy at the end of queue, fire at end
                    RemoveRequest(_FirstRequest); // now remove original request
                } else if (_FirstRequest.repeat) 
                {
                    InterfaceRequest new_request = new InterfaceRequest(_FirstRequest); 
                    new_request.attempt = 0;
                    InsertAtEnd(new_request);
                    RemoveRequest(_FirstRequest);
                }
                else // failed
                {
                    // Remove, not going to fire again
                    RemoveRequest(_FirstRequest);
                }
                // Send the new head in this same tick instead of waiting up to one more timer
                // interval.
                if (_FirstRequest != null && !IsPaused)
                {
                    _SentRequest = _FirstRequest;
                    _pelbemex_interface.SendRequest(_FirstRequest);
                }
            }
        }
        #endregion
        #region Miscellaneous List Stuff
        /// <summary>
        /// Returns number of requests in the linked list
        /// </summary>
        /// <returns></returns>
        public int SizeOfList()
        {
            if (_FirstRequest == null)
            {
                return 0;
            }
            InterfaceRequest current_request = _FirstRequest;
            int count = 1;
            while (current_request.next != null)
            {
                count++;
                current_request = current_request.next;
            }
            return (count);
        }
        /// <summary>
        /// Creates a comma separated parsable string to represent list, for log
        /// </summary>
        /// <returns></returns>
        public string PrintList()
        {
            if (_FirstRequest == null)
            {
                return ("No requests");
            }
            InterfaceRequest current_request = _FirstRequest;
            int count = 0;
            // Row index 0 is the head. Each row ends with a comma after its eighth value.
            string str = "Index,Command,Slave,Attempt,Address1,Quantity1,Address2,Quantity2" + Environment.NewLine;
            while (true)
            {
                str +=
                    String.Format("{0:D},{1:D},{2:D},{3:D},{4:D},{5:D},{6:D},{7:D},",
                    count, current_request.command, current_request.slave, current_request.attempt, current_request.address1, current_request.quantity1, current_request.address2, current_request.quantity2);
                str += Environment.NewLine;
                if (current_request.next == null)
                {
                    break;
                }
                current_request = current_request.next;
                count++;
            }
            return (str);
        }
        /// <summary>
        /// Clears the linked list
        /// </summary>
        public void ClearList()
        {
            if (_FirstRequest == null)
            {
                return;
            }
            // Walks the head forward until it is null. The unlinked nodes keep their next links,
            // and the interface status is not reset here.
            while (true)
            {
                _FirstRequest = _FirstRequest.next;
                if (_FirstRequest == null)
                {
                    break;
                }
            }
            return;
        }
        /// <summary>
        /// Get status of pelbemex interface (busy, not busy, replied OK, timeout, exception) for front request
        /// </summary>
        /// <returns></returns>
        public Interface_Status Status()
        {
            // Outside IDLE mode the interface is reported busy whatever its status.
            if (_pelbemex_interface.GetMode() != Interface_Modes.M_MB_IDLE)
            {
                return (Interface_Status.StatusBusy);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_INIT)
            {
                return (Interface_Status.StatusIdle);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_OK)
            {
                return (Interface_Status.StatusOK);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_TO)
            {
                return (Interface_Status.StatusTimeout);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_MM)
            {
                return (Interface_Status.StatusMismatch);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_CRC)
            {
                return (Interface_Status.StatusCRCError);
            }
            if (_pelbemex_interface.GetStatus() == Interface_Returns.R_MB_EX)
            {
                return (Interface_Status.StatusException);
            }
            return (Interface_Status.StatusUnknown);
        }
        /// <summary>
        /// Returns number of failures for front request
        /// </summary>
        /// <returns></returns>
        public int FailCount()
        {
            // Throws NullReferenceException when the list is empty.
            return (_FirstRequest.attempt);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClearList();
                    dispatcherTimer.Stop();
                    dispatcherTimer.Tick -= dispatcherTimer_Tick;
                }
                // The list disposes the interface given to its constructor, so the caller must not
                // dispose or reuse that interface afterwards.
                if (_pelbemex_interface != null)
                {
                    _pelbemex_interface.Dispose();
                    _pelbemex_interface = null;
                }
                disposedValue = true;
            }
        }
        ~InterfaceRequestList()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
