using System;

namespace Ixvalin.Networking
{
	/// <summary>
	/// Obsolete without the error flag, so it still compiles with warnings. Waiting is 0, so a
	/// fresh field starts in it.
	/// </summary>
	[Obsolete]
	public enum DownloadState
	{
		/// <summary>
		/// Download is empty or waiting to be run. 
		/// </summary>
		Waiting,

		/// <summary>
		/// Download updating.
		/// </summary>
		Running,

		/// <summary>
		/// The task has been suspended temporarily. 
		/// </summary>
		Paused,

		/// <summary>
		/// The value of AsyncCompleted or Completed is true, which indicates the task is completed. 
		/// </summary>
		AsyncCompleted,

		/// <summary>
		/// The value of AsyncCompleted or Completed is true, which indicates the task is completed. 
		/// </summary>
		Completed,

		/// <summary>
		/// The task has been cancelled.
		/// </summary>
		Cancelled,

		/// <summary>
		/// Error.
		/// </summary>
		Error
	}
}
