/// <summary>
/// Represents interfaces which will be invoked independently of the
/// main PelbemexComm / Modbus request interface and will run in the
/// background so that the program may continue along with the processing
/// </summary>
public delegate uint InterfaceRequestFunction(uint arg);
