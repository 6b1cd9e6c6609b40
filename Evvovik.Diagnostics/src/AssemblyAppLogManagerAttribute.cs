/*
 * Names, on the entry assembly, the IAppLogManager type that AppLogManager instantiates as its
 * default; the constructor rejects a null type.
 */
namespace Evvovik.Diagnostics
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = true)]
    public class AssemblyAppLogManagerAttribute : Attribute
    {
        public AssemblyAppLogManagerAttribute(Type appLogManagerType)
        {
            if (appLogManagerType == null)
            {
                throw new ArgumentNullException("appLogManagerType");
            }
            
            this.AppLogManagerType = appLogManagerType;
        }

        public Type AppLogManagerType { get; set; }
    }
}
