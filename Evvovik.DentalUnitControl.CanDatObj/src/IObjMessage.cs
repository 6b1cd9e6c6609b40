namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;

    /// <summary>
    /// Message for Dat Obj or Can Obj
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IObjMessage<out T> : IObjMessage
        where T : IObj
    {
        #region Public Properties

        /// <summary>
        /// Hides the base Object with one typed as T; covariance lets IObjMessage&lt;ICanObj&gt; be
        /// used as IObjMessage&lt;IObj&gt;.
        /// </summary>
        new T Object { get; }

        #endregion
    }
}
