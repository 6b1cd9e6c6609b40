using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// Calls the subscribers of a message event one by one.
    /// </summary>
    public static class CanMessageHelper
    {
        /// <summary>
        /// Calls each delegate with args in order. A throwing subscriber does not keep the later
        /// ones from their call; after all ran, the first exception is rethrown as its subscriber
        /// threw it.
        /// </summary>
        public static void Invoke(Delegate[] delegates, object[] args)
        {
            if (ReferenceEquals(delegates, null))
                return;
            Exception first = null;
            foreach (var item in delegates)
            {
                try
                {
                    item.DynamicInvoke(args);
                }
                catch (TargetInvocationException x)
                {
                    first = first ?? x.InnerException ?? x;
                }
            }
            if (first != null)
                ExceptionDispatchInfo.Capture(first).Throw();
        }
    }
}
