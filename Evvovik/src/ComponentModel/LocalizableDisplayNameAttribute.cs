using System;
using System.ComponentModel;
using System.Resources;    //so we can call the resource manager

namespace Evvovik.ComponentModel
{
    /// <summary>
    /// A localizable display name attribute.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | 
        AttributeTargets.Method | 
        AttributeTargets.Property | 
        AttributeTargets.Event)]
    public class LocalizableDisplayNameAttribute : 
        DisplayNameAttribute
    {
        private Type _resType;

        /// <summary>
        /// Initializes a new instance of the
        /// LocalizableDisplayNameAttribute class.
        /// </summary>
        /// <param name="resId">Identifier for the resource.</param>
        /// <param name="resType">ResourceType.</param>
        public LocalizableDisplayNameAttribute(
            string resId, Type resType ) 
            : base(resId)
        {
            // Unlike the category and description attributes, this one can only be placed on
            // classes, methods, properties and events.
            _resType = resType;
        }

        /// <summary>
        /// Gets the display name for a property, event, or public void
        /// method.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public override string DisplayName
        {
            get
            {
                //resType is the type of the file that (auto)generated 
                //for your resx file. For example, for Resource1.resx
                //i.e. the type is Resource1
                ResourceManager resManager = 
                    new ResourceManager(_resType);
                // The raw display name passed in the constructor is used as the resource key, so
                // it must match a name in the resx file exactly.
                string localized = 
                    resManager.GetString(base.DisplayName);
                // A missing resource leaves the key itself as the visible display name.
                if (localized == null)
                    return base.DisplayName;
                else
                    return localized;
            }
        }
    }
}
