/*
 * Describes one configured device as a configuration element: a required Guid id that serves as
 * its key, a name, a type, an optional preferred client key and a key/value settings collection.
 * Each property reads and writes the element's attribute store by name. ToString renders all of
 * these on one invariant-culture line. Clone builds a separate element with the same values and
 * its own settings collection.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Text;

namespace Evvovik.SivisionConnect.Server.Configuration
{
    public class DeviceConfigurationElement : ConfigurationElement, ICloneable
    {
        /// <summary>
        /// IsKey makes Id the value that a configuration element collection uses to tell its
        /// entries apart.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public Guid Id
        {
            get { return (Guid) this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string) this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        [TypeConverter(typeof (TypeTypeConverter))]
        public Type Type
        {
            get { return (Type) this["type"]; }
            set { this["type"] = value; }
        }

        [ConfigurationProperty("preferredClient", IsRequired = false, DefaultValue = null)]
        public ClientKey PreferredClientKey
        {
            get { return (ClientKey) this["preferredClient"]; }
            set { this["preferredClient"] = value; }
        }

        [ConfigurationProperty("settings", IsRequired = false)]
        public KeyValueConfigurationCollection Settings
        {
            get { return (KeyValueConfigurationCollection) this["settings"]; }
            set { this["settings"] = value; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Settings are rendered as key=value pairs separated by a comma and a space, for
            // example a=1, b=2.
            foreach (string key in Settings.AllKeys)
            {
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}", key, Settings[key].Value);
            }

            // A null Type prints as an empty string instead of failing on FullName.
            return string.Format(CultureInfo.InvariantCulture, "Id={0}, Name={1}, Type={2}, PreferredClient={3}, Settings=({4})", Id, Name, Type != null ? Type.FullName : "", PreferredClientKey, builder);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DeviceConfigurationElement Clone()
        {
            DeviceConfigurationElement clone = new DeviceConfigurationElement
                                                   {
                                                       Id = Id,
                                                       Name = Name,
                                                       PreferredClientKey = PreferredClientKey,
                                                       Type = Type
                                                   };
            // Clearing first leaves the clone with only the entries copied below.
            clone.Settings.Clear();
            foreach (string key in Settings.AllKeys)
            {
                // Entries are added one by one, so edits to the clone's settings do not change
                // this element's collection.
                clone.Settings.Add(key, Settings[key].Value);
            }

            return clone;
        }
    }
}
