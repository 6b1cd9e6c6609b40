using System;

namespace Evvovik.SivisionConnect.Factory
{
    /// <summary>
    /// Declares the range [MinValue, MaxValue] that a non-null value of a nullable integer property
    /// must lie in; null stays allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NullableIntegerValidatorAttribute : Attribute
    {
        private int _MinValue = int.MinValue;
        private int _MaxValue = int.MaxValue;

        public int MinValue
        {
            get { return _MinValue; }
            set { _MinValue = value; }
        }

        public int MaxValue
        {
            get { return _MaxValue; }
            set { _MaxValue = value; }
        }
    }
}
