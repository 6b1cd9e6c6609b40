/*
 * Drives a firmware image write to a USB HID bootloader device, one 8-byte packet per output
 * report, and raises progress, completion and failure events. WriteImageAsync stores the image and
 * runs PushPackets, which sends packets until one of them expects responses. OnInputReportReceived
 * passes each response to the loader and calls PushPackets again once all have arrived. A cancel
 * flag is checked on either path and ends in the failure event. HandleException rewinds the loader
 * and counters so that a handler can request a retry.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Bootloader;
using Evvovik.Diagnostics;
using Evvovik.IO.Usb;
using Evvovik.IO.Usb.Hid;

namespace Evvovik.Camera.FendeVan
{
	public class FendeVanBootLoader : HumanInterfaceDevice
	{
		/// <summary>
		/// Shared by all instances; each entry passes `this` as its source.
		/// </summary>
		private static readonly IAppLog Log = AppLogManager.GetLogger(typeof(FendeVanBootLoader));
		public static readonly VidPid VidPid = "Vid_0927&Pid_ff00";

		/// <summary>
		/// Only WriteImageAsync locks it, so that checking and setting Image is one step; the first
		/// PushPackets batch also runs inside the lock.
		/// </summary>
		protected readonly object _SyncRoot = new object();

		public FendeVanBootLoader()
			: this(null)
		{
		}
		public FendeVanBootLoader(EventHandler connected)
		{
			AutoConnect = true;
			DeviceName = VidPid;

			if (connected != null)
			{
				Connected += connected;
			}

			// Connect runs on a thread-pool thread so the constructor returns at once; a failure
			// there is only logged.
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					Connect();
				}
				catch (Exception exc)
				{
					Log.WriteEntry(this, AppLogEntryType.Error, "Could not connect to device. Reason: " + exc);
				}
			});
		}

		#region Bootloader

		protected virtual Image Image
		{
			get;
			private set;
		}

		/// <summary>
		/// The setter wraps a non-null loader in a new Image and clears Image on null, so setting
		/// it to null is what ends a write.
		/// </summary>
		protected virtual Bootloader.Bootloader Loader
		{
			get { return Image == null ? null : Image.Loader; }
			private set { Image = value == null ? null : new Image(value); }
		}

		public virtual Boolean IsWritingImage
		{
			get { return Loader != null; }
		}

		/// <summary>
		/// Packet counters; _Total comes from AnzPaketeImBuffer, and _Current + _Remaining equals
		/// _Total after each packet.
		/// </summary>
		private Int32 _Total;
		private Int32 _Current;
		private Int32 _Remaining;

		/// <summary>
		/// Response counters; a non-zero _ResponseTotal means PushPackets has stopped and is
		/// waiting for that many input reports.
		/// </summary>
		private Int32 _ResponseTotal;
		private Int32 _ResponseCurrent;
		private Int32 _ResponseRemaining;

		#endregion

		#region events

		private EventHandler _WriteImageCompleted;
		private object _UserState;
		private bool _WriteImageCancelRequested;

		/// <summary>
		/// The accessors update the delegate field without locking and repeat whenever another
		/// thread changed it between the read and the CompareExchange.
		/// </summary>
		public event EventHandler WriteImageCompleted
		{
			add
			{
				EventHandler oldHandler, currentHandler = _WriteImageCompleted, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageCompleted, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
			remove
			{
				EventHandler oldHandler, currentHandler = _WriteImageCompleted, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageCompleted, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
		}

		protected virtual void OnWriteImageCompleted(EventArgs e)
		{
			Log.WriteEntry(this, AppLogEntryType.Trace, "Writing Image Completed");
			EventHandler handler = _WriteImageCompleted;
			if (handler != null)
				handler(this, e);
		}

		private EventHandler<WriteImageFailedEventArgs> _WriteImageFailed;

		public event EventHandler<WriteImageFailedEventArgs> WriteImageFailed
		{
			add
			{
				EventHandler<WriteImageFailedEventArgs> oldHandler, currentHandler = _WriteImageFailed, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler<WriteImageFailedEventArgs>)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageFailed, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
			remove
			{
				EventHandler<WriteImageFailedEventArgs> oldHandler, currentHandler = _WriteImageFailed, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler<WriteImageFailedEventArgs>)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageFailed, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
		}

		/// <summary>
		/// The cancel flag is cleared after the handlers run, so a handler still sees it as set.
		/// </summary>
		protected virtual void OnWriteImageFailed(WriteImageFailedEventArgs e)
		{
			Log.WriteEntry(this, AppLogEntryType.Trace, "Writing Image Failed. Reason: " + e.Exception);
			EventHandler<WriteImageFailedEventArgs> handler = _WriteImageFailed;
			if (handler != null)
				handler(this, e);

			_WriteImageCancelRequested = false;
		}

		private EventHandler<ProgressChangedEventArgs> _WriteImageProgressChanged;

		public event EventHandler<ProgressChangedEventArgs> WriteImageProgressChanged
		{
			add
			{
				EventHandler<ProgressChangedEventArgs> oldHandler, currentHandler = _WriteImageProgressChanged, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler<ProgressChangedEventArgs>)Delegate.Combine(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageProgressChanged, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
			remove
			{
				EventHandler<ProgressChangedEventArgs> oldHandler, currentHandler = _WriteImageProgressChanged, newHandler;
				do
				{
					oldHandler = currentHandler;
					newHandler = (EventHandler<ProgressChangedEventArgs>)Delegate.Remove(oldHandler, value);
					currentHandler = Interlocked.CompareExchange(ref _WriteImageProgressChanged, newHandler, oldHandler);
				}
				while (currentHandler != oldHandler);
			}
		}

		protected virtual void OnWriteProgressChanged(ProgressChangedEventArgs e)
		{
			Log.WriteEntry(this, AppLogEntryType.Debug, "Writing Image: ");
			EventHandler<ProgressChangedEventArgs> handler = _WriteImageProgressChanged;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Throws if a write is in progress or the device is not connected; otherwise progress
		/// events may be raised on the caller's thread before it returns.
		/// </summary>
		public void WriteImageAsync(Image image, object userState)
		{
			if (image == null) throw new ArgumentNullException("image");

			lock (_SyncRoot)
			{
				if (Image != null)
					throw new InvalidOperationException(Properties.Resources.WriteOperationAlreadyInProgress);

				if (!IsConnected)
					throw new InvalidOperationException(Properties.Resources.BootLoaderDeviceNotConnected);

				_Total = (Int32)image.Loader.AnzPaketeImBuffer;
				_Current = 0;
				_Remaining = _Total - _Current;

				_ResponseTotal = 0;
				_ResponseCurrent = 0;
				_ResponseRemaining = _ResponseTotal - _ResponseCurrent;

				_WriteImageCancelRequested = false;

				if (!_WriteImageCancelRequested)
				{
					Image = image;
					_UserState = userState;
					Log.WriteEntry(this, AppLogEntryType.Trace, "Writing image " + image);
					PushPackets();
				}
			}
		}

		/// <summary>
		/// Only sets a flag; PushPackets or the next input report turns it into an
		/// OperationCanceledException and a WriteImageFailed event.
		/// </summary>
		public void CancelWriteImageAsync()
		{
			if (!IsWritingImage)
				throw new InvalidOperationException();

			_WriteImageCancelRequested = true;
		}

		/// <summary>
		/// The loader and user state are copied once, so a later change to Loader does not affect
		/// this pass.
		/// </summary>
		private void PushPackets()
		{
			Bootloader.Bootloader loader = Loader;
			Object userState = _UserState;
			Byte[] outData = new Byte[OutputReportLength];
			Byte[] data = new Byte[8];
			try
			{
				// The loop stops as soon as a packet expects responses; OnInputReportReceived
				// resumes it once they have all been counted.
				while (_ResponseTotal == 0 && !_WriteImageCancelRequested)
				{
					// The percentage is computed in Double; for example, _Current 50 of _Total 200
					// gives 25.
					OnWriteProgressChanged(new ProgressChangedEventArgs((Int32)((Double)_Current * 100 / _Total), userState));
					if (_Remaining == 0 && _ResponseRemaining == 0)
					{
						// Loader is cleared before the event fires, so completion handlers see
						// IsWritingImage as false and can start a new write.
						Loader = null;
						OnWriteImageCompleted(EventArgs.Empty);
						return;
					}

					Int32 psRemaining = 0;
					Int32 psResp = 0;
					// PaketAbholen fills data with the next packet and reports how many packets
					// remain and how many responses that packet expects.
					Int32 err = loader.PaketAbholen(ref data, ref psRemaining, ref psResp);
					switch (err)
					{
						case 1005:
							throw new EndOfStreamException();

						case 1006:
							throw new InvalidOperationException(Properties.Resources.WriteImage_MissingResponse);

						case 0:
							_Remaining = psRemaining;
							// With _Total 200 and psRemaining 150, _Current becomes 50.
							_Current = _Total - _Remaining;

							_ResponseTotal = psResp;
							_ResponseRemaining = _ResponseTotal;
							_ResponseCurrent = 0;

							// The packet is copied from offset 1, leaving byte 0 of the output
							// report untouched.
							data.CopyTo(outData, 1);
							Write(new HidOutputReport(outData));
							break;

						default:
							throw new Exception(Properties.Resources.UnexpectedError);
					}
				}

				if (_WriteImageCancelRequested)
					throw new OperationCanceledException();
			}
			catch (Exception exc)
			{
				// Failures and cancellation both end here; a handler that sets Retry makes the
				// write restart from the rewound loader on a thread-pool thread.
				WriteImageFailedEventArgs e = HandleException(loader, exc);
				if (e.Retry)
				{
					Loader = loader;
					ThreadPool.QueueUserWorkItem(state =>
					{
						PushPackets();
					});
				}
			}
		}

		/// <summary>
		/// While a write waits for responses, each input report is counted by the loader;
		/// cancellation takes effect on the next report that arrives.
		/// </summary>
		protected override void OnInputReportReceived(InputReportReceivedEventArgs e)
		{
			Bootloader.Bootloader loader = Loader;
			try
			{
				base.OnInputReportReceived(e);
				if (!IsWritingImage || loader == null)
					return;

				if (_WriteImageCancelRequested)
				{
					PushPackets();
					return;
				}

				if (_ResponseTotal > 0 && _ResponseRemaining > 0)
				{
					Byte[] indata = e.InputReport.Data;
					Byte[] data = new Byte[8];
					// The payload after byte 0 is copied into an 8-byte buffer; a report longer
					// than 9 bytes makes Array.Copy throw, and the catch turns that into a
					// failure.
					Array.Copy(indata, 1, data, 0, indata.Length - 1);
					Int32 err = loader.AntwortpaketUebergeben(ref data);
					switch (err)
					{
						case 1007:
							throw new InvalidOperationException(Properties.Resources.WriteImage_NoResponseExpected);

						case 1008:
							throw new InvalidOperationException(Properties.Resources.WriteImage_SerialMismatch)
							{
								Data = { { "RalvefenFirmwareUpdateErrorCode", err } }
							};

						case 0:
							_ResponseCurrent++;
							_ResponseRemaining = _ResponseTotal - _ResponseCurrent;
							break;

						default:
							throw new Exception(Properties.Resources.UnexpectedError);
					}
				}

				// Resetting _ResponseTotal before PushPackets lets its loop run again.
				if (_ResponseTotal > 0 && _ResponseRemaining == 0)
				{
					_ResponseTotal = 0;
					PushPackets();
				}
			}
			catch (Exception exc)
			{
				HandleException(loader, exc);
			}
		}

		/// <summary>
		/// Clears Loader before raising WriteImageFailed, then calls ImageReset and restores every
		/// counter to the state of a fresh write.
		/// </summary>
		private WriteImageFailedEventArgs HandleException(Bootloader.Bootloader loader, Exception exc)
		{
			Loader = null;
			WriteImageFailedEventArgs e = new WriteImageFailedEventArgs(exc);
			OnWriteImageFailed(e);

			loader.ImageReset();
			_Total = (Int32)loader.AnzPaketeImBuffer;
			_Current = 0;
			_Remaining = _Total;

			_ResponseTotal = 0;
			_ResponseCurrent = 0;
			_ResponseRemaining = 0;

			_WriteImageCancelRequested = false;
			return e;
		}

		#endregion

		#region object overrides

		public override string ToString()
		{
			// Appends progress, for example "(50/200)".
			return base.ToString() + " (" + _Current + "/" + _Total + ")";
		}

		#endregion

	}
}
