using System;

namespace Evvovik.SivisionConnect.Management
{
	/// <summary>
	/// Enumeration of log levels.
	/// </summary>
	[Serializable]
	public enum LogLevel
	{
		/// <summary>
		/// No log level.
		/// </summary>
		Off = 0,

		/// <summary>
		/// Error log level.
		/// </summary>
		Error = 1,

		/// <summary>
		/// Warning log level.
		/// </summary>
		Warning = 2,

		/// <summary>
		/// Info log level.
		/// </summary>
		Info = 3,

		/// <summary>
		/// Verbose log level.
		/// </summary>
		Verbose = 4,
	}
}
