/*
 * Copies a KeyValueConfigurationCollection into a NameValueCollection, one entry per key, with
 * each value converted to a string. A null collection gives null.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.ComponentModel;

namespace Evvovik.SivisionConnect.Server.Configuration
{
    internal static class ConfigurationHelper
    {
        public static NameValueCollection ToNameValueCollection(this KeyValueConfigurationCollection settings)
        {
            if (settings == null) 
            { 
                return null; 
            }

            NameValueCollection nameValueCollection = new NameValueCollection();
            foreach (string key in settings.AllKeys)
            {
                string value = settings[key].Value;
                if (value == null)
                {
                    // A null value still adds its key, so the result has as many keys as the
                    // source.
                    nameValueCollection.Add(key, null);
                }
                else
                {
                    // The converter is chosen by the value's runtime type and asked for the string
                    // form of the value.
                    TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
                    nameValueCollection.Add(key, converter.ConvertTo(value, typeof (string)) as string);
                }
            }
            return nameValueCollection;
        }
    }
}
