using System;
using System.Runtime.InteropServices;

namespace Evvovik.Camera.OpenInterface
{
    /// <summary>
    /// Ordering, equality, hashing and printing all go through the wrapped System.Version, so they
    /// follow its rules.
    /// </summary>
    [ComVisible(true)]
	public sealed class Version : ICloneable, IComparable, IComparable<Version>, IEquatable<Version>
	{
        System.Version m_Version;
        /// <summary>
        /// The Major property returns the Major version number.
        /// </summary>
        public int Major { get; private set; }
        /// <summary>
        /// The Minor property returns the Minor version number.
        /// </summary>
        public int Minor { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Version()
        {
            // The parameterless System.Version is 0.0, which matches the default 0 of Major and
            // Minor.
            m_Version = new System.Version();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="major">Major component.</param>
        /// <param name="minor">Minor component.</param>
        public Version(int major, int minor)
        {
            // System.Version throws ArgumentOutOfRangeException for a negative major or minor,
            // before Major and Minor are set.
            m_Version = new System.Version(major, minor);
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Create a copy of this version object.
        /// </summary>
        /// <returns>Clone object.</returns>
        public object Clone()
        {
            return new Version(Major, Minor);
        }
        /// <summary>
        /// Gets a hash code for this instance.
        /// </summary>
        /// <returns>An integer hash code.</returns>
        public override int GetHashCode()
        {
            if (m_Version != null)
                return m_Version.GetHashCode();

            return 0;
        }
        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">A Version object to compare.</param>
        /// <returns>true if the value of 'obj' equals the value of this instance; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // An object of any other type becomes null here, so the result is false rather than an
            // exception.
            return Equals(obj as Version);
        }
        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="other">A Version object to compare.</param>
        /// <returns>true if the value of 'obj' equals the value of this instance; false otherwise.</returns>
        public bool Equals(Version other)
        {
            if (other == null)
                return false;

            // Only major and minor are ever set, so two instances built as (1, 2) are equal.
            return m_Version.Equals(other.m_Version);
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="version">An object to compare.</param>
        /// <returns>An integer that indicates the relationship of this instance to 'version'.</returns>
        public int CompareTo(object version)
        {
            // A null argument also fails this test and throws ArgumentException.
            if (version as Version == null)
                throw new ArgumentException("Type must be Evvovik.Camera.OpenInterface.Version.", "version");

            return CompareTo((Version)version);
        }
        /// <summary>
        /// Compares this instance to a specified object and returns an indication of their relative values.
        /// </summary>
        /// <param name="version">An object to compare.</param>
        /// <returns>An integer that indicates the relationship of this instance to 'version'.</returns>
        public int CompareTo(Version version)
        {
            // The argument must not be null, because its field is read directly.
            return m_Version.CompareTo(version.m_Version);
        }
        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the values of the Major and Minor components of this instance.</returns>
        public override string ToString()
        {
            // Prints only the two set components, so (2, 5) gives "2.5".
            return m_Version.ToString();
        }
        /// <summary>
        /// Overloaded operator.
        /// </summary>
        public static bool operator <(Version a, Version b)
        {
            // Both operands must be non-null, because their fields are read directly.
            return (a.m_Version < b.m_Version);
        }
        /// <summary>
        /// Overloaded operator.
        /// </summary>
        public static bool operator >(Version a, Version b)
        {
            return (a.m_Version > b.m_Version);
        }
        /// <summary>
        /// Overloaded operator.
        /// </summary>
        public static bool operator ==(Version a, Version b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
                return true;

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
                return false;

            // System.Version's == compares component values, not references.
            return (a.m_Version == b.m_Version);
        }
        /// <summary>
        /// Overloaded operator.
        /// </summary>
        public static bool operator !=(Version a, Version b)
        {
            // Inverting == keeps the two null cases consistent.
            return !(a == b);
        }
    }
}
