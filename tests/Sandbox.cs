using System;
using System.IO;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common.Utilities;
using Xunit;

// The tests share one registry and one LocalApplicationData.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRIVAZA.Tests
{
    /// <summary>
    /// Points Mono's registry and LocalApplicationData at a new temporary folder before a test
    /// class that derives from it first runs.
    /// </summary>
    public abstract class Sandbox
    {
        protected static readonly string Root = Path.Combine(Path.GetTempPath(), "brivaza-tests-" + Guid.NewGuid().ToString("N"));

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        /// <summary>
        /// The key under MellaDor where the code reads it, made if missing.
        /// </summary>
        protected static RegistryKey Key(string name)
        {
            return Registry.LocalMachine.CreateSubKey("Software\\" + Utilities.set64BitPath() + "MellaDor\\" + name);
        }
    }
}
