namespace Evvovik.DentalUnitControl.CanDatObj
{
	/// <summary>
	/// 
	/// </summary>
	/// <typeparam name="TMessage"></typeparam>
	public class DatObjMessageEventArgs<TMessage> : DatObjMessageEventArgs where TMessage : IDatObjMessage
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		public DatObjMessageEventArgs(TMessage message)
			: base(message)
		{

		}

		///<summary>
		/// 
		///</summary>
		public new TMessage Message { get { return (TMessage)base.Message; } }
	}
}
