/*
 * Holds an observable list of camera models, tagged with a fixed type identifier string.
 */
using System.Collections.ObjectModel;

namespace Evvovik.SivisionConnect
{
    public class CameraConfiguration
    {
        public const string TypeIdentifier = "CameraConfiguration";

        public ObservableCollection<CameraModel> CameraConfigurations { get; set; }

        public CameraConfiguration() {}
    }
}
