/*
 * Locates the product's settings area in the Windows registry and reads and writes values there,
 * with separate keys for reading and writing. Reads use a key chosen among up to four machine-wide
 * and per-user locations and cached once found. Writes use a key created under HKLM, or under HKCU
 * when HKLM cannot be written, and each written value gets a companion timestamp value. The read
 * key can also be dumped recursively to a .reg-style text file or to an XML file.
 */
namespace Evvovik.SivisionConnect.Server.Shared
{
    using System;
    using System.Linq;
    using System.IO;
    using Microsoft.Win32;
    using Evvovik.SivisionConnect.Configuration;

    internal static class RegistryArea
    {
        /// <summary>
        /// Appended to a value name to form the companion value that SetValue fills with the write
        /// time, e.g. "instanceId" gets "instanceId.timestamp".
        /// </summary>
        private const string TimeStampExtension = ".timestamp";

        private const string SubkeyNameSoftware = "SOFTWARE";
        private const string SubkeyNameWow6432 = "Wow6432Node";
        private const string SubkeyNameEvvovik = "Evvovik Dental Systems";
        private const string SubkeyNameSivisionConnect = "SIVISION connect";

        /// <summary>
        /// The read key may be any of four locations and the write key one of two, so the two are
        /// cached separately; each stays null until its first successful lookup.
        /// </summary>
        private static RegistryKey _areaKeyToGetValues;
        private static RegistryKey _areaKeyToSetValues;

        #region To get values

        /// <summary>
        /// Return subkey by head key
        /// </summary>
        /// <param name="headKey">RegistryKey</param>
        /// <param name="subKeyNames">Names of  subkeys</param>
        /// <returns>RegistryKey or null</returns>
        private static RegistryKey GetSubKey(RegistryKey headKey, params string[] subKeyNames)
        {
            if (headKey == null)
                throw new ArgumentNullException("headKey");

            // Walks the path one name at a time from headKey, opening each level read-only; with
            // no names, headKey itself is returned.
            var registryKey = headKey;
            foreach (var subKeyName in subKeyNames)
            {
                // A blank name throws instead of being skipped.
                if (String.IsNullOrWhiteSpace(subKeyName))
                {
                    throw new ArgumentNullException("headKey");
                }

                var newRegistryKey = registryKey.OpenSubKey(subKeyName);
                // Stops at the first missing level, so the caller gets null rather than a partial
                // path.
                if (newRegistryKey == null)
                    return null;

                registryKey = newRegistryKey;
            }
            return registryKey;
        }

        /// <summary>
        /// Same SIVISION connect registry subkey is searched in the 4 possible locations
        /// but only the last source, with newest timestamp will be chosen
        /// </summary>
        /// <returns>RegistryKey (Microsoft Registry formatted)</returns>
        private static RegistryKey GetAreaKeyToGetValues()
        {
            // Default timestamps rise by one second per entry in list order, so when no candidate
            // holds a "dummy.timestamp" value the later entry wins: with only the HKLM and HKCU
            // keys present, their defaults are MinValue+1s and MinValue+3s and the HKCU key is
            // chosen.
            var candidates = new []
                                {
                                    // 2.63 documentation: "HKLM\SOFTWARE\Evvovik Dental Systems\SIVISION connect\"
                                    new { key = GetSubKey(Registry.LocalMachine, SubkeyNameSoftware, SubkeyNameEvvovik, SubkeyNameSivisionConnect),
                                        defaultTimestamp = FixFormatDateTimeConverter.Instance.ToString(DateTime.MinValue.AddSeconds(1)) },
                                    // 2.63 documentation: "HKLM\SOFTWARE\Wow6432Node\Evvovik Dental Systems\SIVISION connect\"
                                    new { key = GetSubKey(Registry.LocalMachine, SubkeyNameSoftware, SubkeyNameWow6432, SubkeyNameEvvovik, SubkeyNameSivisionConnect),
                                        defaultTimestamp = FixFormatDateTimeConverter.Instance.ToString(DateTime.MinValue.AddSeconds(2)) },
                                    // 2.63 documentation: "HKCU\Software\Evvovik Dental Systems\SIVISION connect\"
                                    new { key = GetSubKey(Registry.CurrentUser, SubkeyNameSoftware, SubkeyNameEvvovik, SubkeyNameSivisionConnect),
                                        defaultTimestamp = FixFormatDateTimeConverter.Instance.ToString(DateTime.MinValue.AddSeconds(3)) },
                                    // 2.63 documentation: "HCKU\Software\Wow6432Node\Evvovik Dental Systems\SIVISION connect\"
                                    new { key = GetSubKey(Registry.CurrentUser, SubkeyNameSoftware, SubkeyNameWow6432, SubkeyNameEvvovik, SubkeyNameSivisionConnect),
                                        defaultTimestamp = FixFormatDateTimeConverter.Instance.ToString(DateTime.MinValue.AddSeconds(4)) },
                                };

            // Missing keys drop out before sorting; for the rest "dummy.timestamp" is read by full
            // key name and parsed, and a real time written by SetValue for a value named "dummy"
            // outranks every default; equal timestamps keep list order because OrderByDescending
            // is stable.
            var candidate = candidates.Where(item => item.key != null)
                         .Select(item => new { key = item.key, 
                             val = Registry.GetValue(item.key.Name, "dummy", "foo"),
                             timestamp = FixFormatDateTimeConverter.Instance.FromString(Registry.GetValue(item.key.Name, "dummy.timestamp", item.defaultTimestamp).ToString())})
                         .OrderByDescending(row => row.timestamp)
                         .FirstOrDefault();
            // With no existing candidate the result is null, which GetValue treats as no area.
            if (candidate != null)
                return candidate.key;

            return null;
        }

        /// <summary>
        /// RegistryKey access
        /// </summary>
        internal static RegistryKey AreaKeyToGetValues
        {
            get
            {
                // A null result is not cached, so the four-location search repeats on every access
                // until one of the keys exists, e.g. after the first SetValue creates the write
                // key.
                return _areaKeyToGetValues ?? (_areaKeyToGetValues = GetAreaKeyToGetValues());
            }
        }

        internal static Object GetValue(string subKeyName, string valueName)
        {
            // subKeyName is appended directly to the key's full name, so it must be null, empty or
            // start with a backslash; the result is null when no area exists and, through the null
            // default, when the value or subkey is missing.
            return AreaKeyToGetValues == null ? null : Registry.GetValue(AreaKeyToGetValues.Name + subKeyName, valueName, null);
        } 
        #endregion

        #region To set values

        /// <summary>
        /// Return subkey by head key
        /// </summary>
        /// <param name="headKey">RegistryKey</param>
        /// <param name="subKeyNames">Names of subkeys</param>
        /// <returns>RegistryKey or null</returns>
        private static RegistryKey CreateSubKey(RegistryKey headKey, params string[] subKeyNames)
        {
            if (headKey == null)
                throw new ArgumentNullException("headKey");

            // Same walk as GetSubKey, but each level is opened or created writable, so the whole
            // path exists afterwards unless a level comes back null.
            var registryKey = headKey;
            foreach (var subKeyName in subKeyNames)
            {
                if (string.IsNullOrWhiteSpace(subKeyName))
                {
                    throw new ArgumentNullException("headKey");
                }

                var newRegistryKey = registryKey.CreateSubKey(subKeyName);
                if (newRegistryKey == null)
                    return null;

                registryKey = newRegistryKey;
            }
            return registryKey;
        }

        /// <summary>
        /// Get RegistryKey instance to write values
        /// </summary>
        /// <returns>RegistryKey (Microsoft Registry formatted)</returns>
        private static RegistryKey GetAreaKeyToSetValues()
        {
            try
            {   // at first use machine wide area
                // Writing and deleting a throwaway value checks that values can actually be stored
                // here; any exception, including one from a null key, moves on to the per-user
                // area.
                var key = CreateSubKey(Registry.LocalMachine, SubkeyNameSoftware, SubkeyNameEvvovik, SubkeyNameSivisionConnect);
                key.SetValue("probe", "test", RegistryValueKind.String);
                key.DeleteValue("probe");
                return key;
            }
            catch (Exception exc)
            {   // try user related area
                try
                {
                    var key = CreateSubKey(Registry.CurrentUser, SubkeyNameSoftware, SubkeyNameEvvovik, SubkeyNameSivisionConnect);
                    key.SetValue("probe", "test", RegistryValueKind.String);
                    key.DeleteValue("probe");
                    return key;
                }
                catch
                {
                    // When both areas fail, the exception from the machine-wide attempt is
                    // rethrown and the per-user one is dropped.
                    throw exc;
                } 
            }
        }

        /// <summary>
        /// RegistryKey access
        /// </summary>
        internal static RegistryKey AreaKeyToSetValues
        {
            get
            {
                // GetAreaKeyToSetValues throws rather than returning null, so a failure leaves the
                // cache empty and the write probe runs again on the next access.
                return _areaKeyToSetValues ?? (_areaKeyToSetValues = GetAreaKeyToSetValues());
            }
        }

        internal static void SetValue(string subKeyName, string valueName, object value, RegistryValueKind valueKind)
        {
            // Null means the area key itself; any other subKeyName must begin with a backslash
            // because it is concatenated to the key's full name, e.g. "\X" gives "<area>\X".
            if (subKeyName == null)
                subKeyName = string.Empty;
            if (subKeyName != string.Empty && !subKeyName.StartsWith("\\"))
                throw new ArgumentException("subKeyName");

            // Registry.SetValue creates the subkey if missing; the value is written first, then
            // its companion holding the current local time in the converter's fixed format.
            Registry.SetValue(AreaKeyToSetValues.Name + subKeyName, valueName, value, valueKind);
            Registry.SetValue(AreaKeyToSetValues.Name + subKeyName, valueName + TimeStampExtension, 
                FixFormatDateTimeConverter.Instance.ToString(DateTime.Now), RegistryValueKind.String);
        } 

        #endregion

        internal static void SaveAsRegFile(string fileName)
        {
            // File.CreateText overwrites an existing file, and the dump starts from the read key,
            // not the write key.
            var streamWriter = File.CreateText(fileName);
            var key = AreaKeyToGetValues;
            streamWriter.WriteLine("SIVISION connect Registry File Writer");
            SaveValuesInRegFile(key, streamWriter);

            streamWriter.Flush();
            streamWriter.Close();
        }

        private static void SaveValuesInRegFile(RegistryKey key, StreamWriter regFile)
        {
            // Each key gets a blank line and a bracketed header with its full name, then its
            // values, then its subkeys depth-first.
            regFile.WriteLine(Environment.NewLine + "[" + key.Name + "]");
            // DWORD values print as eight hex digits, e.g. 255 becomes dword:000000ff; every other
            // kind is written as its ToString text in quotes.
            foreach (var valueName in key.GetValueNames())
                regFile.WriteLine(key.GetValueKind(valueName) == RegistryValueKind.DWord ? "\"{0}\"=dword:{1:x8}" : "\"{0}\"=\"{1}\"", valueName, key.GetValue(valueName));
            foreach (var subkeyname in key.GetSubKeyNames())
                SaveValuesInRegFile(key.OpenSubKey(subkeyname), regFile);
        }

        internal static void SaveAsXmlFile(string fileName)
        {
            var streamWriter = File.CreateText(fileName);
            var xmlTextFile =
                new System.Xml.XmlTextWriter(streamWriter);

            var key = AreaKeyToGetValues;
            xmlTextFile.WriteStartDocument();
            // The root element wraps one RegistryKey element for the read key, which nests the
            // rest of the tree.
            xmlTextFile.WriteStartElement("RegistryArea");
            SaveValuesInXmlFile(key, xmlTextFile);

            xmlTextFile.WriteEndElement();
            xmlTextFile.WriteEndDocument();

            streamWriter.Flush();
            streamWriter.Close();
        }

        private static void SaveValuesInXmlFile(RegistryKey key, System.Xml.XmlTextWriter xmlTextFile)
        {
            // The element is closed only after the subkeys are written, so child RegistryKey
            // elements nest inside their parent.
            xmlTextFile.WriteStartElement("RegistryKey");
            xmlTextFile.WriteAttributeString("Name", key.Name);

            foreach (var valueName in key.GetValueNames())
            {
                xmlTextFile.WriteStartElement("RegistryValue");
                xmlTextFile.WriteAttributeString("Name", valueName);
                xmlTextFile.WriteAttributeString("Type", key.GetValueKind(valueName).ToString());
                // Data is the value's ToString text, so byte array or string array values appear
                // as their type name rather than their content.
                xmlTextFile.WriteAttributeString("Data", key.GetValue(valueName).ToString());
                xmlTextFile.WriteEndElement();
            }
            foreach (var subkeyname in key.GetSubKeyNames())
                SaveValuesInXmlFile(key.OpenSubKey(subkeyname), xmlTextFile);

            xmlTextFile.WriteEndElement();
        }
    }
}
