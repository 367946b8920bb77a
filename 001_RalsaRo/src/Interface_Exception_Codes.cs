namespace RalsaRo
{
	/// <summary>
	/// Possible exceptions in the Pelbemex MODBUS interaction
	/// </summary>
	public enum Interface_Exception_Codes
	{
		/// <summary>
		/// Signifies no exception occurred
		/// </summary>
		NoException = 0,

		/// <summary>
		/// The function called in the Pelbemex device did not match the function requested
		/// </summary>
		IllegalFunction = 1,

		/// <summary>
		/// Pelbemex device fault - possibly a transmission fault
		/// </summary>
		IllegalDataAddress = 2,

		/// <summary>
		/// Pelbemex device fault - possibly a transmission fault
		/// </summary>
		IllegalDataValue = 3,

		/// <summary>
		/// Pelbemex device fault - possibly hardware fault with the Pelbemex device
		/// </summary>
		SlaveFailure = 4
	}
}
