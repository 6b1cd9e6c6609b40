using System;
using System.Collections.Generic;
using System.Configuration;

using Evvovik.Diagnostics;

namespace Evvovik.Configuration
{
    /// <summary>
    /// Class to manage config file.
    /// </summary>
    public class AppConfig
    {
        private System.Configuration.Configuration m_Configuration;
        private Dictionary<string, string> m_DefaultValues;

        #region .ctor

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="configFilePath">Path and name of config file.</param>
        public AppConfig( string configFilePath )
        {
            // A null or empty path is only logged and the constructor carries on into
            // OpenExeConfiguration.
            if ( string.IsNullOrEmpty( configFilePath ) )
            {
                AppLog.WriteEntry( this, AppLogEntryType.Error,
                    "Config file path null/empty." );
            }
            try
            {
                // If this fails, m_Configuration stays null and GetValue returns only the
                // registered defaults.
                m_Configuration = ConfigurationManager.
                    OpenExeConfiguration( configFilePath );
            }
            catch (ConfigurationErrorsException)
            {
                AppLog.WriteEntry( this, AppLogEntryType.Error,
                    "Config file not found. Working with " +
                    "default values." );
            }
            // Defaults are registered after construction through AddDefaultValue, so every key
            // read later must be added first.
            m_DefaultValues = new Dictionary<string, string>();
        }

        #endregion .ctor

        /// <summary>
        /// Add a value from default to the inner values dictionary.
        /// </summary>
        public void AddDefaultValue( string key, string value )
        {
            // Adding a duplicate key throws ArgumentException.
            m_DefaultValues.Add( key, value );
        }

        /// <summary>
        /// Method to get a value from the open config file.
        /// </summary>
        /// <param name="key">Key to search in config file.</param>
        /// <returns>String with the value.</returns>
        public string GetValue( string key )
        {
            // Throws KeyNotFoundException when no default was registered, even if the config file
            // holds the key.
            string value = m_DefaultValues[key];
            if ( m_Configuration != null )
            {
                try
                {
                    // A key missing from appSettings makes the indexer return null, so .Value
                    // throws; that exception is caught and the default is kept.
                    value = m_Configuration.AppSettings.Settings[key].Value;
                }
                catch ( NullReferenceException )
                {
                    AppLog.WriteEntry( this, AppLogEntryType.Error,
                            "Key not found in config file. Working with " +
                            "default value." );
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the given model-dependant default value.
        /// </summary>
        /// <param name="key">The key to retrieve.</param>
        /// <returns>The model-dependant default value.</returns>
        public string GetDefaultValue( string key )
        {
            // Throws KeyNotFoundException for keys that were never added.
            return m_DefaultValues[key];
        }

        #region Logging

        static IAppLog AppLog = AppLogManager.GetLogger( typeof( AppConfig ) );

        #endregion Logging
    }
}
