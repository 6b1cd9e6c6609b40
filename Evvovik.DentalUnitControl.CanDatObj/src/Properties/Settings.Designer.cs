namespace Evvovik.DentalUnitControl.CanDatObj.Properties
{
    using System.CodeDom.Compiler;
    using System.Configuration;

    internal sealed partial class Settings
    {
        #region Constructors

        public Settings()
        {
        }

        #endregion

        #region Methods

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        #endregion
    }
}
