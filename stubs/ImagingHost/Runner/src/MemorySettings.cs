// Stand-in for the imaging host program: its settings pages and settings store, kept in memory.
using System;
using System.Collections.Generic;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Api.Common.V1.Settings;

namespace Evvovik.ImagingHost
{
    public class MemorySettings : ISettingsRegistrar, ISettingsGateway
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, List<SettingsCategoryConfiguration>> _sections = new Dictionary<string, List<SettingsCategoryConfiguration>>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly ILogger _logger;

        public MemorySettings(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLogger("Host.Settings");
        }

        public void RegisterSection(string sectionId)
        {
            lock (_sync)
            {
                if (_sections.ContainsKey(sectionId))
                {
                    throw new InvalidOperationException("Settings section already registered: " + sectionId);
                }
                _sections.Add(sectionId, new List<SettingsCategoryConfiguration>());
            }
            _logger.Info("Section registered: {0}", sectionId);
        }

        public void Register(string sectionId, SettingsCategoryConfiguration category)
        {
            lock (_sync)
            {
                List<SettingsCategoryConfiguration> pages;
                if (!_sections.TryGetValue(sectionId, out pages))
                {
                    throw new InvalidOperationException("Settings section not registered: " + sectionId);
                }
                pages.Add(category);
            }
            _logger.Info("Page registered in {0}: {1} ({2}, order {3})", sectionId, category.Title, category.Scope, category.Order);
        }

        public void Save(string key, object value, SettingsScope scope)
        {
            lock (_sync)
            {
                _values[scope + "/" + key] = value;
            }
            _logger.Info("Saved {0}/{1}", scope, key);
        }

        public T TryLoad<T>(string key, SettingsScope scope)
        {
            object value;
            lock (_sync)
            {
                _values.TryGetValue(scope + "/" + key, out value);
            }
            return value is T ? (T)value : default(T);
        }
    }
}
