using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Evvovik.SivisionConnect.Client
{
    ///<summary>Provides information about the disconnected state of the SIVISION connect client.</summary>
    public class DisconnectedEventArgs : EventArgs, IExtensibleDataObject
    {
        /// <summary>Initializes a new instance of the <see cref="DisconnectedEventArgs" /> class.</summary>
        /// <param name="isReconnecting">The client is reconnecting.</param>
        public DisconnectedEventArgs(bool isReconnecting)
        {
            // Through IExtensibleDataObject, members this data contract does not define are kept
            // in ExtensionData and written back when the object is serialized again.
            this.IsReconnecting = isReconnecting;
        }

        /// <summary>Gets or sets if the client is reconnecting.</summary>
        public bool IsReconnecting { get; set; }

        /// <summary>Returns a string representation of the object state.</summary>
        public override string ToString()
        {
            // The bool formats as True or False, so a reconnecting instance gives
            // "IsReconnecting=True".
            return String.Concat("IsReconnecting=", IsReconnecting);
        }

        /// <summary>Gets or sets the data of the current object.</summary>
        [Browsable(false)]
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
