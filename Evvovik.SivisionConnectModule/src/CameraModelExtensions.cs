using System.Collections.Generic;
using System.Linq;

namespace Evvovik.SivisionConnect
{
    public static class CameraModelExtensions
    {
        /// <summary>
        /// One line for the log: each camera as "id | name | enabled"; "(none)" for no list.
        /// </summary>
        public static string ToLogMessage(this IEnumerable<CameraModel> cameras)
        {
            if (cameras == null)
            {
                return "(none)";
            }
            return "[" + string.Join("; ", cameras.Select(camera => camera.Id + " | " + camera.Name + " | " + (camera.Enabled ? "enabled" : "disabled"))) + "]";
        }
    }
}
