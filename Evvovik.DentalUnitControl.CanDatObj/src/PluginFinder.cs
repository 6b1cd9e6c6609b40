/*
 * Searches assembly files for composite model types to load. Scan(paths) filters the paths by file
 * name and loads each assembly in parallel. It passes each assembly to Scan(assemblies), which
 * reflects over every type. The result is an array of "type full name,assembly code base" strings,
 * one for each type that implements ICompositeObjModel and carries an ObjDefinitionAttribute.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// MarshalByRefObject lets a caller in another application domain use an instance through a
    /// proxy.
    /// </summary>
    [Serializable]
    internal class PluginFinder : MarshalByRefObject, IPluginFinder
    {
        #region Public Methods and Operators

        public string[] Scan(string[] paths)
        {
            var result = new List<string>();

            // Only file names starting with "evvovik." or ending in ".xml.dll", in any case, are
            // loaded. Results come in no fixed order.
            Parallel.ForEach(
                paths.Where(path => !string.IsNullOrEmpty(path) && (Path.GetFileName(path).ToLowerInvariant().StartsWith("evvovik.") || Path.GetFileName(path).ToLowerInvariant().EndsWith(".xml.dll"))), 
                path => 
                    {
                        try
                        {
                            var found = this.Scan(Assembly.LoadFrom(path));
                            // Parallel iterations share the list, so additions are serialized
                            // under a lock on it.
                            lock (result)
                            {
                                result.AddRange(found);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A file that fails to load or reflect, for example through
                            // ReflectionTypeLoadException from GetTypes, is logged and skipped,
                            // and the scan continues.
                            Trace.TraceWarning("Error scanning " + path + ". Reason: " + ex);
                        }
                    });

            return result.ToArray();
        }

        /// <summary>
        /// The interface and the attribute are matched by full name, not by Type identity. A type
        /// that refers to a separately loaded copy of these types therefore still matches. The
        /// interface lookup ignores case.
        /// </summary>
        public string[] Scan(params Assembly[] assemblies)
        {
            // find all composite model types, which have an ObjDefinitionAttribute
            var items = from assembly in assemblies

                    from type in assembly.GetTypes()
                    where type.GetInterface(typeof(ICompositeObjModel).FullName, true) != null
                          && type.GetCustomAttributes(true).FirstOrDefault(attr => attr.GetType().ToString().Contains(typeof(ObjDefinitionAttribute).FullName)) != null

                        select type.FullName + "," + assembly.CodeBase;

            return items.ToArray();
        }

        #endregion
    }
}
