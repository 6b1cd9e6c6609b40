/*
 * Stores and reads a per-service alternate port number in the registry under
 * SOFTWARE\companyName\productName, together with a companion ".timestamp" string value. The
 * setter writes the port to one hive, trying the local machine first and falling back to the
 * current user when access is denied, or deletes both values from both hives when given port 0.
 * The getter reads four hive and registry-view locations and keeps the entry with the newest
 * timestamp. Both methods build the same value name and share the timestamp format, so these must
 * change together.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Security;

namespace Evvovik.Win32
{
    public static class Registry
    {
        /// <summary>
        /// Sets the alternate port number.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="portNumber">The port number.</param>
        public static void SetAlternatePortNumber(string serviceName, ushort portNumber, string companyName = "Evvovik Dental Systems", string productName = "SIVISION connect")
        {
            // For a service name "Foo" this gives "alternateFooPortNumber", plus
            // "alternateFooPortNumber.timestamp" for the time of the write.
            string valueName = "alternate" + serviceName + "PortNumber";
            // A port of 0 removes the setting instead of storing 0.
            bool delete = portNumber == 0;
            if (delete)
            {
                // Index 0 is the current user hive and 1 the local machine; both are cleared so
                // the getter cannot find a leftover entry in either.
                for (int hkey = 0; hkey < 2; hkey++)
                {
                    RegistryKey reg = hkey == 0 ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
                    using (RegistryKey baseKey = reg.OpenSubKey("SOFTWARE"))
                    {
                        RegistryKey companyKey = baseKey.OpenSubKey(companyName);
                        RegistryKey productKey = null;
                        // Opening the product key for writing can be denied; the exception is
                        // swallowed so that hive is simply skipped.
                        try
                        {
                            productKey = companyKey != null ? companyKey.OpenSubKey(productName, true) : null;
                        }
                        catch (SecurityException)
                        {
                        }
                        if (productKey != null)
                        {
                            // Passing false makes a missing value a no-op instead of an error.
                            productKey.DeleteValue(valueName, false);
                            productKey.DeleteValue(valueName + ".timestamp", false);
                        }
                        if (productKey != null) productKey.Close();
                        if (companyKey != null) companyKey.Close();
                    }
                }
            }
            else
            {
                // Counts down so the local machine hive (1) is tried first and the current user
                // hive (0) only as a fallback.
                for (int hkey = 1; hkey >= 0; hkey--)
                {
                    RegistryKey reg = hkey == 0 ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
                    try
                    {
                        using (RegistryKey baseKey = reg.OpenSubKey("SOFTWARE", true))
                        {
                            // Missing company and product keys are created, so the first write
                            // builds the whole path.
                            RegistryKey companyKey = new ArrayList(baseKey.GetSubKeyNames()).Contains(companyName) ? baseKey.OpenSubKey(companyName, true) : baseKey.CreateSubKey(companyName);
                            RegistryKey productKey = new ArrayList(companyKey.GetSubKeyNames()).Contains(productName) ? companyKey.OpenSubKey(productName, true) : companyKey.CreateSubKey(productName);
                            if (productKey != null)
                            {
                                productKey.SetValue(valueName, portNumber, RegistryValueKind.DWord);
                                // Local time in the same invariant format that the getter parses
                                // with ParseExact.
                                productKey.SetValue(valueName + ".timestamp", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture), RegistryValueKind.String);
                            }
                            if (productKey != null) productKey.Close();
                            if (companyKey != null) companyKey.Close();
                        }
                    }
                    catch (SecurityException)
                    {
                        // The current user hive is the last option, so a denial there reaches the
                        // caller; a denial on the local machine moves on to the current user.
                        if (hkey == 0)
                            throw;
                        continue;
                    }
                    // Reached only after a successful write, so at most one hive receives the
                    // value.
                    break;
                }
            }
        }
        
        /// <summary>
        /// Gets the alternate port number.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <param name="defaultPortNumber">The default port number.</param>
        /// <returns>The alternate port number.</returns>
        public static ushort? GetAlternatePortNumber(string serviceName, ushort? defaultPortNumber, string companyName = "Evvovik Dental Systems", string productName = "SIVISION connect")
        {
            string valueName = "alternate" + serviceName + "PortNumber";
            // Both the native and the Wow6432Node view of each hive are read, so a value is found
            // whichever view it was written through.
            string[] paths = new string[4] { 
                @"HKEY_LOCAL_MACHINE\SOFTWARE\" + companyName + @"\" + productName, 
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\" + companyName + @"\" + productName,
                @"HKEY_CURRENT_USER\SOFTWARE\" + companyName + @"\" + productName,
                @"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\" + companyName + @"\" + productName
            };
            ushort? value = defaultPortNumber;
            DateTime timestamp = DateTime.MinValue;
            for (int i = 0; i < paths.Length; i++)
            {
                string path = paths[i];
                DateTime timestampNew;
                // A path with no timestamp gets MinValue plus i+1 seconds, e.g. 1 s for i=0 and 4
                // s for i=3, so when no path holds a stored timestamp the last path's result, its
                // port or else the default, is returned; any stored timestamp outranks all of
                // these.
                string defaultTimestamp = DateTime.MinValue.AddSeconds(i + 1).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                // The ?? covers a missing key, where GetValue returns null instead of the supplied
                // default.
                timestampNew = DateTime.ParseExact((string)Microsoft.Win32.Registry.GetValue(path, valueName + ".timestamp", defaultTimestamp) ?? defaultTimestamp, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                object valueNewObject = Microsoft.Win32.Registry.GetValue(path, valueName, defaultPortNumber.HasValue ? (object)defaultPortNumber.Value : null);
                // A missing port value falls back to defaultPortNumber even if that path has a
                // timestamp.
                ushort? valueNew = valueNewObject != null ? (ushort?)Convert.ToUInt16(valueNewObject) : defaultPortNumber;
                // Strictly greater, so on a tie the earlier path is kept; while value is null, the
                // next path replaces it regardless of its timestamp.
                if (value == null || timestampNew > timestamp)
                {
                    timestamp = timestampNew;
                    value = valueNew;
                }
            }
            return value;
        }
    }
}
