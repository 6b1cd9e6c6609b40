using System;
using System.Configuration;
using System.Net;

namespace Evvovik.DentalUnitControl.CanoIP.Configuration
{
    /// <summary>
    /// Attribute for IP address validation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IpAddressValidatorAttribute : ConfigurationValidatorAttribute
    {
        /// <summary>
        /// Gets the validator instance.
        /// </summary>
        /// <value>
        /// The validator instance.
        /// </value>
        public override ConfigurationValidatorBase ValidatorInstance
        {
            // A new validator is returned on every access; the validator keeps no state, so
            // sharing is not required.
            get { return new IpAddressValidator(); }
        }
    }
    
    /// <summary>
    /// Validator for IP address validation.
    /// </summary>
    public class IpAddressValidator : ConfigurationValidatorBase
    {
        /// <summary>
        /// Determines whether this instance can validate the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        ///   <c>true</c> if this instance can validate the specified type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanValidate(Type type)
        {
            return typeof (string).IsAssignableFrom(type);
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="val">The value to validate.</param>
        /// <exception cref="System.ArgumentException"/>
        public override void Validate(object val)
        {
            // The direct cast throws InvalidCastException for non-string values; CanValidate
            // limits use to string properties.
            string ip = (string) val;

            try
            {
                // Null, empty or whitespace-only values pass without parsing, which leaves the
                // address setting optional.
                if (!String.IsNullOrWhiteSpace(ip))
                {
                    IPAddress.Parse(ip);
                }
            }
            catch (Exception ex)
            {
                // Every parse failure is rethrown as ArgumentException with the original message,
                // so configuration callers see a single exception type.
                throw new ArgumentException(ex.Message, ex);
            }
        }
    }
}
