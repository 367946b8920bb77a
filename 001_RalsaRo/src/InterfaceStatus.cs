namespace RalsaRo
{
	/// <summary>
	/// State of the exchange in flight, written by the interface and read by the request list.
	/// </summary>
	public class InterfaceStatus
	{
		public Interface_Modes mode = Interface_Modes.M_MB_IDLE;
		public Interface_Commands command = Interface_Commands.MB_NONE;
		public Interface_Returns return_code = Interface_Returns.R_MB_INIT;
		public Interface_Exception_Codes exception_code = Interface_Exception_Codes.NoException;
	}
}
