using System;

namespace Evvovik.ComponentModel
{
    /// <summary>
    /// Provides data for the EventHandler that can be handled in an event handler.
    /// </summary>
    public class HandledEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the HandledEventArgs class.
        /// </summary>
        public HandledEventArgs()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the HandledEventArgs class. 
        /// </summary>
        /// <param name="defaultHandledValue">The default value for the Handled property.</param>
        public HandledEventArgs(bool defaultHandledValue)
        {
            // Handled starts as whatever the caller passes, so a subclass can decide whether
            // events start handled or unhandled; the parameterless constructor leaves it false.
            this.Handled = defaultHandledValue;
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the event has been handled in the event handler.
        /// </summary>
        public bool Handled
        {
            get;
            set;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Gives "Handled=True" or "Handled=False", using bool's own string form.
            return "Handled=" + this.Handled;
        }
    }
}
