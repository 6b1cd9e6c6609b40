/*
 * Exposes the base event argument's object as type T, casting on read and storing through the base
 * on write, so the generic and non-generic views share one value.
 */
using System;

namespace Evvovik.DentalUnitControl.CanDatObj
{
	/// <summary>
	/// 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ObjEventArgs<T> : ObjEventArgs where T : IObj
	{
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public ObjEventArgs()
		{
			
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="object"></param>
		public ObjEventArgs(T @object) : base(@object)
		{

		}

		/// <summary>
		/// 
		/// </summary>
		public new T Object
		{
			// An object stored through the base class that is not a T makes this cast throw.
			get { return (T)base.Object; }
			[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
			set { base.Object = value; }
		}
	}
}
