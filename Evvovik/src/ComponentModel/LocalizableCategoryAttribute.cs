using System;
using System.ComponentModel;  
using System.Resources;    //so we can call the resource manager

namespace Evvovik.ComponentModel
{
    /// <summary>A localizable property category attribute.</summary>
    [AttributeUsage(
          AttributeTargets.All)]
    public class LocalizableCategoryAttribute :
        CategoryAttribute
    {
        private Type _resType;

        /// <summary>Initializes a new instance of the LocalizableCategoryAttribute class.</summary>
        /// <param name="resId">Identifier for the resource.</param>
        /// <param name="resType">ResourceType.</param>
        public LocalizableCategoryAttribute(string resId, Type resType)
            : base(resId)
        {
            // The resource type is kept and the lookup is deferred until the category text is
            // requested, so the current UI culture is used at that point.
            _resType = resType;
        }
        /// <summary>Gets the localized string. This method exists to make integration easy (so
        /// that porting base app properties code would just require
        /// changing base class to LocalizableCategoryAttribute).</summary>
        /// <param name="value">The category.</param>
        /// <returns>The localized string.</returns>
        protected override string GetLocalizedString(string value)
        {
            //resType is the type of the file that (auto)generated 
            //for your resx file. For example, for Resource1.resx
            //i.e. the type is Resource1
            ResourceManager resManager =
                new ResourceManager(_resType);
            // The category string passed to the base constructor is used as the resource key.
            string localized = resManager.GetString(value);
            // A missing resource falls back to the base lookup, which returns the key or the
            // standard category name.
            if (localized == null)
                return base.GetLocalizedString(value);
            else
                return localized;
        }
    }
}
