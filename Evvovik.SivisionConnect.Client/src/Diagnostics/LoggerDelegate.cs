using System;
using System.Diagnostics;

namespace Evvovik.SivisionConnect.Client.Diagnostics
{
	/// <summary>
	/// Specifies a delegate, that handles logging/tracing output.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="traceLevel">The trace level.</param>
	/// <param name="formatMessage">The format message.</param>
	public delegate void LoggerDelegate(object sender, TraceLevel traceLevel, Func<string> formatMessage);
}
