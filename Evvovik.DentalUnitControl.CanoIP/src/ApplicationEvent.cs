/*
 * ApplicationEvent records one event's sender, severity, state, message, tag and time, filling in
 * a UTC time and a message derived from the state when they are not given. ToString renders it as
 * one semicolon-separated line. The extension methods run work on an ObservableCollection of
 * events while holding a lock on that collection instance. RemoveSynchronized and
 * ClearSynchronized both go through Synchronized, so they serialise only against other code that
 * locks the same collection object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Evvovik.DentalUnitControl.CanoIP
{
	[Serializable]
	public class ApplicationEvent : IApplicationEvent
	{
		public ApplicationEvent(object sender,
								EventLogEntryType eventType,
								object state,
								string message = default(string),
								object tag = default(object),
								DateTime? timeStamp = default(DateTime?))
		{
			this.Sender = sender;
			this.EventType = eventType;
			// A missing timestamp becomes the current UTC time; ToString prints it without
			// converting to local time.
			this.TimeStamp = (timeStamp.HasValue ? timeStamp.Value : DateTime.UtcNow);
			this.State = state;
			// Only a null message is replaced: it falls back to State.ToString(), or to an empty
			// string when State is also null; an explicit empty message stays empty.
			this.Message = (message ?? (((this.State != null) ? this.State.ToString() : String.Empty)));
			this.Tag = tag;
		}

		public object Sender
		{
			get;
			internal set;
		}


		public EventLogEntryType EventType
		{
			get;
			internal set;
		}


		public DateTime TimeStamp
		{
			get;
			internal set;
		}


		public object State
		{
			get;
			internal set;
		}


		public string Message
		{
			get;
			internal set;
		}


		public object Tag
		{
			get;
			internal set;
		}

		/// <summary>
		/// Prints the timestamp with milliseconds, then the event type and message separated by
		/// semicolons, with the tag in square brackets; a null tag gives empty brackets "[]".
		/// </summary>
		public override String ToString()
		{
			// "HH" is the 24-hour clock, so 13:05 and 01:05 print differently.
			return String.Format("{0:dd.MM.yyyy HH:mm:ss.fff};{1};{2}[{3}]", this.TimeStamp, this.EventType, this.Message, ((this.Tag != null) ? this.Tag.ToString() : String.Empty));
		}
	}


	/// <summary>
	/// Erweiterungen um die Verwendung von <see cref="INotifyApplicationEvent"/> zu vereinfachen.
	/// </summary>
	public static class INotifyApplicationEventExtensions
	{
		#region Statische Methoden

		/// <summary>
		/// Führt die angegeben Aktion auf der Liste threadsicher aus.
		/// </summary>
		/// <param name="this">Die zu bearbeitende Liste.</param>
		/// <param name="action">Action, die mit der zu bearbeitenden Liste ausgeführt wird.</param>
		/// <exception cref="System.ArgumentNullException">Wenn action == null ist.</exception>
		public static void Synchronized(this ObservableCollection<IApplicationEvent> @this, Action<ObservableCollection<IApplicationEvent>> action)
		{
			// A null collection is silently ignored, while a null action still throws.
			if (Object.ReferenceEquals(@this, null))
			{
				return;
			}

			if (Object.ReferenceEquals(action, null))
			{
				throw new ArgumentNullException("action");
			}

			lock (@this)
			{
				action(@this);
			}
		}


		public static void RemoveSynchronized(this ObservableCollection<IApplicationEvent> @this,
											  Predicate<IApplicationEvent> predicate)
		{
			if (Object.ReferenceEquals(@this, null))
			{
				return;
			}

			if (Object.ReferenceEquals(predicate, null))
			{
				throw new ArgumentNullException("predicate");
			}

			@this.Synchronized(
				events => {
					// Matches are copied into an array first, because removing items while
					// enumerating the collection would throw; with two matching events out of
					// three, Remove runs twice and one remains.
					IApplicationEvent[] deletions = events.Where(@event => predicate(@event)).ToArray();

					foreach (IApplicationEvent deletion in deletions)
					{
						events.Remove(deletion);
					}
				});
		}


		public static void ClearSynchronized(this ObservableCollection<IApplicationEvent> @this)
		{
			// A null collection has no effect, because Synchronized returns early.
			@this.Synchronized(events => events.Clear());
		}
		#endregion
	}
}
