/*
 * Defines status codes reported while reading a file system, the type codes held in each entry's
 * first word, and the callback that delivers the result.
 */
namespace NanoFileSystem
{
	#region Enumerator
	public enum NanoFileSystemUploadStatus
	{
		Idle    = 0,
		Reading = 1,
		Complete = 2,
		/// <summary>
		/// Negative values are failures; zero and positive values are progress states.
		/// </summary>
		CommunicationsError = -1,
		RootError = -2,
		Timeout = -3,
		Aborted = -4
	}


	public enum NanoFileSystemFileType
	{
		NANO_FS_FILE_EMPTY		= 0xffff,
		NANO_FS_FILE_INVALID	= 0x0000,
		NANO_FS_FILE_ROOT		= 0x0001,
		NANO_FS_FILE_DIRECTORY	= 0x0002,
		NANO_FS_FILE_LOGv1		= 0x0003,
		NANO_FS_FILE_BATTv1     = 0x0004,
		NANO_FS_FILE_LOGv2      = 0x0005,
		NANO_FS_FILE_CALv1      = 0x0006
	}
	#endregion

	#region Delegate
	public delegate void NanoFileSystemFinish(NanoFileSystemRecoveredFileSystem file_system, NanoFileSystemEventArgs e);
	#endregion

}
