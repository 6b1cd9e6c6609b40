// Stand-in for the imaging host program's module API (V1): the host's settings pages and store.
using System;

namespace Evvovik.Api.Common.V1.Settings
{
    public enum SettingsScope
    {
        Station
    }

    /// <summary>
    /// Handed to a settings page when the host creates its view; the page reports whether it
    /// holds unsaved changes and whether its content is valid.
    /// </summary>
    public interface ISettingsContentController
    {
        void UpdateState(bool hasChanges, bool isValid);
    }

    /// <summary>
    /// A settings page: its scope, title and order among the section's pages.
    /// </summary>
    public abstract class SettingsCategoryConfiguration
    {
        protected SettingsCategoryConfiguration(SettingsScope scope, string title, int order)
        {
            Scope = scope;
            Title = title;
            Order = order;
        }

        public SettingsScope Scope { get; private set; }

        public string Title { get; private set; }

        public int Order { get; private set; }
    }

    /// <summary>
    /// A page with a view of type TView. The host stand-in shows no settings pages: it keeps their
    /// titles and never calls the view's factory, save or load.
    /// </summary>
    public class SettingsCategoryConfiguration<TView> : SettingsCategoryConfiguration
    {
        public SettingsCategoryConfiguration(SettingsScope scope, string title, int order,
                                             Func<ISettingsContentController, TView> createView,
                                             Action<TView> save, Action<TView> load)
            : base(scope, title, order)
        {
        }
    }

    /// <summary>
    /// Settings pages are registered into a section, which must be registered first.
    /// </summary>
    public interface ISettingsRegistrar
    {
        void RegisterSection(string sectionId);

        void Register(string sectionId, SettingsCategoryConfiguration category);
    }

    public interface ISettingsGateway
    {
        void Save(string key, object value, SettingsScope scope);

        /// <summary>
        /// The stored value, or default(T) when nothing is stored under the key.
        /// </summary>
        T TryLoad<T>(string key, SettingsScope scope);
    }
}
