namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Describes an obj-definition for a CAN data-object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false,
       Inherited = true)]
    public class ObjDefinitionAttribute : Attribute, IEquatable<ObjDefinitionAttribute>, IComparable, IComparable<ObjDefinitionAttribute>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjDefinitionAttribute"/>
        /// class.
        /// </summary>
        /// <param name="name">The obj-definition name.</param>
        /// <param name="version">The obj-definition version.</param>
        /// <param name="asOf">The obj-definition timestamp.</param>
        public ObjDefinitionAttribute(string name, Version version, DateTime asOf)
        {
            // The values are stored without checks, and null name or version are allowed. Passing
            // default(DateTime) for asOf makes ToString leave out the timestamp.
            this.Name = name;
            this.Version = version;
            this.AsOf = asOf;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjDefinitionAttribute"/>
        /// class.
        /// </summary>
        /// <param name="name">The obj-definition name.</param>
        /// <param name="version">The obj-definition version.</param>
        /// <param name="asOf">The obj-definition timestamp.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ObjDefinitionAttribute(string name, string version, string asOf = null)
        {
            this.Name = name;
            // Version.Parse needs at least major and minor, so a bare major such as "2" becomes
            // "2.0". Null or whitespace leaves Version null, and malformed text makes
            // Version.Parse throw.
            this.Version = string.IsNullOrWhiteSpace(version) ? null :
                Version.Parse(version.Contains(".") == false ? version + ".0" : version);
            // Null, empty or "now" in any casing stamps the current UTC time, so two instances
            // built from the same text at different moments differ in AsOf and are not equal under
            // the typed Equals. Other text is read with the invariant culture; a time without an
            // offset is taken as UTC, and the result is always converted to UTC.
            this.AsOf = (string.IsNullOrEmpty(asOf) || asOf.ToLowerInvariant() == "now") ?
                DateTime.UtcNow : DateTime.Parse(asOf, CultureInfo.InvariantCulture, 
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Parses the specified <see cref="string"/> for possible
        /// obj-definition.
        /// </summary>
        /// <param name="s">The string to be parsed.</param>
        /// <param name="defaultName">Default name for undefined names.</param>
        /// <param name="defaultVersion">Default version for undefined versions.</param>
        /// <returns>The parsed <see cref="ObjDefinitionAttribute"/>; otherwise <c>null</c>.</returns>
        public static ObjDefinitionAttribute Parse(string s, string defaultName = "can_pc", string defaultVersion = "1.0")
        {
            // given is null, empty or whitespaced
            if (string.IsNullOrWhiteSpace(s)) { return null; }

            // initialize regex-pattern
            var regex = new Regex(@"(?<name>([a-z,A-Z]|_[a-z,A-Z])+)?(@(?<version>(\d+|.\d+){0,4})){0,1}\s*(?<asOf>(.*)){0,1}");

            // match the given string as a whole (a version's last part or a date must not be
            // taken for a file extension or folder)
            var match = regex.Match(s);
            
            // retrieve obj-name and sanitize
            var name = match.Groups["name"].Value;
            // Every part of the pattern is optional, so the match can be empty and the defaults
            // then supply the name.
            name = string.IsNullOrWhiteSpace(name) ? defaultName : name;
            
            // retrieve version and sanitize
            var version = match.Groups["version"].Value.Replace("_", ".");
            // An empty capture falls back to defaultVersion, and the constructor then appends ".0"
            // when there is no dot. For example "1_2" becomes "1.2" and "3" becomes "3.0".
            version = string.IsNullOrWhiteSpace(version) ? defaultVersion : version;

            // retrieve timestamp-value and sanitize
            var asOf = match.Groups["asOf"] != null ? match.Groups["asOf"].Value.Replace("(", "").Replace(")", "") : null;

            // return results from parsing
            return string.IsNullOrWhiteSpace(asOf) == false ?
                new ObjDefinitionAttribute(name, version, asOf) : new ObjDefinitionAttribute(name, version);
        }

        /// <summary>
        /// Parses the specified filename for possible
        /// obj-definition.
        /// </summary>
        /// <param name="filename">The filename to be parsed.</param>
        /// <param name="defaultName">Default name for undefined names.</param>
        /// <param name="defaultVersion">Default version for undefined versions.</param>
        /// <returns>The parsed <see cref="ObjDefinitionAttribute"/>.</returns>
        public static ObjDefinitionAttribute ParseFilename(string filename, string defaultName = "can_pc", string defaultVersion = "1.0")
        {
            // initialize regex-pattern
            var regex = new Regex(@"(?<name>([a-z,A-Z]|_[a-z,A-Z])+)?(_(?<version>(\d+|_\d+){0,4})){0,1}");

            // match the given string
            var match = regex.Match(Path.GetFileNameWithoutExtension(filename));

            // retrieve obj-name and sanitize
            var name = match.Groups["name"].Value;
            // The name allows single underscores before letters, so for "can_pc_2_1" the name is
            // "can_pc" and the version digits "2_1" become "2.1".
            name = string.IsNullOrWhiteSpace(name) ? defaultName : name;

            // retrieve version and sanitize
            var version = match.Groups["version"].Value.Replace("_", ".");
            // A missing version falls back to defaultVersion. Because no timestamp is passed, the
            // result always carries the current UTC time.
            version = string.IsNullOrWhiteSpace(version) ? defaultVersion : version;

            // return results from parsing
            return new ObjDefinitionAttribute(name, version);
        }

        /// <summary>
        /// Gets the obj-definition name.
        /// </summary>
        /// <value>The obj-definition name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the obj-definition version.
        /// </summary>
        /// <value>The obj-definition version.</value>
        public Version Version { get; private set; }

        /// <summary>
        /// Gets the obj-definition timestamp.
        /// </summary>
        /// <value>The obj-definition timestamp.</value>
        public DateTime AsOf { get; private set; }

        #region " object override members "

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            // given instance is not initialy defined
            if (this.AsOf == default(DateTime))
            {
                // return non-initial representation
                return this.Name + "@" + this.Version;
            }
            else
            {
                // return initial representation
                return string.Format(CultureInfo.InvariantCulture, "{0}@{1} ({2})", this.Name, this.Version, this.AsOf);
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// <see cref="Object.GetHashCode"/> is suitable for use in
        /// hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            // Only Name feeds the hash, which keeps it consistent with the typed Equals because
            // equal instances must share a Name. Null or whitespace names all hash to 0.
            return string.IsNullOrWhiteSpace(this.Name) ?
                0 : this.Name.GetHashCode();
        }

        /// <summary>Determines whether the specified object is equal to this instance.</summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>Flag, whether the specified <paramref name="obj"/> is equal to this instance.</returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj as ObjDefinitionAttribute);
        }

        #endregion

        #region " IEquatable<ObjDefinition> members "

        /// <summary>
        /// Determines whether the specified <see cref="ObjDefinitionAttribute" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjDefinitionAttribute" /> to compare with this instance.</param>
        /// <returns>
        /// Flag, whether the specified <see cref="ObjDefinitionAttribute" /> is equal to this instance.
        /// </returns>
        public bool Equals(ObjDefinitionAttribute other)
        {
            // All three parts must match, including the timestamp, so definitions differing only
            // in AsOf are unequal. Version is compared with its value operator, which also treats
            // two null versions as equal.
            return !ReferenceEquals(other, null) && this.Name == other.Name &&
                this.Version == other.Version && this.AsOf == other.AsOf;
        }

        #endregion

        #region " equality operators "

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">The obj-definition lhs.</param>
        /// <param name="b">The obj-definition rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ObjDefinitionAttribute a, ObjDefinitionAttribute b)
        {
            // This is true when both sides are the same reference, including both null. A null
            // left side with a non-null right side gives false without calling Equals.
            return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && a.Equals(b);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">The obj-definition lhs.</param>
        /// <param name="b">The obj-definition rhs.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(ObjDefinitionAttribute a, ObjDefinitionAttribute b)
        {
            return !(a == b);
        }

        #endregion

        #region " IComparable<ObjDefinition> members "

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="other">The obj definition to compare.</param>
        /// <returns>The relative order of the current object and the other object.</returns>
        public int CompareTo(ObjDefinitionAttribute other)
        {
            // incase the other value is not defined properly
            if (ReferenceEquals(other, null))
            {
                // this is greater than other
                return 1;
            }

            #region " compare names "

            // compare the names of the obj-definitions
            if (this.Name == other.Name)
            {
                #region " compare versions "

                // compare the versions of the obj-definitions
                if (this.Version == other.Version)
                {
                    #region " compare timestamps "

                    // if versions are equal; compare timestamps directly
                    return this.AsOf.CompareTo(other.AsOf);

                    #endregion
                }
                else if (ReferenceEquals(this.Version, null) == false)
                {
                    // else compare versions
                    return this.Version.CompareTo(other.Version);
                }

                #endregion
            }

            // if this name is defined
            else if (ReferenceEquals(this.Name, null) == false)
            {
                // then compare directly
                return this.Name.CompareTo(other.Name);
            }

            #endregion

            // unable to compare definitions
            return -1;
        }

        #endregion

        #region " IComparable members "

        /// <summary>
        /// Compares the current instance with another instance of the
        /// same type.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>The relative order of the current instance and the other instance.</returns>
        int IComparable.CompareTo(object obj)
        {
            // Anything that is not an ObjDefinitionAttribute becomes null here and so always sorts
            // before this instance.
            return this.CompareTo(obj as ObjDefinitionAttribute);
        }

        #endregion

        #region " helpers "

        /// <summary>
        /// Gets the first naturally defined obj definition.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The obj definition.</returns>
        /// <exception cref="ArgumentNullException">If the type was null.</exception>
        public static ObjDefinitionAttribute FirstOrDefault(Type type)
        {
            // initial defensive checks
            if (ReferenceEquals(type, null)) { throw new ArgumentNullException("type"); }

            // get the first natural obj definition
            return type.GetCustomAttributes(true).FirstOrDefault(attribute => attribute is ObjDefinitionAttribute) as ObjDefinitionAttribute;
        }

        /// <summary>
        /// Gets the first naturally defined obj definition.
        /// </summary>
        /// <typeparam name="T">The type in question.</typeparam>
        /// <returns>The obj definition.</returns>
        public static ObjDefinitionAttribute FirstOrDefault<T>()
        {
            // The Type overload asks for inherited attributes, so a definition declared on a base
            // class is found as well.
            return ObjDefinitionAttribute.FirstOrDefault(typeof(T));
        }

        #endregion
    }
}
