namespace Evvovik.DentalUnitControl.CanDatObj
{
	/// <summary>
	/// Signature of IIsReady.IsReadyChanged; IsReady is a bool?, so handlers must treat null apart
	/// from false.
	/// </summary>
	public delegate void ReadyEventHandler(object sender, IsReadyEventArgs e);

	/// <summary>
	/// IsReady interface. Offers IsReady property and changed delegate.
	/// </summary>
	public interface IIsReady
	{
		/// <summary>
		/// Gets or sets a value indicating whether this instance is ready.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is ready; otherwise, <c>false</c>.
		/// </value>
		bool? IsReady { get; set; }

		/// <summary>
		/// Occurs when [is ready changed].
		/// </summary>
		event ReadyEventHandler IsReadyChanged;
	}
}
