/*
 * Picks the process-wide IAppLogManager and hands out loggers from it. The default is built once,
 * when the class is first used. It tries an AssemblyAppLogManagerAttribute on the entry assembly,
 * then a type name in application settings, and finally a SimpleAppLogManager; a failing step is
 * written to Trace and the next one is tried. A CustomInstance, when set, takes precedence over
 * the default.
 */
namespace Evvovik.Diagnostics
{
#pragma warning disable 168

    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using Simple;

    public static class AppLogManager
    {
        private static readonly IAppLogManager DefaultInstance = CreateDefaultAppLogManager();

        public static IAppLogManager Instance
        {
            get { return CustomInstance ?? DefaultInstance; }
        }

        public static IAppLogManager CustomInstance { get; set; }

        private static IAppLogManager CreateDefaultAppLogManager()
        {
            try
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                var asmAppLogManagerAttributeList =
                    (AssemblyAppLogManagerAttribute[])
                    (assembly == null
                         ? new AssemblyAppLogManagerAttribute[0]
                         : Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyAppLogManagerAttribute), true));
                if (asmAppLogManagerAttributeList.Length > 0)
                {
                    // Only the first attribute is used. The nonPublic flag lets the manager type
                    // have a non-public parameterless constructor, as SimpleAppLogManager does.
                    return (IAppLogManager)Activator.CreateInstance(asmAppLogManagerAttributeList[0].AppLogManagerType, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while initializing AppLogManager from AssemblyAppLogManagerAttribute. Reason: " + ex);
            }

            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.AppLogManagerTypeName))
                {
                    return (IAppLogManager)Activator.CreateInstance(Type.GetType(Properties.Settings.Default.AppLogManagerTypeName), true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while initializing AppLogManager from application settings. Reason: " + ex);
            }

            Trace.WriteLine("Falling back to SimpleAppLogManager");
            return new SimpleAppLogManager();
        }

        public static IAppLog GetLogger(Type objectType)
        {
            // Instance is read on each call, so setting CustomInstance later affects only loggers
            // created afterwards.
            return Instance.CreateLogger(objectType);
        }
    }
}
