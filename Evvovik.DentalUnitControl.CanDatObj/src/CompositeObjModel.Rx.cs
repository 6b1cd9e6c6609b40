using System;
using Evvovik.Diagnostics;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public partial class CompositeObjModel<TCanObjModel, TDatObjModel>
    {
        /// <summary>
        /// Handles a CAN object message that came in. A frame for an object that only this side
        /// sends (no Rx bit) is the peer's remote request for it, and is answered with the
        /// object's most recent message when RespondRtr is set. Any other message goes into the
        /// CanObjModel, whose RecentMessages change turns it into data object messages.
        /// </summary>
        public void HandleCanObjMessage(object sender, CanObjMessageEventArgs e)
        {
            Log.Verbose(() => "HandleCanObjMessage: " + e);
            var canObjMessage = e.Message;
            var canObjModel = CanObjModel;
            if (ReferenceEquals(canObjMessage, null) || ReferenceEquals(canObjMessage.Object, null) || ReferenceEquals(canObjModel, null)) { return; }
            try
            {
                if ((canObjMessage.Object.Direction & CanDirection.Rx) == 0)
                {
                    var recent = canObjModel[canObjMessage.Object.Id];
                    if (RespondRtr && !ReferenceEquals(recent, null))
                    {
                        OnCanObjMessage(new CanObjMessageEventArgs(recent));
                    }
                }
                else
                {
                    canObjModel.HandleCanObjMessage(sender, e);
                }
                if (!ReferenceEquals(CANObjectsRxPerSec, null))
                {
                    CANObjectsRxPerSec.Increment();
                }
            }
            catch
            {
                if (!ReferenceEquals(CANObjectsRxFaultedPerSec, null))
                {
                    CANObjectsRxFaultedPerSec.Increment();
                }
                throw;
            }
        }
    }
}
