namespace RalsaRo
{
	/// <summary>
	/// The various states available for the high level MODBUS request driver
	/// </summary>
	public enum Interface_Status
	{
		/// <summary>
		/// The sender is available for processing a command
		/// </summary>
		StatusIdle = 0,
		/// <summary>
		/// The request is currently in the middle of processing a command
		/// </summary>
		StatusBusy,
		/// <summary>
		/// The command has successfully completed and new instructions were
		/// sent accordingly. This typically happens in a status flag when 
		/// operating in ASCII mode.
		/// </summary>
		StatusOK,
		/// <summary>
		/// An error has occurred in the request. The timeout indicates communication
		/// failure, likely due to some physical issue, or misconfigured interface.
		/// </summary>
		StatusTimeout,
		/// <summary>
		/// The reply did not match the request: another slave or function, or the request echoed
		/// back.
		/// </summary>
		StatusMismatch,
		/// <summary>
		/// Inconsistent transmission occured between the host and it's requests and Pelbemex's responses
		/// </summary>
		StatusCRCError,
		/// <summary>
		/// Raised when the Pelbemex returns something from an exception
		/// </summary>
		StatusException,
		/// <summary>
		/// The interface returned a code that none of the states above stands for.
		/// </summary>
		StatusUnknown,
		/// <summary>
		/// Host has aborted the request
		/// </summary>
		StatusAborted
	}
}
