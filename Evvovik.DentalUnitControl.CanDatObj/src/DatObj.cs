using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Evvovik.DentalUnitControl.CanDatObj
{
	/// <summary>
	/// 
	/// </summary>
	public class DatObj : ObjBase, IDatObj
	{
		/// <summary>
		/// 
		/// </summary>
		[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Local name convention.")]
		internal static readonly Type[] RawValueTypesByLength = { typeof(byte), typeof(ushort), typeof(uint), typeof(uint), typeof(ulong), typeof(ulong), typeof(ulong), typeof(ulong) };

		/// <summary>
		/// 
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="length"/> is not in the valid range.</exception>
		/// <seealso cref="RawValueTypesByLength"/>
		public static Type GetRawValueTypeByLength(uint length)
		{
			// Field widths are 1 to 64 bits; zero or anything wider than a 64-bit value is
			// rejected.
			if (length == 0 || length > 64)
				throw new ArgumentOutOfRangeException("length");

			// A one-bit field is a flag, so it maps to Boolean rather than byte.
			if (length == 1)
				return typeof(Boolean);

			// Index by byte count minus one. Length 12 gives 11 >> 3 = 1, so ushort. Length 24
			// gives 2, so uint, since there is no 3-byte type.
			return RawValueTypesByLength[(length - 1) >> 3];
		}

		/// <summary>
		/// 
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public DatObj()
		{
			
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="index"></param>
		/// <param name="name"></param>
		/// <param name="length"></param>
		/// <param name="position"></param>
		/// <param name="type"></param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="position"/> is not in the valid range.-or-<paramref name="length"/> is not in the valid range.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="position"/> plus <paramref name="length"/> exceeds the valid range.</exception>
		public DatObj(int index, string name, uint position, uint length, Type type = null) : base(index, name)
		{
			// Position is a bit offset within a 64-bit payload, so it must be 0 to 63.
			if (position > 63)
				throw new ArgumentOutOfRangeException("position");
			if (length == 0 || length > 64)
				throw new ArgumentOutOfRangeException("length");

			// The field must end within the payload. Position 60 with length 8 ends at bit 68 and
			// is rejected. Both inputs are already bounded, so the uint sum cannot overflow.
			if (position + length > 64)
				throw new ArgumentOutOfRangeException();

			Position = position;
			Length = length;
			// With no type given, the smallest raw type that holds the length is used.
			Type = type ?? GetRawValueTypeByLength(length);
		}

		private UInt32 _Position;

		/// <summary>
		/// 
		/// </summary>
		public UInt32 Position
		{
			get { return _Position; }
			set
			{
				if (value != _Position)
				{
					_Position = value;
					OnPropertyChanged(() => Position);
				}
			}
		}

		private UInt32 _Length;

		/// <summary>
		/// 
		/// </summary>
		public UInt32 Length
		{
			get { return _Length; }
			set
			{
				if (value != _Length)
				{
					_Length = value;
					OnPropertyChanged(() => Length);
				}
			}
		}

		private Type _Type;

		/// <summary>
		/// 
		/// </summary>
		public Type Type
		{
			get { return _Type; }
			set
			{
				if (value != _Type)
				{
					_Type = value;
					OnPropertyChanged(() => Type);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash depends only on Index, so objects with different Index values must never
			// compare equal.
			return Index.GetHashCode();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Any object that does not implement IDatObj reaches the typed overload as null.
			return Equals(obj as IDatObj);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// ReSharper disable PossibleNullReferenceException
			return Index + ":" + Name + " (" + Position + ", " + Length + ")";
			// ReSharper restore PossibleNullReferenceException
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator ==(DatObj a, DatObj b)
		{
			// The reference check handles both operands being null. A null left operand with a
			// non-null right gives false without calling Equals.
			return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator !=(DatObj a, DatObj b)
		{
			return !(a == b);
		}
	}
}
