/*
 * Supplies a process-wide ICompositeObjModelFactory through the Default property. The first read
 * builds it lazily under a lock from the type name in Settings.Default. If no name is set, it
 * falls back to FileSystemCompositeObjModelFactory and creates that type's DefaultPath directory
 * first when it is missing. A caller may replace the instance at any time, and assigning null
 * makes the next read rebuild it from the settings.
 */
using System;
using System.IO;
using Evvovik.DentalUnitControl.CanDatObj.Properties;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public static class CompositeObjModelFactory
    {
        private static readonly object SyncRoot = new object();
        private static ICompositeObjModelFactory _Default;

        public static ICompositeObjModelFactory Default {
            get {
                // Double-checked locking: the unlocked test keeps later reads cheap, and the test
                // repeated inside the lock stops two threads that both saw null from each building
                // a factory.
                if (_Default == null) {
                    // acquire lock
                    lock (SyncRoot) {
                        if (_Default == null) {
                            // get from config
                            _Default = InitializeDefaultFactory();
                        }
                    }
                }
                return _Default;
            }

            set {
                if (!ReferenceEquals(value, _Default)) {
                    // acquire lock
                    lock (SyncRoot) {
                        if (!ReferenceEquals(value, _Default)) {
                            _Default = value;
                        }
                    }
                }
            }
        }

        internal static ICompositeObjModelFactory InitializeDefaultFactory() {
            // get the factory type name from the config
            var typeName = !string.IsNullOrWhiteSpace(Settings.Default.DefaultCompositeObjModelFactoryType)
                ? Settings.Default.DefaultCompositeObjModelFactoryType
                : typeof (FileSystemCompositeObjModelFactory).FullName;
            var factoryType = Type.GetType(typeName);
            if (factoryType == typeof (FileSystemCompositeObjModelFactory) && !Directory.Exists(FileSystemCompositeObjModelFactory.DefaultPath)) {
                Directory.CreateDirectory(FileSystemCompositeObjModelFactory.DefaultPath);
            }
            return (ICompositeObjModelFactory) Activator.CreateInstance(factoryType);
        }
    }
}
