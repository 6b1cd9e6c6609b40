using System;

namespace Evvovik.SivisionConnect.Client
{
    ///<summary>Describes changes to the client state.</summary>
    internal class ClientStateChangedEventArgs : EventArgs
    {
        ///<summary>Instantiate an instance of the ClientStateChangedEventArgs class.</summary>
        ///<param name="state">The state of the client.</param>
        public ClientStateChangedEventArgs(ClientState state)
        {
            // State can only be set here, because its setter is private, so the value is fixed
            // once the event args exist.
            this.State = state;
        }

        ///<summary>Gets the state of the client.</summary>
        public ClientState State { get; private set; }
    }
}
