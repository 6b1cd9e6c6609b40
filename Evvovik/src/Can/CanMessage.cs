using System;
using System.Xml.Serialization;

namespace Evvovik.Can {
	/// <summary>
	/// Represents the CAN message from the <see cref="CanBus"/>.
	/// </summary>
	[Serializable, XmlRoot("CanMessage")]
	public struct CanMessage : IEquatable<CanMessage> {

		/// <summary>
		/// Returns an empty (<see cref="Id"/> is zero and <see cref="Type"/> is <see cref="CanMessageType.Standard"/> and no <see cref="Data"/>)
		/// <see cref="CanMessage"/> value.
		/// </summary>
		public static readonly CanMessage Empty = new CanMessage();

		/// <summary>
		/// Gets/sets the Timestamp
		/// </summary>
		public DateTime? Timestamp;

		/// <summary>
		/// Gets/sets the Identifier
		/// </summary>
		public int Id;

		/// <summary>
		/// Gets/sets the MessageType
		/// </summary>
		public CanMessageType Type;

		/// <summary>
		/// Gets/sets the Data
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
		/// <returns>
		///   <see langword="true" /> if the specified <see cref="Object" /> is equal to this instance; otherwise, <see langword="false" />.
		/// </returns>
		public override bool Equals(object obj) {
			// A boxed CanMessage of the same content is equal; null or any other type gives false.
			return obj is CanMessage && Equals((CanMessage)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="CanMessage"/>is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="CanMessage"/> to compare with this instance.</param>
		/// <returns>
		///   <see langword="true" /> if the specified <see cref="Object" /> is equal to this instance; otherwise, <see langword="false" />.
		/// </returns>
		public bool Equals(CanMessage other) {
			// Timestamp is left out, so two receptions of the same Id, Type and payload at
			// different times compare equal.
			return Id == other.Id && Type == other.Type && Data.Equal(other.Data);
		}

		/// <summary>
		/// Determines whether the specified <see cref="CanMessage"/>is equal to this instance.
		/// </summary>
		/// <param name="a">The <see cref="CanMessage"/> to compare with this instance.</param>
		/// <param name="b">The <see cref="CanMessage"/> to compare with this instance.</param>
		/// <returns>
		///   <see langword="true" /> if the specified <see cref="Object" /> is equal to this instance; otherwise, <see langword="false" />.
		/// </returns>
		public static bool operator ==(CanMessage a, CanMessage b) {
			return a.Equals(b);
		}

		/// <summary>
		/// Determines whether the specified <see cref="CanMessage"/>is not equal to this instance.
		/// </summary>
		/// <param name="a">The <see cref="CanMessage"/> to compare with this instance.</param>
		/// <param name="b">The <see cref="CanMessage"/> to compare with this instance.</param>
		/// <returns>
		///   <see langword="true" /> if the specified <see cref="Object" /> is equal to this instance; otherwise, <see langword="false" />.
		/// </returns>
		public static bool operator !=(CanMessage a, CanMessage b) {
			return !a.Equals(b);
		}

		/// <summary>
		/// Returns the <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </summary>
		/// <remarks>
		/// This instance should return a formatted version of the message that is readable by humans.
		/// </remarks>
		/// <returns>
		/// A <see cref="String"/> that represents the current <see cref="Object"/>.
		/// </returns>
		public override string ToString() {
			// The blank prefix is 24 spaces plus "0x", the width of the date-time pattern, so Id
			// columns line up with or without a timestamp. Inside the pattern, the trailing " 0x"
			// is not a date specifier and comes out as literal text. X3 pads to at least three hex
			// digits, e.g. Id 10 prints "00A". Longer identifiers widen the column.
			return (Timestamp.HasValue ? Timestamp.Value.ToString("dd.MM.yyyy HH:mm:ss.fff 0x") : "                        0x") + Id.ToString("X3") + " " + Type + " " + Data.ToString("X2", " ");
		}
	}
}
