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
    /// A settings page: the host creates its view on demand and calls save or load with it.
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

        public abstract object CreateView(ISettingsContentController controller);

        public abstract void Save(object view);

        public abstract void Load(object view);
    }

    public class SettingsCategoryConfiguration<TView> : SettingsCategoryConfiguration
    {
        private readonly Func<ISettingsContentController, TView> _createView;
        private readonly Action<TView> _save;
        private readonly Action<TView> _load;

        public SettingsCategoryConfiguration(SettingsScope scope, string title, int order,
                                             Func<ISettingsContentController, TView> createView,
                                             Action<TView> save, Action<TView> load)
            : base(scope, title, order)
        {
            _createView = createView;
            _save = save;
            _load = load;
        }

        public override object CreateView(ISettingsContentController controller)
        {
            return _createView(controller);
        }

        public override void Save(object view)
        {
            _save((TView)view);
        }

        public override void Load(object view)
        {
            _load((TView)view);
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
