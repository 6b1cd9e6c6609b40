namespace Evvovik.DentalUnitControl.CanDatObj.Properties
{
    using System.Configuration;

    /// <summary>
    /// The library's application settings (section Evvovik.DentalUnitControl.CanDatObj.Properties.Settings).
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Type name of the ICompositeObjModelFactory that CompositeObjModelFactory.Default
        /// creates; empty means FileSystemCompositeObjModelFactory.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultCompositeObjModelFactoryType
        {
            get { return (string)this["DefaultCompositeObjModelFactoryType"]; }
        }
    }
}
