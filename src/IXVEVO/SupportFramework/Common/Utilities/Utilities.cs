using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using BRIVAZA;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Where the support framework and its application live, and what they keep in the registry.
    /// </summary>
    internal static class Utilities
    {
        private static object serviceInstance;

        /// <summary>
        /// The registry folder of 32-bit programs on a 64-bit system.
        /// </summary>
        public static string set64BitPath()
        {
            return Environment.Is64BitOperatingSystem ? "Wow6432Node\\" : "";
        }

        /// <summary>
        /// The framework's key "name" under MellaDor, or null when it is missing.
        /// </summary>
        internal static RegistryKey OpenKey(string name)
        {
            return Registry.LocalMachine.OpenSubKey("Software\\" + set64BitPath() + "MellaDor\\" + name);
        }

        public static bool isASLInstalled()
        {
            return OpenKey("HPActiveSupport") != null;
        }

        public static bool isHPSA6
        {
            get { return HPSAMajorVersion == "6"; }
        }

        public static bool isHPSA7
        {
            get { return HPSAMajorVersion == "7"; }
        }

        private static string HPSAMajorVersion
        {
            get { return Convert.ToString(OpenKey("HPActiveSupport").GetValue("Version", "")).Split('.')[0]; }
        }

        /// <summary>
        /// The folder the program runs from, ending in a separator.
        /// </summary>
        public static string FrameworkPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar; }
        }

        public static string HPSupportFrameworkServiceManagerDll
        {
            get { return FrameworkPath + "HPSupportFrameworkServiceManager.dll"; }
        }

        public static string ServiceInterfaceClass
        {
            get { return "HPSupportFrameworkServiceManager.ServiceInterface"; }
        }

        public static string HPSupportFrameworkServiceManagerDll_6
        {
            get { return FrameworkPath + "HPSFServiceManager.dll"; }
        }

        public static string ServiceInterfaceClass_6
        {
            get { return "HPSFServiceManager.ServiceInterface"; }
        }

        /// <summary>
        /// One instance of ServiceInterfaceClass, made on first use and shared after that.
        /// </summary>
        public static object ServiceInstance
        {
            get
            {
                if (serviceInstance == null)
                {
                    serviceInstance = Activator.CreateInstance(Assembly.LoadFrom(HPSupportFrameworkServiceManagerDll).GetType(ServiceInterfaceClass, true));
                }
                return serviceInstance;
            }
        }

        public static string PCSerialNumber
        {
            get
            {
                RegistryKey key = OpenKey("System Properties");
                return key == null ? "" : Convert.ToString(key.GetValue("SerialNumber", ""));
            }
        }

        /// <summary>
        /// The value stored for the category under the framework's Warranty key, in the subkey of
        /// serial number sn ("" for this PC); "" when there is none.
        /// </summary>
        public static string GetWarrantyDateString(WarrantyCategory category, string sn)
        {
            RegistryKey key = OpenKey("HP Support Framework\\Warranty" + (string.IsNullOrEmpty(sn) ? "" : "\\" + sn));
            return key == null ? "" : Convert.ToString(key.GetValue(category.ToString(), ""));
        }
    }
}
