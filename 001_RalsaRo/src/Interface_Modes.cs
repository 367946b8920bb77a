namespace RalsaRo
{
	/// <summary>
	/// Various modes of Pelbemex operation
	/// </summary>
	public enum Interface_Modes
	{
		/// <summary>
		/// Not in MODBUS mode - default startup state
		/// </summary>
		M_MB_IDLE = 0,
		/// <summary>
		/// Will only returned if an error has happened
		/// </summary>
		M_MB_INIT = 1,
		/// <summary>
		/// Will only returned if an error has happened - should only occur in serial mode
		/// </summary>
		M_MB_TX = 2,
		/// <summary>
		/// Transmission was successful and we are awaiting a response
		/// </summary>
		M_MB_WAIT = 3,
		/// <summary>
		/// Will only returned if an error has happened - should only occur in serial mode
		/// </summary>
		M_MB_RX = 4,
		/// <summary>
		/// Programming the hardware or executing a command
		/// </summary>
		M_MB_PRO = 5,
		/// <summary>
		/// Request sent to Pelbemex hardware
		/// </summary>
		M_MB_SF = 6
	}
}
