/*
 * Lazily creates one shared object per T, typed as TInstance, on the first read of Instance. The
 * concrete type can be named in application settings under a key built from T's name. If that type
 * cannot be loaded or built, T itself is built through its possibly non-public constructor. After
 * construction, a parameterless method named Initialize is called if present, and only then is the
 * object published. A failure is remembered and rethrown on every later access. Subclasses can
 * replace the object through the protected setter and override Dispose(bool) to release resources.
 */
using System;
using System.Reflection;

namespace Evvovik.SivisionConnect.Server.Shared
{       
    internal abstract class Singleton<T, TInstance> : IDisposable where TInstance : class
    {
        // singleton instance
        static TInstance _Instance;
        
        public static TInstance Instance
        {
            get
            {
                Singleton<T, TInstance>.Initialize();
                
                return Singleton<T, TInstance>._Instance;
            }

            protected set
            {
                Singleton<T, TInstance>._Instance = value;
            }
        }

        /// <summary>
        /// Set only when creation has failed and never cleared, so later reads of Instance rethrow
        /// the stored exception without trying again.
        /// </summary>
        private static Exception InitializationException { get; set; }
        
        private static void Initialize()
        {
            if(Singleton<T, TInstance>.InitializationException != null) 
            {
                throw Singleton<T, TInstance>.InitializationException;
            }
            
            // Checked again inside the lock so that only the first of several racing threads
            // creates the object; the others find it set once they get the lock.
            if (Singleton<T, TInstance>._Instance == null)
            {
                lock (typeof(T))
                {
                    if (Singleton<T, TInstance>._Instance == null)
                    {
                        try
                        {
                            TInstance instance;
                           	
                           	try
                           	{
                           		// For a T named Cache the key is "CacheTypeName"; a missing or
                           		// empty setting means T itself is used.
                           		string typeNameKey = typeof(T).Name + "TypeName";
                           		
                           		string typeName = 
                           			Properties.Settings.Default.PropertyValues[typeNameKey] != null ?
                           				(string)Properties.Settings.Default.PropertyValues[typeNameKey].PropertyValue :
                           				null;
                           				
                           		Type type = 
                           			string.IsNullOrEmpty(typeName) ?
                           				typeof(T) :
                           				Type.GetType(typeName);
                           			
                           		// If the named type cannot be resolved, Type.GetType returns null
                           		// and CreateInstance throws, which lands in the fallback below.
                           		instance = 
                           			(TInstance)Activator.CreateInstance(
                           				type,
                           				true // non public constructors
                            		);
                            }
                            catch(Exception)
                            {
                            	// try again with default type
                                instance = 
                                	(TInstance)Activator.CreateInstance(
                                		typeof(T),
                                    	true // non public constructors                                
                                	);
                            }
                            
                            // Looks for an instance method named Initialize that takes no
                            // arguments, whatever its visibility.
                            MethodInfo initialize =
                                instance.GetType().GetMethod(
                                    "Initialize",
                                	( // Do not use BindingFlags.IgnoreCase!!! Name clashes with System.IDisposable.Dispose() while Xamarin generates the binary-file of the c#-code  
                                        BindingFlags.Instance | 
                                        BindingFlags.Public | 
                                        BindingFlags.NonPublic | 
                                        BindingFlags.InvokeMethod
                                    ),
                                    null,
                                    new Type[] {},
                                    null
                                );
                                
                            if(initialize != null)
                            {
                                initialize.Invoke(instance, null);
                            }
                                                        
                            // Assigned only after Initialize has run, so the object is published
                            // already initialized.
                            Singleton<T, TInstance>.Instance = instance;
                        }                        
                        catch(Exception exception)
                        {
                            Singleton<T, TInstance>.InitializationException = exception;
                            throw Singleton<T, TInstance>.InitializationException;
                        }                       
                    }
                }
            }
        }
        
        ~Singleton()
        {
            Dispose(false);
        }

        // IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here; subclasses override it, and disposing is false when it is reached from the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
