using System;

namespace Evvovik {
	/// <summary>
	/// Part of protocol to identify systems - if protocol version is same they are compatible.
	/// </summary>
	public class Version : ICloneable, IComparable<Version>, IEquatable<Version> {

		/// <summary>
		/// Gets the specified.
		/// </summary>
		/// <value>The specified.</value>
		public bool Specified {
			get { return m_Specified; }
		}

		/// <summary>
		/// Stays false after the parameterless constructor until Set runs, so an unset instance can
		/// be told apart from 0.0.
		/// </summary>
		private bool m_Specified;

		/// <summary>
		/// Current major version of the protocol
		/// </summary>
		/// <value>The major version.</value>
		public ushort MajorVersion {
			get { return m_MajorVersion; }
		}

		private ushort m_MajorVersion;

		/// <summary>
		/// Current minor version of the protocol
		/// </summary>
		/// <value>The minor version.</value>
		public ushort MinorVersion {
			get { return m_MinorVersion; }
		}

		private ushort m_MinorVersion;

		/// <summary>
		/// Major and minor are packed into one value, so a single unsigned comparison orders by
		/// major first and then minor. For example, 2.5 packs to 0x00020005 and 1.65535 to
		/// 0x0001FFFF, which sorts below it.
		/// </summary>
		private uint m_Version;

		/// <summary>
		/// Initializes a new instance of the <see cref="Version" /> class.
		/// </summary>
		public Version() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Version" /> class.
		/// </summary>
		/// <param name="majorVersion">The major version.</param>
		/// <param name="minorVersion">The minor version.</param>
		public Version(ushort majorVersion, ushort minorVersion) {
			Set(majorVersion, minorVersion);
		}

		/// <summary>
		/// Sets the specified major version.
		/// </summary>
		/// <param name="majorVersion">The major version.</param>
		/// <param name="minorVersion">The minor version.</param>
		public void Set(ushort majorVersion, ushort minorVersion) {
			m_MajorVersion = majorVersion;
			m_MinorVersion = minorVersion;
			// The major is widened to uint before the shift. Shifting the ushort directly would
			// promote it to int and turn majors of 0x8000 and up negative.
			m_Version = majorVersion;
			m_Version = (m_Version << 16) | minorVersion;
			m_Specified = true;
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>The cloned object.</returns>
		public object Clone() {
			Version result = new Version();
			result.Set(m_MajorVersion, m_MinorVersion);
			return result;
		}

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="protocolVersion">An object to compare with this instance.</param>
		/// <returns></returns>
		public int CompareTo(Version protocolVersion) {
			// Only the packed value is compared, so Specified plays no part and an unset instance
			// ranks as 0.0. A null argument throws.
			return m_Version.CompareTo(protocolVersion.m_Version);
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
		public override int GetHashCode() {
			return m_Version.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj) {
			return Equals(obj as Version);
		}

		/// <summary>
		/// Determines whether the specified <see cref="Version"/> is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="Version"/> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="Version"/> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(Version other) {
			// Like the operators, this uses only the packed value. A null argument gives false.
			return
				other != null &&
				m_Version.Equals(other.m_Version);
		}

		/// <summary>
		/// The operator &lt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator <(Version a, Version b) {
			// Neither operand may be null, or the field access throws.
			return a.m_Version < b.m_Version;
		}

		/// <summary>
		/// The operator &gt;.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator >(Version a, Version b) {
			return a.m_Version > b.m_Version;
		}

		/// <summary>
		/// The operator ==.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator ==(Version a, Version b) {
			// Two nulls are equal and a single null is unequal, so null checks with == do not
			// throw.
			return
				ReferenceEquals(a, b) ||
				!ReferenceEquals(a, null) &&
				!ReferenceEquals(b, null) &&
				a.m_Version == b.m_Version;
		}

		/// <summary>
		/// The operator !=.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator !=(Version a, Version b) {
			return !(a == b);
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString() {
			// An unset version prints as an empty string, while a set 0.0 prints "0.0".
			return (Specified ? MajorVersion + "." + MinorVersion : string.Empty);
		}
	}
}
