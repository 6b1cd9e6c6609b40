using System;
using System.Diagnostics;

namespace Evvovik.DentalUnitControl.CanoIP
{
	/// <summary>
	/// An event of the application kept for display (see ApplicationEvent): who raised it, its
	/// kind, when, its state and text.
	/// </summary>
	public interface IApplicationEvent
	{
		object Sender { get; }

		EventLogEntryType EventType { get; }

		DateTime TimeStamp { get; }

		object State { get; }

		string Message { get; }

		object Tag { get; }
	}
}
