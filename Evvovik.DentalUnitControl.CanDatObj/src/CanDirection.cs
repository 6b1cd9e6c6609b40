namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    /// <summary>
    /// Flags: Both sets the Rx and Tx bits, and Indeterminate sets none.
    /// </summary>
    [Flags]
    public enum CanDirection
    {
        Indeterminate = 0, 

        /// <summary>
        ///   Rx from perspective of DUC
        /// </summary>
        Rx = 1, 

        /// <summary>
        ///   Tx from perspective of DUC
        /// </summary>
        Tx = 2, 

        Both = Rx | Tx
    }
}
