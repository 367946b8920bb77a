namespace RalsaRo
{
	/// <summary>
	/// Possible commands supported by Pelbemex hardware
	/// </summary>
	public enum Interface_Commands
	{
		/// <summary>
		/// No command currently being executed
		/// </summary>
		MB_NONE = 0,

		/// <summary>
		/// Read Coil Status
		/// </summary>
		MB_RC = 0x01,

		/// <summary>
		/// Read Input Status
		/// </summary>
		MB_RI = 0x02,

		/// <summary>
		/// Read HoldingRegister
		/// </summary>
		MB_RD = 0x03,

		/// <summary>
		/// Read General Reference
		/// </summary>
		MB_RR = 0x04,

		/// <summary>
		/// Write Coil
		/// </summary>
		MB_WC = 0x05,

		/// <summary>
		/// Write Register
		/// </summary>
		MB_WR = 0x06,

		/// <summary>
		/// Write Multiple Coils
		/// </summary>
		MB_MC = 0x0F,

		/// <summary>
		/// Write Multiple Registers
		/// </summary>
		MB_MW = 0x10,

		/// <summary>
		/// Mask Write register
		/// </summary>
		MB_MK = 0x16,

		/// <summary>
		/// Read Write Registers
		/// </summary>
		MB_RW = 0x17,

		/// <summary>
		/// User Command
		/// </summary>
		MB_UC = 0x50,

		/// <summary>
		/// User Mask
		/// </summary>
		MB_UK = 0xAA
	}
}
