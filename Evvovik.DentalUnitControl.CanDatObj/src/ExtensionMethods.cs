/*
 * Helpers for CAN data objects. They pick an ObjDefinitionAttribute from a collection by name,
 * version and validity time. They read and write bit fields that are packed little-endian into
 * byte arrays. They convert between raw integer values and mapped types, with packed layouts for
 * DateTime and Version. GetRawValue and SetRawValue use the same bit numbering, and Decode and
 * Encode use the same DateTime and Version layouts, so each pair round-trips.
 * ObservableRangeCollection adds and removes a batch of items and raises one set of change
 * notifications for the whole batch.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// ExtensionMethods of ObjDefinitionAttribute Collections
    /// </summary>
    public static class ObjDefinitionAttributeExtensions
    {
        /// <summary>
        /// Finds the nearest attribute by name and version.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        /// <param name="asOf">As of.</param>
        /// <returns>nearest item or null</returns>
        public static ObjDefinitionAttribute FindNearest(
            this IEnumerable<ObjDefinitionAttribute> items, string name, Version version = null, DateTime asOf = default(DateTime))
        {
            // With neither a version nor a time there is nothing to match against, so the lookup
            // gives up rather than returning an arbitrary entry.
            if (ReferenceEquals(items, null) || (ReferenceEquals(version, null) && asOf == default(DateTime)))
            {
                return null;
            }

            // Only reached when a version was given; the search then covers entries valid up to
            // now.
            if (asOf == default(DateTime))
            {
                asOf = DateTime.UtcNow;
            }

            // An entry matches when the names are equal and its AsOf is not after asOf. It also
            // needs a compatible version: either version is null, or the majors are equal and the
            // entry's minor is not above the requested one. Example: for a request of 2.3, entries
            // 2.1, 2.4 and 3.0 leave only 2.1.
            var nearestItems = from item in items.OrderByDescending(item => item)
                where item.Name == name &&
                      (ReferenceEquals(item.Version, version) ||
                       ReferenceEquals(version, null) ||
                       ReferenceEquals(item.Version, null) ||
                       (item.Version.Major == version.Major && item.Version.Minor <= version.Minor)) &&
                      item.AsOf <= asOf
                select item;

            // The candidates are sorted by the attribute's own ordering, descending, so the first
            // match is the one that ordering ranks highest.
            return nearestItems.FirstOrDefault();
        }

        /// <summary>
        /// Finds the exact attribute by name, asOf and version.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        /// <param name="asOf">As of.</param>
        /// <returns></returns>
        public static ObjDefinitionAttribute Find(this IEnumerable<ObjDefinitionAttribute> items, string name,
            Version version = null, DateTime asOf = default(DateTime))
        {
            // Unlike FindNearest, a null version with no time is accepted here: it searches as of
            // now and matches only entries whose Version is null.
            if (asOf == default(DateTime))
            {
                asOf = DateTime.UtcNow;
            }

            // Version equality compares values, so 2.3 matches any 2.3 instance and not 2.3.0.
            return ReferenceEquals(items, null)
                ? null
                : (from item in items.OrderByDescending(item => item)
                   where item.Name == name && item.Version == version && item.AsOf <= asOf
                   select item)
                    .FirstOrDefault();
        }
    }

    /// <summary>
    /// DatObj Extensions
    /// </summary>
    public static class DatObjExtensions
    {
        /// <summary>
        /// The low bits masks
        /// </summary>
        internal static readonly byte[] LowerMasks = { 0x01, 0x03, 0x07, 0x0f, 0x1f, 0x3f, 0x7f, 0xff };
        /// <summary>
        /// The high bits masks
        /// </summary>
        internal static readonly byte[] UpperMasks = { 0x80, 0xc0, 0xe0, 0xf0, 0xf8, 0xfc, 0xfe, 0xff };


        /// <summary>
        /// Reads length bits starting at bit position. Bits are counted from the least significant
        /// bit of data[0] upward, so byte k holds bits 8k to 8k+7. Reading past the end of data
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static ulong GetRawValue(uint position, uint length, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The first and last bit of the field are located as a byte index plus a bit number
            // from 0 to 7 within that byte.
            var byteOf1 = position/8;
            var bitNrOf1 = (byte) (position%8);

            var byteOf2 = (position + length - 1)/8;
            var bitNrOf2 = (byte) ((position + length - 1)%8);

            ulong result;

            // When the field fits in a single byte, the bits below the first bit and the bits
            // above the last bit are masked away.
            if (byteOf1 == byteOf2)
            {
                // mask1 covers bits 0 to bitNrOf1-1, and mask2 covers bits bitNrOf2+1 to 7.
                // Example: position 3, length 4 gives mask 0x07 | 0x80 = 0x87 and inverse 0x78; a
                // data byte of 0xFF yields 0x78 >> 3 = 0x0F.
                var mask1 = (byte) (bitNrOf1 > 0 ? LowerMasks[bitNrOf1 - 1] : 0x00);
                var mask2 = bitNrOf2 < 7 ? UpperMasks[6 - bitNrOf2] : 0x00;
                var mask = mask1 | (byte) mask2;
                var maskInv = 0xff ^ mask;

                result = (byte) ((data[byteOf1] & maskInv) >> bitNrOf1);
            }
            else
            {
                // A multi-byte field is built from the most significant end down. First come bits
                // 0 to bitNrOf2 of the last byte, then each whole middle byte, from high index to
                // low, shifted in 8 bits at a time.
                result = (byte) (data[byteOf2] & LowerMasks[bitNrOf2]);

                for (var byteIdx = byteOf2 - 1;
                     byteIdx > byteOf1;
                     byteIdx--)
                {
                    result <<= 0x08;
                    result |= data[byteIdx];
                }

                // The first byte gives only its bits from bitNrOf1 upward, so the result is
                // shifted by that count. Example: position 4, length 8 over {0xAB, 0xCD} gives
                // 0x0D, then 0xD0, then 0xD0 | 0x0A = 0xDA.
                result <<= 0x08 - bitNrOf1;
                result |= (byte) ((data[byteOf1] & UpperMasks[7 - bitNrOf1]) >> bitNrOf1);
            }


            return result;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="datObj">The el.</param>
        /// <param name="data">The data.</param>
        /// <returns>
        /// raw value
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public static ulong GetRawValue(this DatObj datObj, byte[] data)
        {
            if (ReferenceEquals(datObj, null))
            {
                throw new ArgumentNullException("datObj");
            }

            return GetRawValue(datObj.Position, datObj.Length, data);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="datObj">The el.</param>
        /// <param name="data">The data.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static void SetRawValue(this DatObj datObj, byte[] data,
            ulong value)
        {
            if (ReferenceEquals(datObj, null))
            {
                throw new ArgumentNullException("datObj");
            }
            SetRawValue(datObj.Position, datObj.Length, data, value);
        }

        /// <summary>
        /// Writes the low length bits of value starting at bit position, in the bit order that
        /// GetRawValue reads; the other bits of data keep their values.
        /// </summary>
        public static void SetRawValue(uint position, uint length, byte[] data, ulong value)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Each value bit n goes to data bit position+n, and the bit is set or cleared
            // individually. With position 4, length 8 and value 0xDA, {0xAB, 0xCD} stays
            // unchanged, which mirrors the GetRawValue example.
            for (var bit = 0; bit < length; bit++)
            {
                var index = (position + bit) / 8;
                var mask = (byte) (1 << (int) ((position + bit) % 8));
                data[index] = ((value >> bit) & 1) != 0 ? (byte) (data[index] | mask) : (byte) (data[index] & ~mask);
            }
        }

        /// <summary>
        /// converts raw value into mapped value
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public static object Decode(this object rawValue, Type valueType)
        {
            // rawValue must not be null, since GetType is called on it. A value that already has
            // the target type is returned unchanged.
            if (rawValue.GetType() == valueType)
            {
                return rawValue;
            }

            if (valueType == typeof(DateTime))
            {
                // A DateTime is packed into 32 bits: year minus 2000 in bits 26-31, month in bits
                // 22-25, day in bits 17-21, hour in bits 12-16, minute in bits 6-11 and second in
                // bits 0-5. A ulong raw value is cut to its low 32 bits. A raw value that is
                // neither uint nor ulong throws InvalidCastException.
                var helper = rawValue is uint ? (uint)rawValue : (uint)(ulong)rawValue;

                // Raw 0 stands for the default DateTime. Raw 71434240 has only bits 26, 22 and 17
                // set, so it decodes to year offset 1, month 1, day 1, at time zero.
                return helper == 0
                    ? new DateTime()
                    : new DateTime(2000 + (int)(helper >> 26 & 0b00111111) , (int)(helper >> 22 & 0b00001111),
                        (int)(helper >> 17 & 0b00011111),
                        (int)(helper >> 12 & 0b00011111), (int)(helper >> 6 & 0b00111111), (int)(helper & 0b00111111));
            }
            if (valueType == typeof (Version))
            {
                // Major comes from bits 20-31 (12 bits) and minor from bits 0-19. Example: raw
                // 0x00200003 becomes Version 2.3. For ulong, any bits above 31 are dropped by the
                // major mask.
                return rawValue is uint
                    ? new Version(((int) (uint) rawValue >> 20) & 0b0000111111111111, ((int) (uint) rawValue) & 0xfffff)
                    : new Version((int) ((ulong) (rawValue) >> 20) & 0b0000111111111111, (int) ((ulong) (rawValue) & 0xfffff));
            }

            // Any other target goes through Convert.ChangeType, which throws for non-convertible
            // types and for values that do not fit the target.
            return Convert.ChangeType(rawValue, valueType);
        }

        /// <summary>
        /// converts raw value into mapped value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rawValue"></param>
        /// <returns></returns>
        public static T Decode<T>(this object rawValue)
        {
            // The boxed result is cast to T, so T must be exactly the type that Decode produces
            // for it.
            return (T) Decode(rawValue, typeof (T));
        }

        /// <summary>
        /// converts mapped value into raw value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="rawValueType"></param>
        /// <returns></returns>
        public static object Encode(this object value, Type rawValueType)
        {
            // value must not be null. A value that already has the raw type is returned as is.
            if (value.GetType() == rawValueType)
            {
                return value;
            }

            if (value is DateTime)
            {
                var dateTime = (DateTime) value;

                // The year field holds 6 bits, giving offsets 0-63, hence the upper limit of 2064.
                // The default DateTime is exempt because it encodes as 0.
                if(dateTime != default(DateTime) && (dateTime < new DateTime(2000, 1, 1) || dateTime >= new DateTime(2064, 1, 1)))
                {
                    throw new ArgumentOutOfRangeException("value", "value must be within [1.1.2000, 1.1.2064)");
                }

                // For a UInt32 target the packed value is boxed as uint. This uses the same layout
                // that Decode reads.
                if (rawValueType == typeof (UInt32))
                {
                    return dateTime == default(DateTime)
                        ? 0
                        : (uint) ((dateTime.Year - 2000) << 26 | dateTime.Month << 22 | dateTime.Day << 17 | dateTime.Hour << 12 | dateTime.Minute << 6 | dateTime.Second);
                }

                // Any other raw type receives the packed value boxed as ulong, including 0 for the
                // default DateTime.
                return dateTime == default(DateTime)
                    ? Convert.ToUInt64(0)
                    : (uint)((dateTime.Year - 2000) << 26 | dateTime.Month << 22 | dateTime.Day << 17 | dateTime.Hour << 12 | dateTime.Minute << 6 | dateTime.Second);
            }
            // This is the inverse of the Version layout in Decode. Major is masked to 12 bits and
            // minor to 20 bits, so Version 2.3 encodes to 0x00200003.
            if (value is Version)
            {
                var version = value as Version;

                if (rawValueType == typeof (UInt32))
                {
                    return (uint) ((version.Major & 0b0000111111111111) << 20 | version.Minor & 0xfffff);
                }

                return (ulong) (uint) ((version.Major & 0b0000111111111111) << 20 | version.Minor & 0xfffff);
            }
                
            // Other values go through Convert.ChangeType, which has the same failure cases as in
            // Decode.
            return Convert.ChangeType(value, rawValueType);
        }

        /// <summary>
        /// converts mapped value into raw value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Encode<T>(this object value)
        {
            return (T) Encode(value, typeof (T));
        }
    }
    /// <typeparam name="T"></typeparam>
    internal class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }


        /// <param name="collection"></param>
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }


        /// <param name="collection"></param>
        public void AddRange(IEnumerable<T> collection)
        {
            // A null or empty sequence returns without raising any event. The sequence is
            // enumerated up to three times (count, loop, list), so it must yield the same items
            // each time.
            if (ReferenceEquals(collection, null) || collection.Count() == 0)
            {
                return;
            }

            foreach (T arg in collection)
            {
                // Items are added to the inner list directly, so no per-item notification fires. A
                // single batch of notifications follows instead.
                Items.Add(arg);
            }

            // These are the same property names that ObservableCollection raises for single
            // changes; bound views re-read Count and the indexer from them.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Items[]"));
            // One Add event carries every added item as a list copy.
            OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, collection.ToList()));
        }

        /// <param name="collection"></param>
        public void RemoveRange(IEnumerable<T> collection)
        {
            // A null or empty sequence returns silently, and the sequence is enumerated several
            // times, as in AddRange.
            if (ReferenceEquals(collection, null) || collection.Count() == 0)
            {
                return;
            }

            foreach (T arg in collection)
            {
                // List.Remove drops only the first equal element for each argument.
                Items.Remove(arg);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Items[]"));
            OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, collection.ToList()));
        }
    }
}
