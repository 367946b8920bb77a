using System;
using RalsaRo;
using System.ComponentModel;

namespace RalsaRo
{
    /// <summary>
    /// Explicit values fix each status's integer value regardless of member order.
    /// </summary>
    public enum ChannelStatus
    {
        OK = 0,
        Error = 1,
        OverRange = 2,
        UnderRange = 3
    };

    /// <summary>
    /// This is an abstract class, upon which devices like the DuraLog4 root are built.
    /// Its purpose is to set standards for device properties and methods so that any 
    /// device that has a communications interface can be handled by applications like 
    /// DuraLink in a consistent manner.  
    /// 
    /// Since all devices which use these abstract classes will need to communicate
    /// over a device-specific communications interface (CommsInterface), that needs to
    /// be set in the derived class.  
    /// 
    /// At a minimum, a device needs to provide three basic methods:
    /// 
    ///     1.  Get(string : Name)
    ///     
    ///         Returns a generic object.  The contents of that object depend upon
    ///         the object in question, and need to be cast to the appropriate type
    ///         before being used.
    ///         
    ///     2.  Command(string: command, params object[] args)
    ///     
    ///         There are certain operations that need to be performed on a device, such
    ///         as setting the clock or deleting the log. Rather than have every command
    ///         have a dedicated method, a string command is used to set the desired
    ///         behavior.  The args array varies by command.
    ///     
    ///     3.  Process(Uint32: arg)
    ///     
    ///         In making any communications with the device that are more complex
    ///         that Get and Set operations, that complexity is handled through a  
    ///         a device-specific state transition process.  Which states are
    ///         needed depend upon the device.
    /// 
    /// </summary>
    public abstract class GenericModbusDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifier that IsType compares against.
        /// </summary>
        public string                   id;
        protected byte                  _SlaveAddress;
        protected InterfaceRequestList  _RequestList;
        /// <summary>
        /// Starts false. Derived classes set it, and DataValid reports it.
        /// </summary>
        protected bool                  data_valid;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null when no handler is subscribed, so it is checked before being
            // raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Basic abstract operations supported in all devices..
        
        // Get is for accessing stored data. If non-trivial communication
        // is required to receive it, DataValid() may be used to determine when
        // data is ready for retrieval.
        
        public abstract object     Get(string Name);
        
        // Command is for peforming specific actions, such as setting the clock,
        // or putting the device in a known state such as "waiting for start".
        // Real-time state changes can be monitored with this method.

        public abstract object     Command(string command, params object[] args);

        // Device control allows for a multiple-state process necessary to
        // get and store a group of byte values from the device in a single operation.

        protected abstract UInt32 Process(UInt32 arg);

        // Informational methods -- can applicaions ask the object what it is?  Is this particular
        // class or a derived class used for a particular purpose?

        public virtual bool       IsType(string id_to_check)
        {
            // Exact, case-sensitive match. String.Compare returns 0 for equal strings and also
            // when both are null.
            return (String.Compare(id, id_to_check) == 0);
        }

        /// <summary>
        /// Lets callers of Get tell whether data that needs a multi-step exchange has arrived yet.
        /// </summary>
        public virtual bool       DataValid()
        {
            return data_valid;
        }

        public virtual InterfaceRequestList RequestList()
        {
            // Returns the list instance held by the device, not a copy.
            return _RequestList;
        }
    }
}
