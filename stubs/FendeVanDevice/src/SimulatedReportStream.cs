// Stand-in: the device file of a simulated FendeVan HID device (see SimulatedFendeVanDevice).
namespace Evvovik.Stubs.FendeVanDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// One open handle on the simulated device: writes hand output reports to the device, and the
    /// asynchronous reads that HumanInterfaceDevice chains return the device's input reports one
    /// at a time. When the device drops off, pending and later reads and writes fail with an
    /// IOException, as on an unplugged device.
    /// </summary>
    internal sealed class SimulatedReportStream : Stream
    {
        private readonly object _SyncRoot = new object();
        private readonly SimulatedFendeVanDevice _Device;
        private readonly Queue<byte[]> _Reports = new Queue<byte[]>();
        private PendingRead _Pending;
        private Exception _Fault;

        private sealed class PendingRead
        {
            public TaskCompletionSource<int> Completion;
            public byte[] Buffer;
            public int Offset;
            public int Count;
            public AsyncCallback Callback;
        }

        public SimulatedReportStream(SimulatedFendeVanDevice device)
        {
            _Device = device;
        }

        /// <summary>
        /// Queues an input report for the host's next read.
        /// </summary>
        public void Enqueue(byte[] report)
        {
            PendingRead pending;
            lock (_SyncRoot)
            {
                if (_Fault != null)
                    return;
                pending = _Pending;
                _Pending = null;
                if (pending == null)
                {
                    _Reports.Enqueue(report);
                    return;
                }
            }
            Complete(pending, report);
        }

        /// <summary>
        /// Fails this handle, as when the device is unplugged (reports already sent can still be
        /// read) or the host closes it (they are dropped).
        /// </summary>
        public void Fail(Exception fault, bool dropReports)
        {
            PendingRead pending;
            lock (_SyncRoot)
            {
                if (_Fault != null)
                    return;
                _Fault = fault;
                if (dropReports)
                    _Reports.Clear();
                pending = _Pending;
                _Pending = null;
            }
            if (pending != null)
            {
                pending.Completion.TrySetException(new IOException(fault.Message, fault));
                Callback(pending);
            }
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            var pending = new PendingRead
            {
                Completion = new TaskCompletionSource<int>(state),
                Buffer = buffer,
                Offset = offset,
                Count = count,
                Callback = callback
            };
            byte[] report = null;
            Exception fault = null;
            lock (_SyncRoot)
            {
                if (_Pending != null)
                    throw new InvalidOperationException("A read is already pending.");
                if (_Reports.Count > 0)
                    report = _Reports.Dequeue();
                else if (_Fault != null)
                    fault = _Fault;
                else
                    _Pending = pending;
            }
            if (report != null)
                Complete(pending, report);
            else if (fault != null)
            {
                pending.Completion.TrySetException(new IOException(fault.Message, fault));
                Callback(pending);
            }
            return pending.Completion.Task;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            return ((Task<int>)asyncResult).GetAwaiter().GetResult();
        }

        private static void Complete(PendingRead pending, byte[] report)
        {
            var length = Math.Min(report.Length, pending.Count);
            Array.Copy(report, 0, pending.Buffer, pending.Offset, length);
            pending.Completion.TrySetResult(length);
            Callback(pending);
        }

        private static void Callback(PendingRead pending)
        {
            // The callback runs on the pool, as a completed overlapped read's would.
            if (pending.Callback != null)
                ThreadPool.QueueUserWorkItem(_ => pending.Callback(pending.Completion.Task));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_SyncRoot)
            {
                if (_Fault != null)
                    throw new IOException(_Fault.Message, _Fault);
            }
            var report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            _Device.Receive(this, report);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return EndRead(BeginRead(buffer, offset, count, null, null));
        }

        protected override void Dispose(bool disposing)
        {
            Fail(new ObjectDisposedException(GetType().Name), true);
            _Device.Closed(this);
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
