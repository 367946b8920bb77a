namespace RalsaRo
{
	/// <summary>
	/// Possible return codes available from the interface status object
	/// </summary>
	public enum Interface_Returns
	{
		/// <summary>
		/// Code is always returned unless an error or timeout has occured
		/// </summary>
		R_MB_INIT = 0,
		/// <summary>
		/// Successful Operation or command
		/// </summary>
		R_MB_OK = 0x10,
		/// <summary>
		/// Timeout has occured -- meaning a transaction took too long to either launch,
		/// or for Pelbemex to return from the request. This is typically due to a communication failure
		/// </summary>
		R_MB_TO = 0x20,
		/// <summary>
		/// ID mismatch -- meaning the command could not be handled because an
		/// exception at the hardware had occured.
		/// </summary>
		R_MB_MM = 0x30,
		/// <summary>
		/// The number of bytes in the transmission are not consistend with Pelbemex's
		/// internal calculations -- this will rarely or never happen with the driver classes.
		/// </summary>
		R_MB_CRC = 0x40,
		/// <summary>
		/// Illegal function in command
		/// </summary>
		R_MB_EX = 0x50
	}
}
