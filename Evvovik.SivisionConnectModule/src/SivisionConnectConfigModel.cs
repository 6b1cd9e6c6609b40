/*
 * Keeps the station's camera list, with an Enabled flag for each camera, in step with the camera
 * client and the stored settings. The constructor subscribes to camera-list changes, takes the
 * current list, registers a settings page, loads the stored configuration and pushes mount states
 * to the client. Each merge rebuilds CameraCollection on the dispatcher from the client's list and
 * takes each camera's Enabled flag from the stored entry with the same Id. Load and save both go
 * through the settings gateway under "CameraConfiguration" at station scope, and both end with
 * mount states sent back to the client.
 */
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Api.Common.V1.Settings;
using Evvovik.Shared.Settings;
using Evvovik.Shared.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Evvovik.SivisionConnect
{
    public class SivisionConnectConfigModel
    {
        private readonly ILogger _logger;
        /// <summary>
        /// This one instance lives as long as the model and is cleared and refilled, never
        /// replaced, so bindings to CameraCollection stay attached.
        /// </summary>
        private readonly ObservableCollection<CameraModel> _cameraCollection = new ObservableCollection<CameraModel>();

        private readonly CameraClientModel                 _cameraClient;
        private readonly ISettingsGateway                  _settingsGateway;
        private readonly DispatcherContext                 _dispatcherContext;

        private          CameraConfiguration               _cameraConfiguration;
        private          List<CameraModel>                 _sivisionConnectCameraList;
        private          ISettingsContentController        _currentSettingsContentController;

        public event PropertyChangedEventHandler PropertyChanged;

        public SivisionConnectConfigModel(CameraClientModel cameraClient, ISettingsRegistrar settingsRegistrar, ILoggerFactory loggerFactory,
                                          ISettingsGateway settingsGateway, DispatcherContext dispatcherContext, PluginSettings pluginSettings)
        {
            _logger            = loggerFactory.GetLogger("SivisionConnect");
            _cameraClient      = cameraClient;
            _settingsGateway   = settingsGateway;
            _dispatcherContext = dispatcherContext;

            // The handler is subscribed before the first fetch, so a list change reported after
            // this point is still merged.
            _cameraClient.CameraListChangedEvent += _cameraClient_CameraListChangedEvent;
            _sivisionConnectCameraList            = _cameraClient.GetCameraList();

            _logger.Info("SivisionConnect CameraList collected: " + _sivisionConnectCameraList.ToLogMessage());

            // Ensure the video plugin settings section is registered
            pluginSettings.EnsureVideoPluginSettingsSectionRegistered();

            CreateSettings(settingsRegistrar);
            LoadConfiguration();
            // This runs after the merge in LoadConfiguration, so the client receives states taken
            // from the merged collection.
            SetCameraMountStates();
        }

        /// <summary>
        /// The merge reuses the configuration as last loaded or saved and does not reload it.
        /// Enabled flags toggled on the page but not saved are therefore reset to their stored
        /// values.
        /// </summary>
        void _cameraClient_CameraListChangedEvent(object sender, CameraListChangedEventArgs e)
        {
            _logger.Info("SivisionConnect CameraList changed: " + e.CameraList.ToLogMessage());
            _sivisionConnectCameraList = e.CameraList;
            MergeCameraListWithConfig();
            SetCameraMountStates();
        }

        private void CreateSettings(ISettingsRegistrar settingsRegistrar)
        {
            settingsRegistrar.Register(
                 Evvovik.Shared.Properties.Resources.VideoSettingsID,
                 new SettingsCategoryConfiguration<SivisionConnectConfigView>
                 (
                      SettingsScope.Station,
                      Evvovik.SivisionConnect.Resources.Properties.Resources.SivisionConnectSettings,
                      2,
                       settingsContentController =>
                       {
                           // The controller is kept so that later merges and camera edits can
                           // report state to the page. Until the page is first created it stays
                           // null, and those calls are skipped.
                           _currentSettingsContentController = settingsContentController;
                           return new SivisionConnectConfigView(new SivisionConnectConfigViewModel(this));
                       },
                      view => SaveConfiguration(),
                      view => LoadConfiguration()
                  ));

            _logger.Info("Settings created.");
        }

        private void SaveConfiguration()
        {
            if (_cameraConfiguration != null)
            {
                // A copy of the live collection replaces the stored one, so cameras missing from the
                // current list are dropped from the saved configuration.
                _cameraConfiguration.CameraConfigurations = new ObservableCollection<CameraModel>(CameraCollection);
                // Saving also refreshes _cameraConfiguration in memory, so a later list change
                // merges against the saved flags.
                _settingsGateway.Save("CameraConfiguration", _cameraConfiguration, SettingsScope.Station);
            }
            else
            {
                _logger.Error("Cannot save CameraConfiguration, _cameraConfiguration = null.");
            }

            SetCameraMountStates();
        }

        private void LoadConfiguration()
        {
            try
            {
                _logger.Info("[LoadConfiguration] LoadStationSpecificConfigurationFor CameraConfiguration.");
                // If nothing is stored, or the stored entry has no camera list, an empty
                // configuration is used. The merge then finds no matches and enables every camera.
                _cameraConfiguration = _settingsGateway.TryLoad<CameraConfiguration>("CameraConfiguration", SettingsScope.Station);

                if (_cameraConfiguration == null)
                {
                    _cameraConfiguration = new CameraConfiguration();
                }
                if (_cameraConfiguration.CameraConfigurations == null)
                {
                    _logger.Info("No configuration found, creating new CameraConfiguration.");
                    _cameraConfiguration.CameraConfigurations = new ObservableCollection<CameraModel>();
                }

                MergeCameraListWithConfig();
            }
            catch (Exception ex)
            {
                // On failure _cameraConfiguration keeps its previous value, possibly null, and no
                // merge runs.
                _logger.Error("Cannot get CameraConfigurations from Config.", ex);
            }
        }

        private void MergeCameraListWithConfig()
        {
            if (_sivisionConnectCameraList != null)
            {
                ObservableCollection<CameraModel> listNew = new ObservableCollection<CameraModel>();
                foreach (var camera in _sivisionConnectCameraList)
                {
                    // If no configuration is loaded, each camera keeps the Enabled value the
                    // client gave it.
                    if (_cameraConfiguration != null && _cameraConfiguration.CameraConfigurations != null)
                    {
                        // The cast to bool? lets "no stored entry" (null) differ from a stored
                        // false. For example, a stored entry with the same Id and Enabled false
                        // gives false, while an Id with no stored entry gives null, so the camera
                        // is enabled.
                        var checkedState = _cameraConfiguration.CameraConfigurations.Where(storedCamera => storedCamera.Id.Equals(camera.Id)).Select(storedCamera => (bool?)storedCamera.Enabled).FirstOrDefault();
                        camera.Enabled = checkedState ?? true;
                    }

                    listNew.Add(camera);
                }

                // The collection is changed only through the dispatcher. Handlers are removed from
                // the old models before the clear, so replaced cameras no longer mark the page as
                // changed.
                _dispatcherContext.Invoke(() =>
                    {
                        foreach (var cameraModel in CameraCollection)
                        {
                            cameraModel.PropertyChanged -= CameraPropertyChanged;
                        }

                        CameraCollection.Clear();
                        foreach (var model in listNew)
                        {
                            CameraCollection.Add(model);
                            model.PropertyChanged += CameraPropertyChanged;
                        }
                        OnPropertyChanged("CameraCollection");
                    });

                // A merge passes false as the first argument, while CameraPropertyChanged passes
                // true after a user edit.
                if (_currentSettingsContentController != null)
                {
                    _currentSettingsContentController.UpdateState(false, true);
                }

                _logger.Info("SivisionConnect camera list merged with config camera list. Result: {0}.", listNew.ToLogMessage());
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<CameraModel> CameraCollection
        {
            get { return _cameraCollection; }
        }

        /// <summary>
        /// A change to any property of any camera in the collection calls this handler.
        /// </summary>
        private void CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_currentSettingsContentController != null)
            {
                _currentSettingsContentController.UpdateState(true, true);
            }
        }

        private void SetCameraMountStates()
        {
            if (_cameraClient != null)
            {
                // The client receives a copy of the collection, so later rebuilds of
                // CameraCollection do not change the list it was given.
                _cameraClient.SetCameraMountStates(new List<CameraModel>(CameraCollection));
            }
        }
    }
}
