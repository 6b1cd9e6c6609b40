using System;
using System.Linq.Expressions;

namespace Evvovik.DentalUnitControl.CanDatObj
{
	/// <summary>
	/// 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class RangeDatObjBase<T> : DatObj, IRangeDatObj<T>
		where T : struct, IComparable<T>
	{
		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		protected RangeDatObjBase()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="range"></param>
		protected RangeDatObjBase(Range<T> range)
		{
			// This path skips the validating base constructor, so Position and Length stay 0 and
			// Type stays null.
			Range = range;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="name"></param>
		/// <param name="range"></param>
		/// <param name="position"></param>
		/// <param name="length"></param>
		/// <param name="type"></param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="position"/> is not in the valid range.-or-<paramref name="length"/> is not in the valid range.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="position"/> plus <paramref name="length"/> exceeds the valid range.</exception>
		protected RangeDatObjBase(int index, string name, Range<T> range, uint position, uint length, Type type = null)
			: base(index, name, position, length, type)
		{
			// The base constructor validates position and length first, so bad bounds throw before
			// any range is stored.
			Range = range;
		}

		private Range<T> _range;

		/// <summary>
		/// 
		/// </summary>
		public Range<T> Range
		{
			get { return _range; }
			[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
			set
			{
				// A change is raised only when Range<T>'s inequality reports a different value.
				if (_range != value)
				{
					_range = value;
					OnPropertyChanged(() => Range);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// This override only pairs with the Equals override; the hash stays based on Index.
			return base.GetHashCode();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// ReSharper disable SuspiciousTypeConversion.Global
			return Equals(obj as IRangeDatObj<T>);
			// ReSharper restore SuspiciousTypeConversion.Global
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator ==(RangeDatObjBase<T> a, RangeDatObjBase<T> b)
		{
			// This operator is chosen only when both operands are statically RangeDatObjBase<T>;
			// otherwise the DatObj operator applies.
			return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator !=(RangeDatObjBase<T> a, RangeDatObjBase<T> b)
		{
			return !(a == b);
		}
	}
}
