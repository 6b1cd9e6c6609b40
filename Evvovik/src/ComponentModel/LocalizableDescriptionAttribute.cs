using System;
using System.ComponentModel;    //so we can use attribute
using System.Resources;    //so we can call the resource manager

namespace Evvovik.ComponentModel
{
    /// <summary>A localizable description attribute.</summary>
    [AttributeUsage(
          AttributeTargets.All)]
    public class LocalizableDescriptionAttribute :
        DescriptionAttribute
    {
        private Type _resType;

        /// <summary>
        /// Initializes a new instance of the
        /// LocalizableDescriptionAttribute class.
        /// </summary>
        /// <param name="resId">Identifier for the resource.</param>
        /// <param name="resType">ResourceType.</param>
        public LocalizableDescriptionAttribute(
              string resId, Type resType)
            : base(resId)
        {
            // A null resource type makes the ResourceManager constructor throw each time
            // Description is read.
            _resType = resType;
        }

        /// <summary>
        /// Gets the description stored in this attribute.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                //resType is the type of the file that (auto)generated 
                //for your resx file. For example, for Resource1.resx
                //i.e. the type is Resource1
                ResourceManager resManager =
                    new ResourceManager(_resType);
                // A new ResourceManager is built on every read, and the unlocalized description is
                // used as the resource key.
                string localized = resManager.GetString(base.Description);
                // When the key is not in the resource file, the raw key text is shown.
                if (localized == null)
                    return base.Description;
                else
                    return localized;
            }
        }
    }
}
