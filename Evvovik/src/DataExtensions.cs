using System;
using System.Linq;
using System.Text;

namespace Evvovik
{
    /// <summary>
    /// This class contains helper methods for byte arrays and arrays of <see cref="ushort"/>.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// Determines whether the beginning of this byte array matches the specified value.
        /// </summary>
        /// <param name="data">The byte array to analyze.</param>
        /// <param name="value">The value to seek.</param>
        /// <returns>True if value matches the beginning of data; otherwise, false.</returns>
        public static bool StartsWith(this byte[] data, byte[] value)
        {
            // Two nulls, or the same array twice, count as a match.
            if (object.ReferenceEquals(data, value))
                return true;
            // An empty value matches any data array that is not null.
            if (object.ReferenceEquals(data, null) || object.ReferenceEquals(value, null) || data.Length < value.Length)
                return false;
            // Compares against LongLength while the index is an int, so arrays are effectively
            // limited to int-sized indexes.
            for (int index = 0; index < value.LongLength; index++)
            {
                if (data[index] != value[index])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the beginning of this byte array matches the specified value.
        /// </summary>
        /// <param name="data">The byte array to analyze.</param>
        /// <param name="startIndex">The index at which the comparison should start.</param>
        /// <param name="value">The value to seek.</param>
        /// <returns>True if value matches the beginning of data; otherwise, false.</returns>
        public static bool StartsWith(this byte[] data, int startIndex, byte[] value)
        {
            if (object.ReferenceEquals(data, value))
                return true;
            // A negative startIndex passes this check and then fails on indexing. A startIndex
            // past the end returns false unless value is empty.
            if (object.ReferenceEquals(data, null) || object.ReferenceEquals(value, null) || data.Length - startIndex < value.Length)
                return false;
            for (int index = 0; index < value.Length; index++)
            {
                if (data[index + startIndex] != value[index])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a subset of the given byte array.
        /// </summary>
        public static byte[] SubArray(this byte[] data, int startIndex, int length)
        {
            byte[] whole = new byte[length];
            // ConstrainedCopy throws when startIndex plus length goes past the end of data, and
            // then nothing is copied.
            Array.ConstrainedCopy(data, startIndex, whole, 0, length);
            return whole;
        }
        /// <summary>
        /// Determines whether two byte arrays are equal.
        /// </summary>
        /// <param name="a">First array.</param>
        /// <param name="b">Second array.</param>
        /// <returns>True if arrays are equal; otherwise, false.</returns>
        public static bool Equal(this byte[] a, byte[] b)
        {
            if (object.ReferenceEquals(a, b))
                return true;
            if (object.ReferenceEquals(a, null) || object.ReferenceEquals(b, null))
                return false;
            // Arrays of different lengths are rejected before any element is compared.
            if (a.LongLength != b.LongLength)
                return false;
            for (int i = 0; i < a.LongLength; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Converts a byte array to an array of <see cref="ushort"/>.
        /// </summary>
        /// <param name="data">The byte array to be converted.</param>
        /// <param name="startIndex">The index to start from.</param>
        /// <param name="length">The number of array elements to convert.</param>
        /// <returns>The array converted to an array of <see cref="ushort"/>.</returns>
        public static ushort[] ToUInt16Array(this byte[] data, int startIndex, int length)
        {
            // Null input gives null rather than an exception; length counts output items, so 2 *
            // length bytes are read starting at startIndex.
            if (object.ReferenceEquals(data, null))
                return null;
            ushort[] items = new ushort[length];
            for (int index = 0; index < length; index++)
            {
                // Big-endian order: for example bytes 0x12, 0x34 give 0x1234.
                items[index] = (ushort)((ushort)(data[startIndex + (index * 2)] << 8) | data[startIndex + (index * 2) + 1]);
            }
            return items;
        }

        /// <summary>
        /// Converts an array of <see cref="ushort"/> to an array of bytes.
        /// </summary>
        /// <param name="items">An array of <see cref="ushort"/>.</param>
        /// <returns>An array of bytes.</returns>
        public static byte[] ToByteArray(this ushort[] items)
        {
            if (object.ReferenceEquals(items, null))
                return null;
            // Writes two bytes per item, high byte first, so the output is the inverse of
            // ToUInt16Array.
            byte[] data = new byte[items.Length * 2];
            for (int index = 0; index < items.Length; index++)
            {
                data[index * 2] = (byte)(items[index] >> 8);
                data[(index * 2) + 1] = (byte)(items[index] & 0xff);
            }
            return data;
        }

        /// <summary>
        /// Gets the number of bytes necessary for the specified array of <see cref="ushort"/> data.
        /// </summary>
        /// <param name="items">The array of <see cref="ushort"/> to evaluate.</param>
        /// <returns>The number of bytes.</returns>
        public static int SizeOf(this ushort[] items)
        {
            if (object.ReferenceEquals(items, null))
                return 0;
            // Two bytes per ushort, for example 3 items take 6 bytes; null counts as 0.
            return items.Length * 2;
        }

        /// <summary>
        /// Returns a hexadecimal string representation of a byte array.
        /// </summary>
        /// <param name="data">The byte array.</param>
        /// <param name="format">Hexadecimal format to use for each byte, either "X" or "x", or null for the default format.</param>
        /// <param name="delimiter">Delimiter string inserted between each pair of bytes.</param>
        /// <returns>The hexadecimal string representation.</returns>
        public static string ToString(this byte[] data, string format, string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            if (data != null && data.Length > 0)
            {
                foreach (byte item in data)
                {
                    // The delimiter goes only between bytes, never before the first or after the
                    // last.
                    if (sb.Length != 0)
                        sb.Append(delimiter);
                    sb.Append(item.ToString(format));
                }
            }
            return sb.ToString();
        }

    }
}
