namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
	/// ICanObjMessage
    /// </summary>
    public interface ICanObjMessage : IObjMessage<ICanObj>
    {
        #region Public Properties

        /// <summary>
        /// Gets the data.
        /// </summary>
		byte[] Data { get; }

        #endregion
    }
}
