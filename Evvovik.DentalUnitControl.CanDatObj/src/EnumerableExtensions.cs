using System.Collections;
using System.Text;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Joins items with the delimiter, for log texts; null items give an empty string.
        /// </summary>
        public static string ToString(this IEnumerable items, string delimiter)
        {
            var builder = new StringBuilder();
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (builder.Length > 0)
                        builder.Append(delimiter);
                    builder.Append(item);
                }
            }
            return builder.ToString();
        }
    }
}
