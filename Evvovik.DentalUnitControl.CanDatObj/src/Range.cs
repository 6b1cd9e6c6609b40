/*
 * Closed interval over a value type, where a null bound leaves that side open. AssertInRange
 * rejects a null value. With From 1 and To 5 it accepts 1 and 5 but rejects 6, throwing
 * ArgumentOutOfRangeException unless throwExceptions is false.
 */
using System;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class Range<T> : IRange<T>
        where T : struct, IComparable<T>
    {
        public Range(T? from = null, T? to = null) {
            From = from;
            To = to;
        }

        public T? From { get; protected internal set; }

        public T? To { get; protected internal set; }

        public bool AssertInRange(T? value, bool throwExceptions = true) {
            var inRange = value != null &&
                          (From == null || value.Value.CompareTo(From.Value) >= 0) &&
                          (To == null || value.Value.CompareTo(To.Value) <= 0)
                ;
            if (!inRange) {
                if (throwExceptions) {
                    throw new ArgumentOutOfRangeException();
                }
            }
            return inRange;
        }
    }
}
