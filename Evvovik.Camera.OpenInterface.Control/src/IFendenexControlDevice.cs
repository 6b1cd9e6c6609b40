using System;

namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Subscribers should read the event args rather than polling IsActivated and IsConnected,
    /// since each event carries the new state.
    /// </summary>
    public interface IFendenexControlDevice
    {
        bool IsActivated { get; }
        bool IsConnected { get; }

        /// <summary>
        /// Event that should be fired on every activation/deactivation of the device.
        /// </summary>
        event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        /// <summary>
        /// Event that should be fired on every change of the connection. 
        /// </summary>
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
    }
}
