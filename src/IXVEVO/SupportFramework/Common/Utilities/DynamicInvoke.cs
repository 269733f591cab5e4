using System;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Calls a method of a class in an assembly that is loaded from its path at run time.
    /// </summary>
    internal static class DynamicInvoke
    {
        /// <summary>
        /// Uses the given instance; when there is none, createInstance makes one (false: the method
        /// is static), and disposeInstance disposes that one after the call. Errors are left to the
        /// caller.
        /// </summary>
        public static object Invoke(string assemblyPath, string className, string methodName, object[] args, object instance, bool createInstance, bool disposeInstance)
        {
            Type type = Assembly.LoadFrom(assemblyPath).GetType(className, true);
            MethodInfo method = type.GetMethod(methodName);
            object created = null;
            if (instance == null && createInstance)
            {
                created = instance = Activator.CreateInstance(type);
            }

            try
            {
                return method.Invoke(instance, args);
            }
            finally
            {
                if (disposeInstance && created is IDisposable)
                {
                    ((IDisposable)created).Dispose();
                }
            }
        }
    }
}
