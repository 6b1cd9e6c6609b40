/*
 * Defines a CAN-over-IP client that is disposable and both produces and consumes data and CAN
 * messages. It offers asynchronous authentication, subscription to CAN ids (optionally with a URI)
 * and control-frame sending, each taking a startNew flag and a cancellation token. Events report
 * protocol violations, data frames, overload and disposal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Can;
using Evvovik.DentalUnitControl.Authentication;

namespace Evvovik.DentalUnitControl.CanoIP
{
    public interface ICanoIPClient : IDisposable, IDataConsumer, IDataProducer, ICanMessageProducer, ICanMessageConsumer
    {
        Task<AuthClientState> AuthenticateAsync(Boolean startNew = true, CancellationToken ct = default(CancellationToken));

        Task SubscribeAsync(ushort[] ids, Boolean startNew = true, CancellationToken ct = default(CancellationToken));

        Task SubscribeUriAsync(ushort[] ids, Uri uri, Boolean startNew = true, CancellationToken ct = default(CancellationToken));

        Task ControlAsync(CanoIPFrame message, Boolean startNew = true, CancellationToken ct = default(CancellationToken));

        event CanoIPViolationEventHandler CanoIPViolation;
        event CanoIPFrameEventHandler Data;
        event EventHandler Overload;
        event EventHandler Disposed;
        void Purge();
    }
}
