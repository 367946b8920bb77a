using System;

namespace RalsaRo
{
	/// <summary>
	/// Base of every interface that InterfaceRequestList drives (Modbus, Modbus2, NFC_Interface).
	/// The list reads the mode and return code of the exchange in flight through the getters
	/// below and sends the head of the list with SendRequest.
	/// </summary>
	public abstract class PelbemexInterface : IDisposable
	{
		/// <summary>
		/// Created here, so a derived constructor that does not create one still has it. It starts
		/// in M_MB_IDLE with R_MB_INIT: nothing sent yet.
		/// </summary>
		protected InterfaceStatus status = new InterfaceStatus();

		public abstract void SendRequest(InterfaceRequest request);

		public abstract void Dispose();

		public Interface_Modes GetMode()
		{
			return status.mode;
		}

		public Interface_Returns GetStatus()
		{
			return status.return_code;
		}

		public Interface_Exception_Codes GetExceptionCode()
		{
			return status.exception_code;
		}

		/// <summary>
		/// Called by the list when a request goes into an empty list: nothing has been sent for it
		/// yet.
		/// </summary>
		public void ResetStatus()
		{
			status.return_code = Interface_Returns.R_MB_INIT;
			status.exception_code = Interface_Exception_Codes.NoException;
		}
	}
}
