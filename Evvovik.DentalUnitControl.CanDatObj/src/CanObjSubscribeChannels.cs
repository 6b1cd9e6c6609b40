/*
 * Bit flags naming Tcp and Udp channels; Both is Tcp | Udp.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    [Flags]
    public enum CanObjSubscribeChannels
    {
        Unknown = 0, 

        Tcp = 1, 

        Udp = 2, 

        Both = 3
    }
}
